/*
 * Spins a list of garage objects around the world Y axis from horizontal touch drags and a gamepad
 * axis, letting the spin die away each frame. On request it instead animates them to a fixed angle
 * for each visual upgrade category. Update reads input into a shared per-frame rotation vector. It
 * then either applies a timed lerp toward the chosen angle or applies the decaying rotation,
 * depending on the screen reported by the UI camera controller. Switching input off stops all
 * rotation and animation, and rendering can be hidden by zeroing the camera's culling mask and
 * later restored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CameraRotation : MonoBehaviour
{	
    /// <summary>
    /// Touches whose first finger is at or below this screen Y (pixels from the bottom) are ignored
    /// for rotation.
    /// </summary>
    public float _touchYCutoff;
	public List<GameObject> _objectsToRotate;
	
	/// <summary>
	/// Target world Y angle in degrees per category, read by RotateCarToVisualUpgradeAngle; a
	/// category neither listed here nor excluded there throws KeyNotFoundException.
	/// </summary>
	private Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, float> _visualUpgradeLocatorList
		= new Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, float>()
	{
		{CarDB.VISUAL_UPGRADE_CATEGORY.BODY,		130f},
		{CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_BODY,	120f},
		{CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_HOOD,	196f},
		{CarDB.VISUAL_UPGRADE_CATEGORY.VINYL,		255f},
		{CarDB.VISUAL_UPGRADE_CATEGORY.UNDERGLOW,	215f},
		{CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER,		 20f},
		{CarDB.VISUAL_UPGRADE_CATEGORY.RIM,			135f},
	};
	private float lastX = 0.0f;
	/// <summary>
	/// Degrees around Y applied each frame in Update; a touch drag replaces it, the gamepad and
	/// RotateCarToSell add to it, and it decays toward zero.
	/// </summary>
	private Vector3 _rotateByAmount = Vector3.zero;
	private UICameraController _uiCameraController = null;
	private bool _animatingForVisualUpgradeSelection = false;
	private float _origRotation;
	private float _targetRotation;
	private float _animationProgress = 0f;
	
	private int _cullFlags = 0;
	
    private bool _inputEnabled = true;
	
	public UICameraController UI
	{
		set { _uiCameraController = value; }
		get { return _uiCameraController; }
	}
	
	/// <summary>
	/// Polls the UI controller singleton every half second until it exists; until then Update
	/// applies no rotation, unless the UI property is set first.
	/// </summary>
	IEnumerator Start()
	{
		while(_uiCameraController == null)
		{
			_uiCameraController = UICameraController.Instance;
			yield return new WaitForSeconds(0.5f);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{

		if(!_inputEnabled)
		{
			return;
		}
		
		if (Input.touchCount>0)
		{						
			if( Input.GetTouch(0).position.y > _touchYCutoff )
			{				
				Touch touch = Input.GetTouch(0);
				
			    if (touch.phase == TouchPhase.Moved)
			    {
					// Drag pixels become degrees, with a full screen width worth 360, rescaled by
					// frame time over touch time; width 1080, delta x 30 and equal times give -10
					// degrees this frame.
					if (touch.deltaPosition.x != 0 & touch.deltaTime > 0) // throw away odd 0 values due to multitouch
			        	_rotateByAmount = new Vector3(0, - touch.deltaPosition.x * (Time.deltaTime / touch.deltaTime) * (360f / Screen.width) , 0 );
			    }
			}
		}
		
		_rotateByAmount += new Vector3(0.0f, FastGamepad.Instance.GetCarRotation() * -3.0f, 0.0f);
		
		
		if(_uiCameraController != null) //update everytime regardless of screen type
		{
			if(_uiCameraController.CurrentScreen == UICameraController.ScreenType.Visual &&
				_animatingForVisualUpgradeSelection)
			{
				// Progress grows by five per second, so the turn lasts about 0.2 seconds, and
				// Mathf.Lerp clamps at 1, so the last frame lands exactly on the target.
				_animationProgress += Time.deltaTime * 5f;
				// Lerps raw Euler values, so going from 350 to 20 passes back through 185 rather
				// than crossing 0.
				float rotation = Mathf.Lerp(_origRotation, _targetRotation, _animationProgress);
				
				if(_uiCameraController.CurrentScreen != UICameraController.ScreenType.CameraMode)
				{
					foreach( GameObject obj in _objectsToRotate )
					{
						obj.transform.eulerAngles = new Vector3(obj.transform.eulerAngles.x, rotation, obj.transform.eulerAngles.z);
					}
				}
				
				
				// Clearing the rotation here keeps leftover drag from carrying on once the
				// decaying branch resumes.
				if(_animationProgress >= 1.0f)
				{
					_animatingForVisualUpgradeSelection = false;
					_rotateByAmount = Vector3.zero;
				}
			}
			else if( _uiCameraController.CurrentScreen == UICameraController.ScreenType.GarageMain
				|| _uiCameraController.CurrentScreen == UICameraController.ScreenType.MyCars
				|| _uiCameraController.CurrentScreen == UICameraController.ScreenType.Visual
				)
			{
				// At 60 fps each frame keeps about 92 percent of the previous amount, so a drag
				// coasts to a stop.
				_rotateByAmount = Vector3.Lerp (_rotateByAmount, Vector3.zero, Time.deltaTime * 5.0f);
				
				if(_uiCameraController.CurrentScreen != UICameraController.ScreenType.CameraMode)
				{
					foreach( GameObject obj in _objectsToRotate )
					{
						obj.transform.Rotate(_rotateByAmount);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Replaces the list with only its first entry plus the garage_platform child under
	/// LOCATOR_GARAGE, so the car and platform turn together; the list must not be empty.
	/// </summary>
	public void FindPlatform()
	{
		List<GameObject> temp = new List<GameObject>();
		temp.Add(_objectsToRotate[0]);
		temp.Add(EB.Util.GetObjectExactMatch(GameObject.Find("LOCATOR_GARAGE"), "garage_platform"));
		
		_objectsToRotate = temp;
	}
	
	/// <summary>
	/// Disabling makes Update return early and makes RotateCarToVisualUpgradeAngle ignore requests;
	/// the flag is mirrored to the UI controller once it is known.
	/// </summary>
	public void ToggleEnableInput(bool enableTouch)
	{
		_inputEnabled = enableTouch;
		
		if(_uiCameraController != null)
		{
			_uiCameraController.ToggleEnableInput(enableTouch);
		}
	}

	public void DisableInput()
	{
		ToggleEnableInput(false);
	}

	public void DisableRender()
	{
		if ((bool)camera) {
			// Repeated calls keep the first saved mask, because later calls see a non-zero value.
			if (_cullFlags == 0) { // assume not disabled before if we have no flags stored
				// store cullingMask
				_cullFlags = camera.cullingMask;
			}
			// set cullingMask to 0
		    camera.cullingMask = 0;	
		}
	}
	
	public void EnableInput()
	{
		ToggleEnableInput(true);
	}

	public void EnableRender()
	{
		// Restores only while the mask is still zero; with nothing saved, all layers are turned
		// on.
		if ((bool)camera && camera.cullingMask == 0) {  // only enable if we left it disabled
			if (_cullFlags == 0) {
				// enable everything (default value)
				camera.cullingMask = -1;
			} else {
				// set back to stored flags
				camera.cullingMask = _cullFlags;
			}
		}
	}

	/// <summary>
	/// Each frame adds the SmoothStep value, moving from the starting Y rate toward 30 over the
	/// timer; Update applies it only on the garage, my cars and visual screens.
	/// </summary>
	public IEnumerator RotateCarToSell(float timer)	
	{
		float originalYRot = _rotateByAmount.y;
		float t = 0;
		while(t < timer)
		{
			_rotateByAmount += new Vector3(0.0f, Mathf.SmoothStep(originalYRot, 30, t/timer), 0.0f);
			t+= Time.deltaTime;	
			yield return null;
		}
	}
	
	
	public void RotateCarToVisualUpgradeAngle(CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory)
	{
		if(!_inputEnabled)
		{
			return;
		}
		
		// These material categories have no entry in the angle table and leave the view as it is.
		if( visualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL
			|| visualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_REAR
			|| visualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER_MATERIAL
			)
		{
			return;
		}
		
		_rotateByAmount = -_objectsToRotate[0].transform.eulerAngles;
		
		_animatingForVisualUpgradeSelection = true;
		_animationProgress = 0f;
		_origRotation = _objectsToRotate[0].transform.eulerAngles.y;
		_targetRotation = _visualUpgradeLocatorList[visualUpgradeCategory];
	}
}
