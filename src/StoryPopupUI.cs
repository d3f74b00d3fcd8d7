/*
 * Builds and plays a sequence of story popups for the current race, either before it starts or
 * after it ends. Start turns the car strings into character-to-car pairs, then InitGrid reads the
 * race's popup cues, filters them with ShouldShowPopup and creates one hidden item per cue, in
 * order. DisplayNextItem reveals one item at a time with _currentItemIndex and slides the earlier
 * popups aside. A gamepad press or click finishes any text still typing, or else moves on.
 * WaitForTypeWriter and WaitToGoNext move on without input once typing ends. After the last item,
 * CloseStoryPopup fires a sequence event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB.Sequence;

// For showing the story popup string on top of the grid UI
public class StoryPopupUI : MonoBehaviour 
{
    public GameObject _storyPopupBigItem;
    public GameObject _storyPopupSmallItem;

	/// <summary>
	/// Pairs a character name with the car asset that SetupStoryPopupInfo uses as the thumbnail of
	/// a large popup.
	/// </summary>
	public class CharacterCar
	{
	    public string characterName;
	    public string carAssetName;
	}
	
	public List<CharacterCar> _carAssets = new List<CharacterCar>();
	/// <summary>
	/// Each entry is "character;asset"; an entry that does not split into exactly two parts is
	/// skipped by ParseCarStrings.
	/// </summary>
	public string[] delimitedCarStrings;
	/// <summary>
	/// Set while a large popup is showing, so the next small popup first slides the big items in
	/// _activePopups away.
	/// </summary>
	bool _smallPopupsAreHidden = false;
	
	float timer = 0;
	
	List<StoryPopupItem> 		          _popupList;
	List<StoryPopupItem.StoryPopupInfo>   _storyPopupInfoList = new List<StoryPopupItem.StoryPopupInfo>();
	/// <summary>
	/// Index of the next item to show. Once DisplayNextItem has shown an item it adds one, so the
	/// visible item is at _currentItemIndex - 1, which DoOnClick and WaitForTypeWriter read.
	/// </summary>
	int 						          _currentItemIndex = 0;
    int                                   _smallItemIndex = 0;
	
	/// <summary>
	/// Read by DisplayNextItem and MoveToPosition and exposed through ActivePopups; nothing here
	/// adds to it.
	/// </summary>
	List<StoryPopupItem> _activePopups;
	
	bool _waitingForTypeWriter = false;
	
	void Awake()
	{
        // Created in Awake so that ActivePopups is never null, even before Start runs.
        _popupList = new List<StoryPopupItem>();
		_activePopups = new List<StoryPopupItem>();
	}
	
	void Start() 
    {
        EB.Debug.Log("Parsing car strings");
        AudioControl.Pause(true); // turn any background music off while displaying the story popup
		// The car pairs must exist before InitGrid, because SetupStoryPopupInfo looks up
		// thumbnails in _carAssets.
		ParseCarStrings();
		InitGrid();
    }

	void ParseCarStrings()
	{
		foreach (string carString in delimitedCarStrings)
		{
			// "Name;Asset" gives two parts and is kept; "a;b;c" gives three and is skipped.
			string[] stringArray = carString.Split(';');
			
			if (stringArray.Length == 2)
			{
                CharacterCar carAsset = new CharacterCar();
                carAsset.characterName = stringArray[0];
                carAsset.carAssetName = stringArray[1];
				_carAssets.Add(carAsset);
			}
		}
	}
	
	public List<StoryPopupItem> ActivePopups { get { return _activePopups; } }

    void InitGrid()
    {
		SetupStoryPopupInfo();
		
		// If no cue passes the filter, the popup closes at once and no items are created.
		if(_storyPopupInfoList.Count == 0)
		{
			CloseStoryPopup();
			return;
		}
		
		CreateStoryPopupItems();
		DisplayNextItem();
    }
	
    void CreateStoryPopupItems()
    {
		// A small item switches sides whenever the speaker's sprite changes, so lines from one
		// speaker in a row stay on one side. Sprites A, A, B, A give left, left, right, left.
		// Large items do not update lastSpriteName.
		bool isLeftSide = false;
		string lastSpriteName = string.Empty;
		
        for(int i = 0; i < _storyPopupInfoList.Count; ++i)
        {
            // The size check ignores case, and any size other than "large" makes a small item.
            if (_storyPopupInfoList[i]._size.ToLower().Equals("large"))
            {
                var child1 = NGUITools.AddChild(gameObject, _storyPopupBigItem);
                StoryPopupItem popupItem1 = child1.GetComponent<StoryPopupItem>();
                popupItem1.Init(_storyPopupInfoList[i]);
                _popupList.Add(popupItem1);
                popupItem1.ToggleVisible(false);
            }
            else 
            {
                var child = NGUITools.AddChild(gameObject, _storyPopupSmallItem);
                StoryPopupItem popupItem = child.GetComponent<StoryPopupItem>();
                popupItem.Init(_storyPopupInfoList[i]);
                _popupList.Add(popupItem);
				
				if(popupItem.ScreenInfo._spriteName != lastSpriteName)
					isLeftSide = !isLeftSide;
				
				lastSpriteName = popupItem.ScreenInfo._spriteName;
				
				if(isLeftSide)
					popupItem.SetAnchorType(StoryPopupItem.STORY_POPUP_ANCHOR_TYPE.LEFT,-1.14f);
				else
				    popupItem.SetAnchorType(StoryPopupItem.STORY_POPUP_ANCHOR_TYPE.RIGHT,-1.14f);
					
                popupItem.ToggleVisible(false);
            }
        }

        EB.Debug.LogWarning("Init story popup items! popup list size = " + _popupList.Count);
        foreach (StoryPopupItem item in _popupList)
        {
            EB.Debug.LogWarning(item.ScreenInfo._text);
        }
    }
	
	void Update()
	{
	    if (FastGamepad.ActivateButtonPressed())
		{
			// Started by name so the coroutine can be told apart; it only calls DoOnClick.
			StartCoroutine("DoDisplayNextItem");
		}
	}
	
	void OnClick()
	{
		StartCoroutine("DoDisplayNextItem");
	}
	
	void DoOnClick()
	{
		// Stops any pending auto-advance so that a manual click does not also move on a second
		// time.
		StopCoroutine("WaitForTypeWriter");
		StopCoroutine("WaitToGoNext");
		
		if(_popupList.Count >= _currentItemIndex && _popupList.Count > 0)
		{
			// A click made while the current item is animating is ignored.
			if (_popupList[_currentItemIndex - 1]._isAnimating)
			{
				// don't continue if we clicked during an animation
				return;
			}
				
			GameObject currentPopupItem = _popupList[_currentItemIndex - 1].gameObject;
			
			// Any TypewriterEffect still found under the item counts as text still typing. The
			// click completes it and returns, so it takes another click to move on.
			TypewriterEffect[] typewriters = currentPopupItem.GetComponentsInChildren<TypewriterEffect>();
			
			if(typewriters != null && typewriters.Length > 0) // it's still running, complete it and then exit without calling DisplayNextItem()
			{
				foreach(TypewriterEffect typewriter in typewriters)
				{
					if(typewriter != null) 
						typewriter.Complete();
				}
				
				return;
			}
		}
			
		DisplayNextItem();
	}

    IEnumerator DoDisplayNextItem()
    {
		DoOnClick();
	    yield break;
    }
	
	IEnumerator WaitForTypeWriter()
	{	
	    // Waits one second before checking whether the typing has finished.
	    yield return new WaitForSeconds(1.0f);
		
		_waitingForTypeWriter = true;
		
		GameObject item = _popupList[_currentItemIndex - 1].gameObject;
		
		TypewriterEffect[] typewriters = null;

		// Checks once per frame until no TypewriterEffect is left under the item, then hands over
		// to WaitToGoNext.
		while(_waitingForTypeWriter)
		{
			if(item != null)
			{
				typewriters = item.GetComponentsInChildren<TypewriterEffect>();
				
				if(typewriters.Length > 0)
				{
					yield return new WaitForEndOfFrame();
				}
				else 
				{
					_waitingForTypeWriter = false;
					StartCoroutine("WaitToGoNext");
				}
			}
		}
	}
	
	IEnumerator WaitToGoNext()
	{
		// The auto-advance delay comes from tuning; DoOnClick cancels it if the player clicks
		// first.
		yield return new WaitForSeconds(Tuning.Instance.TimeToDisplayStoryPopups);
		
		DisplayNextItem();
	}
	
	void DisplayNextItem()
	{
		EB.Debug.LogWarning("DisplayNextItem: smallPopupsAreHidden? " + _smallPopupsAreHidden);
		
		GameObject fader = EB.Util.GetObjectExactMatch(gameObject, "fader");
		
        // When every item has been shown, the index equals the count, so all items are hidden and
        // the popup closes.
        if (_currentItemIndex == _popupList.Count && _popupList.Count > 0)
        {			
			for(int i = 0; i < _popupList.Count; ++i)
			{
				if(_popupList[i] != null)
				{
					StoryPopupItem item = _popupList[i].GetComponent<StoryPopupItem>();
					item.ToggleVisible(false);
				}
			}
			CloseStoryPopup();
            return;
        }
		
		if(_popupList.Count == 0)
		{
			EB.Debug.LogWarning("Trying to display next story popup item, but popup count is 0?!?");
			return;
		}

        // Only a large previous item animates out here; small ones stay on screen and are moved by
        // MoveToPosition.
        if (_currentItemIndex > 0 && _popupList[_currentItemIndex - 1] != null)
        {
            if(_popupList[_currentItemIndex - 1].GetComponent<StoryPopupItem>().ScreenInfo._size.ToLower().Equals("large"))
            {
                _popupList[_currentItemIndex-1].AnimateOutBig();
            }
        }
        
		float yOffset = -1.15f; // small item default v-offset
		float animDelay = 0f;
		
		// The info list and _popupList are filled one-to-one in the same order, so one index
		// serves both.
		if (!_storyPopupInfoList[_currentItemIndex]._size.ToLower().Equals("large"))
		{
			if(_popupList[_currentItemIndex] != null)
			    _popupList[_currentItemIndex].ToggleVisible(true, animDelay); 
		
			// Coming after a large popup, big items in _activePopups drop 1500 units over 0.25 s.
			// The 0.5 s delay only affects MoveToPosition, because ToggleVisible above already ran
			// with 0.
			if(_smallPopupsAreHidden)
			{
				animDelay = .5f;
				
				foreach(StoryPopupItem activePopup in _activePopups)
				{
					if(activePopup != null && activePopup.gameObject.name.Contains("BigItem"))
					{
						EB.Debug.Log("Hiding big item");
						AnimatePosition.Do(activePopup.gameObject, EZAnimation.ANIM_MODE.FromTo, new Vector3(0, -1500 ,0), EZAnimation.sinusInOut, .25f, 0f, null, null);
					}
				}
			}
				
			MoveToPosition(animDelay);
			
			yOffset = -1.15f;

			if(_popupList[_currentItemIndex] != null)
			{
				_popupList[_currentItemIndex].SetYOffset(yOffset);
				_popupList[_currentItemIndex].CurrentPosition = _popupList[_currentItemIndex].transform.localPosition;
			}
			
			_smallItemIndex++;
			_smallPopupsAreHidden = false;
		} else 
		{
			EB.Debug.LogWarning("new popup is large, hiding small ones. Delay = " + animDelay);
			
			// A large popup pushes every active popup up 1500 units and marks it AfterBigItem,
			// which MoveToPosition then checks.
			_smallPopupsAreHidden = true;
			
			foreach(StoryPopupItem activePopup in _activePopups)
			{
				if(activePopup != null)
				{
					AnimatePosition.Do(activePopup.gameObject, EZAnimation.ANIM_MODE.FromTo, new Vector3(0, 1500, 0), EZAnimation.sinusInOut, .5f, animDelay, null, null);
					activePopup.AfterBigItem = true;
				}
			}
			
			if(_popupList[_currentItemIndex] != null)
				_popupList[_currentItemIndex].ToggleVisible(true, animDelay);
		}

        // The index goes up after the item is shown, and the typing watch then starts for that
        // item.
        ++_currentItemIndex;
		
		StartCoroutine("WaitForTypeWriter");
	}
	
	/// <summary>
	/// Turns off each item's UIAnchor so the anchor does not undo the animated position. The first
	/// time an item is moved it snaps to x = 0 and shifts by -1 on z; the first two branches do the
	/// same. Later calls animate it to (0, 268.8, 10), and HasMovedToPosition keeps the snap to
	/// once per item.
	/// </summary>
	void MoveToPosition(float delay)
	{
		foreach (StoryPopupItem buddyItem in _activePopups) 
		{
			if(buddyItem != null)
			{
			    if (buddyItem.GetComponent<UIAnchor>() != null)
				    buddyItem.GetComponent<UIAnchor>().enabled = false;
				
				if(buddyItem.CurrentAnchorType == StoryPopupItem.STORY_POPUP_ANCHOR_TYPE.LEFT && !buddyItem.HasMovedToPosition && !buddyItem.AfterBigItem)
				{
					buddyItem.transform.localPosition = new Vector3(0, buddyItem.transform.localPosition.y, buddyItem.transform.localPosition.z);
					AnimatePosition.Do(buddyItem.gameObject, EZAnimation.ANIM_MODE.By, new Vector3(0, 0, -1), EZAnimation.sinusInOut, .5f, delay, null, null);
				} 
				else if(!buddyItem.HasMovedToPosition)
				{
					buddyItem.transform.localPosition = new Vector3(0, buddyItem.transform.localPosition.y, buddyItem.transform.localPosition.z);
					AnimatePosition.Do(buddyItem.gameObject, EZAnimation.ANIM_MODE.By, new Vector3(0, 0, -1), EZAnimation.sinusInOut, .5f, delay, null, null);
				}
				else 
				{
					AnimatePosition.Do(buddyItem.gameObject, EZAnimation.ANIM_MODE.FromTo, new Vector3(0, 268.8f, 10), EZAnimation.sinusInOut, .5f, delay, null, null);
				}
				
				buddyItem.HasMovedToPosition = true;
			}
		}
	}
	
	void CloseStoryPopup()
	{
		// Stops the typing watch and auto-advance before raising the sequence event.
		StopAllCoroutines();
		
		// After a race only the end event fires and the screen stays open; before a race the start
		// event fires and the "StoryPopupUI" popup is closed.
		if (RaceManager.Instance.RaceStarted)
		{
		    EB.Sequence.Runtime.Event.Activate(null, "OnEndRacePopupDisplayed", typeof(SequenceEvent_GameEvent));
		}
		else
		{
		    EB.Sequence.Runtime.Event.Activate(null, "OnStartRacePopupDisplayed", typeof(SequenceEvent_GameEvent));
		    ScreenManager.Instance.ClosePopup("StoryPopupUI");
		}
	}
	
	void SetupStoryPopupInfo()
    {
		var raceDB = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId);
        // Cues are separated by '&' and fields by '|' as type|size|name|stringId.
        // "SA|Small|Name|ID_X" gives type SA, size Small, name Name and string ID_X.
        var popUpCues = RaceManager.Instance.RaceStarted ? raceDB.popupEndRace.Split('&') : raceDB.popupStartRace.Split('&');

        for (int i = 0; i < popUpCues.Length; i++)
        {
            EB.Debug.Log("ITEM: " + popUpCues[i]);
            var popUpCueSingle = popUpCues[i].Split('|');

            if (popUpCueSingle.Length < 4) // this is a malformed criteria popup (sample: SA|SMALL|TAI|ID_UI_CA_TAI;)
            {
                continue;
            }
			
			// Enum.Parse throws for a tag that is not a member of STORY_POPUP_TYPES.
			RaceDB.STORY_POPUP_TYPES popupType = (RaceDB.STORY_POPUP_TYPES)Enum.Parse(typeof(RaceDB.STORY_POPUP_TYPES),popUpCueSingle[0]);
			
			if(!ShouldShowPopup(popupType))
				continue;

            string popupSize = string.Empty;
            string popupName = string.Empty;
            string popupString = string.Empty;
            string thumbnailName = string.Empty;;

            // LSG ignores the cue's fields and always shows a fixed small upgrade-reminder popup.
            if (popupType == RaceDB.STORY_POPUP_TYPES.LSG)
            {
                popupSize = "Small";
                popupName = "Tej";
                popupString = "ID_UI_RESULTS_UPGRADE_REMINDER"; 
            }
            else
            {
                popupSize = popUpCueSingle[1];
                popupName = popUpCueSingle[2];
                popupString = popUpCueSingle[3];
            }

            // A thumbnail is looked up only for large popups with a name, using the first pair
            // whose name matches ignoring case; otherwise it stays empty.
            if (popupSize.ToLower().Equals("large") && popupName != string.Empty)
            {
                foreach (CharacterCar carAsset in _carAssets)
                {
                    if (carAsset.characterName.ToLower().Equals(popupName.ToLower()))
                    {
                        thumbnailName = carAsset.carAssetName;
                        break;
                    }
                }
            }

            StoryPopupItem.StoryPopupInfo popupInfo;
            popupInfo = new StoryPopupItem.StoryPopupInfo();

			string playerCarName = string.Empty;

			CarDB.CarMetaData character = Profile.Instance.GetStoryCar(raceDB.raceID);
			
			if(character != null)
				playerCarName = character.friendlyName;
			
            // The localized string gets the local user's name as argument 0 and the story car's
            // friendly name, or an empty string, as argument 1.
            popupInfo._text = EB.Localizer.Format( popupString, new object[] {EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name, playerCarName} );

            // Size is lowercased but the name is kept as written: "Large" and "Name" give
            // "story_actorpopup_large_Name".
            popupInfo._spriteName = "story_actorpopup_" + popupSize.ToLower() + "_" + popupName;
            popupInfo._size = popupSize;
            popupInfo._name = popupName;
            popupInfo._thumbnailName = thumbnailName;
            popupInfo._callBackGameObj = gameObject;

            EB.Debug.Log("popupInfo: " + popupInfo._text + ", " + "StoryPopup" + popupSize + popupName + ", " + popupInfo._spriteName);

            _storyPopupInfoList.Add(popupInfo);
        }
    }
	
	bool ShouldShowPopup(RaceDB.STORY_POPUP_TYPES popupType)
	{
		// Before a race only SA and SUF are allowed; SUF shows only while this race has been won
		// at most once.
		if(!RaceManager.Instance.RaceStarted)
		{
			// Prerace
			switch(popupType)
			{
               case RaceDB.STORY_POPUP_TYPES.SA:
                    return true; // start a race
               case RaceDB.STORY_POPUP_TYPES.SUF:
                    return Profile.Instance.TotalWon(Profile.Instance.CurrentRaceId) > 1 ? false : true; // first win in the race (upgrade reminder popup)
                default:
                    EB.Debug.LogError("You are using a tag that should not be used for pre-race popups. Tag used: " + popupType); return false;
			}
		}
		else 
		{
			// PostRace
			switch(popupType)
			{
			   // After a second loss, LSA and LSG pass and LSO does not; after a first win, WSA
			   // and WSO both pass.
			   case RaceDB.STORY_POPUP_TYPES.WSA: 
			      EB.Debug.Log("IN WSA - CHECKING IF PLAYER HAS WON: " + RaceManager.Instance.HasPlayerWon());
			      return RaceManager.Instance.HasPlayerWon() ? true : false;    // player won a race
               case RaceDB.STORY_POPUP_TYPES.WSO: 
			      return Profile.Instance.TotalWon(Profile.Instance.CurrentRaceId) == 1 && RaceManager.Instance.HasPlayerWon() ? true : false; // player won 1st time
			   case RaceDB.STORY_POPUP_TYPES.LSA: 
			      return RaceManager.Instance.HasPlayerWon() ? false : true; // player lost a race
			   case RaceDB.STORY_POPUP_TYPES.LSO: 
			      return Profile.Instance.TotalLost(Profile.Instance.CurrentRaceId) == 1 && !RaceManager.Instance.HasPlayerWon() ? true : false; // player lost their 1st time
			   case RaceDB.STORY_POPUP_TYPES.LSG: 
			      return Profile.Instance.TotalLost(Profile.Instance.CurrentRaceId) > 1 && !RaceManager.Instance.HasPlayerWon() ? true : false; // player lost more than 1 time
                default:
                    EB.Debug.LogError("You are using a tag that should not be used for post-race popups. Tag used: " + popupType); return false;
			}	
		}
	}

    /// <summary>
    /// Leaving stops all coroutines, closes the screen and tells the camera controller to restore
    /// its view.
    /// </summary>
    void OnBackClicked()
    {
        StopAllCoroutines();
		ScreenManager.Instance.CloseScreen();
        UICameraController.Instance.SendMessage("BackSelected"); // restore camera view
    }

    void OnDestroy()
    {
        // Resumes the audio that Start paused.
        AudioControl.Pause(false);
    }
}
