/*
 * Runs a slide-out social panel that is controlled by one tab button. Clicks and drags on that
 * button move the "Content" child between x = -87 (closed) and x = 87 (open). Update closes the
 * panel after _autoCloseTime seconds without interaction, and each interaction resets that timer.
 * A 0.3-second cooldown and a release flag stop one gesture from toggling twice.
 */
using System;
using System.Collections;
using UnityEngine;

public class SocialUI : MonoBehaviour 
{
	public UIButton _button;
	private GameObject _sliderGameObj;
	private bool _hasMoved = false;
	private bool _sliderOpen = false;
	public float _autoCloseTime = 5; 
	private float _totalTimeSinceOpened = 0; 
	private string _currentSocialTabScreen = string.Empty;
	private CameraRotation cameraRotation;
	/// <summary>
	/// Every toggle clears this flag, and only a button release sets it again, so one press can
	/// toggle the panel at most once.
	/// </summary>
	private bool _hasStoppedDragging = true;

	// Use this for initialization
	void Start () 
	{
		_sliderGameObj = EB.Util.GetObjectExactMatch(gameObject, "Content");
		gameObject.GetComponent<UIAnchor>().uiCamera = transform.root.GetComponentInChildren<Camera>();

		_sliderGameObj.transform.localPosition = new Vector3(-87f, 0f, 0f);

		UIEventListener.Get(_button.gameObject).onClick += OnTabClicked;
		UIEventListener.Get(_button.gameObject).onDrag	+= OnDrag;
		UIEventListener.Get(_button.gameObject).onPress += OnPress;

		cameraRotation = (CameraRotation)UnityEngine.Object.FindObjectOfType(typeof(CameraRotation));
		_button.isEnabled = true;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Once past the limit, the timer stops growing until an interaction resets it to zero. A
		// panel that is already closed is left alone.
		if(_totalTimeSinceOpened > _autoCloseTime)
		{
			if(_sliderOpen == true)
			{
				ToggleSlider();
			}
		}
		else
		{
			_totalTimeSinceOpened += Time.deltaTime;
		}
	}

	void OnDrag(GameObject caller, Vector2 dir)
	{
		// Camera rotation stays disabled until OnPress sees the button released.
		cameraRotation.DisableInput();
		if(_hasMoved == false && _hasStoppedDragging == true)
		{
			ToggleSlider();
			_hasMoved = true;
			StartCoroutine(EnableSwipe());
		}

		_totalTimeSinceOpened = 0f;
	}

	IEnumerator EnableSwipe()
	{
		// Until this wait ends, no click or drag can toggle the panel again.
		yield return new WaitForSeconds(0.3f);
		_hasMoved = false;
	}
	
	void OnTabClicked(GameObject caller)
	{
		if(_hasMoved == false  && _hasStoppedDragging == true)
		{
			_hasMoved = true;
			StartCoroutine(EnableSwipe());
			ToggleSlider();

			_totalTimeSinceOpened = 0f;
		}
	}


	
	void OnPress(GameObject caller, bool isPressed)
	{
		if(isPressed == false)
		{
			cameraRotation.EnableInput();
			_hasStoppedDragging = true;
		}
	}

	void ToggleSlider()
	{
		if(_sliderOpen == true)
		{
			// Closing takes 0.2 s and opening takes 0.1 s.
			AnimatePosition.Do(_sliderGameObj, EZAnimation.ANIM_MODE.To, new Vector3(-87f, 0f, 0f), EZAnimation.sinusOut, 0.2f, 0f);
		}
		else
		{
			AnimatePosition.Do(_sliderGameObj, EZAnimation.ANIM_MODE.To, new Vector3(87f, 0f, 0f), EZAnimation.sinusOut, 0.1f, 0f);
		}

		_hasStoppedDragging = false;
		_sliderOpen = !_sliderOpen;
	}


	/// <summary>
	/// Each of these handlers resets the auto-close timer, so the panel stays open while the popup
	/// is used.
	/// </summary>
	void OnFriendsClicked()
	{
		ShowComingSoon();

		_totalTimeSinceOpened = 0f;
	}
	
	void OnLeaderboardClicked()
	{
		ShowComingSoon();

		_totalTimeSinceOpened = 0f;
	}

	void OnMessagesClicked()
	{
		ShowComingSoon();

		_totalTimeSinceOpened = 0f;
	}

	void OnTournamentClicked()
	{
		ShowComingSoon();

		_totalTimeSinceOpened = 0f;
	}

	private void ShowComingSoon()
	{
		if (UnityEngine.Camera.mainCamera != null)
			UnityEngine.Camera.mainCamera.SendMessage("DisableInput");
		
		ScreenManager.Instance.ShowComingSoon( true,
		((PopupScript.CALLBACK_BUTTON x) => {
			        if (UnityEngine.Camera.mainCamera != null)
						UnityEngine.Camera.mainCamera.SendMessage("EnableInput");
			})
		);
	}

}
