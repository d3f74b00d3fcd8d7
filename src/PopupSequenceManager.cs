/*
 * Runs the intro popup sequence from tuning data as a per-frame state machine. Update walks the
 * tuned entries in order and asks ShouldShow to build or reuse a PopupShowConditions object for
 * the current entry. A popup that passes is opened and recorded in PopupsShown, and the machine
 * then waits until OnPopupClosed reports that same name. Entries flagged to skip, or already
 * recorded, advance; any other failing entry is rechecked every frame. Reaching the end fires
 * OnSequenceEnd once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PopupSequenceManager : MonoBehaviour
{
	public enum ConditionClassName {
		ShowMOTD,
		ShowDailyReward,
		ShowFlashSale,
		ShowLevelUp,
		ShowTournament,
		ShowKeyboardControlUI,
		ShowControlUI,
	}

	/// <summary>
	/// START is the enum's first value, so a new component's zero-initialized state begins the
	/// sequence on its first Update even without StartSequence.
	/// </summary>
	enum PopupSequenceState
	{
		START,
		SHOW_CURRENT,
		SHOW_NEXT,
		SHOWING,
		END
	}
	
	public static PopupSequenceManager Instance {get; private set;}
	private Tuning.IntroPopupSequenceData[] _popupSequence;

	public static List<string> PopupsShown {get; private set;}
	
	public EB.Action OnSequenceEnd;
	
	private string[] _currentPopupData;

	private int _currentPopup;
	private PopupShowConditions _currentPopupConditions;
	private PopupSequenceState _state;

	void Awake()
	{
		Instance = this;
		PopupsShown = new List<string>();
		_popupSequence = Tuning.Instance.PopupSequenceData;
	}

	void Update()
	{
		switch(_state)
		{
		case PopupSequenceState.START:
			_currentPopup = 0;
			_state = PopupSequenceState.SHOW_CURRENT;
			break;
		case PopupSequenceState.SHOW_CURRENT:
			if(_currentPopup >= _popupSequence.Length)
			{
				_state = PopupSequenceState.END;
			}
			else
			{
				Tuning.IntroPopupSequenceData conditions = _popupSequence[_currentPopup];
				// When none of the three branches match, the state stays SHOW_CURRENT and the same
				// entry is checked again next frame, for example until its background screen
				// becomes active.
				if(ShouldShow(conditions))
				{
					ScreenManager.Instance.OpenPopup(_currentPopupConditions.PopupName, true);
					PopupsShown.Add(_currentPopupConditions.PopupName);
					_state = PopupSequenceState.SHOWING;
				}
				else if(_currentPopupConditions.SkipThisPopup)
				{
					PopupsShown.Add(_currentPopupConditions.PopupName);
					_state = PopupSequenceState.SHOW_NEXT;
				}
				else if(PopupsShown.Contains(conditions.PopupName))
				{
					_state = PopupSequenceState.SHOW_NEXT;
				}
			}
			break;
		case PopupSequenceState.SHOWING:
			break;
		case PopupSequenceState.SHOW_NEXT:
			++_currentPopup;
			if(_currentPopup < _popupSequence.Length)
			{
				_state = PopupSequenceState.SHOW_CURRENT;
			}
			else
			{
				_state = PopupSequenceState.END;
			}
			break;
		case PopupSequenceState.END:
			if(OnSequenceEnd != null)
			{
				OnSequenceEnd();
				OnSequenceEnd = null;
			}
			break;
		}
	}
	
	bool ShouldShow(Tuning.IntroPopupSequenceData popupData)
	{
		bool show = false;
		// The conditions object is reused while the entry name matches, so a SkipThisPopup set by
		// an earlier check stays visible to Update; the enum member name is resolved as a class
		// name by reflection.
		if(_currentPopupConditions == null || _currentPopupConditions.PopupName != popupData.PopupName) 
		{
			Type type = Type.GetType(popupData.ConditionClass.ToString());
			_currentPopupConditions = (PopupShowConditions)Activator.CreateInstance(type);
		}
			
		if(_currentPopupConditions != null)
		{
			_currentPopupConditions.SetConditions(popupData.PopupName, popupData.BGScreenName, popupData.ShowOnce);
			show = _currentPopupConditions.CheckShowConditions();
		}
		return show;
	}
	
	public void StartSequence()
	{
		_state = PopupSequenceState.START;
	}
	
	public void StopSequence()
	{
		_state = PopupSequenceState.END;
	}
	
	public void OnPopupClosed(string popupName)
	{
		// Closes for other names are ignored; clearing the object makes the next entry build a
		// fresh one even if it has the same name.
		if(_currentPopupConditions != null && _currentPopupConditions.PopupName == popupName)
		{
			_currentPopupConditions = null;
			_state = PopupSequenceState.SHOW_NEXT;
		}
	}
}
