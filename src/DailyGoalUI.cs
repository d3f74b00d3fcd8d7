/*
 * Shows the daily goals screen, with up to three goal cards. Awake caches named children, centres
 * the slots when there are one or two objectives, records each element's resting position and
 * pushes it 2000 units to the right. Start slides the background and titles back, fills the cards,
 * and starts AnimateGoalsIn, which waits for that first slide to finish. AnimateGoalsIn then
 * brings back the goals and the OK button, triggers each card's progress and completion
 * animations, and resyncs objectives if any completion played.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using EB;

public class DailyGoalUI : MonoBehaviour
{
	/// <summary>
	/// Cards are paired by index with objectives and with the "Goal0".."Goal2" slots.
	/// </summary>
	public List<DailyGoalItem> GoalItems;
	public EB.Action OnClose;

	private List<ObjectivesManager.ObjectiveData> _dailyGoalList;
	private GameObject _title;
	private GameObject _subtitle;
	private GameObject _noGoalsLabel;
	private GameObject _okBtn;
	private GameObject _outterBG;
	private GameObject _innerBG;
	private List<GameObject> _goalObjects;
	private List<Vector3> _twoGoalPositions;
	private bool _animateInComplete;
	
	/// <summary>
	/// Resting local positions, used as the targets that slide each element back on screen.
	/// </summary>
	private Dictionary<GameObject, Vector3> _originalPositions;

	public DailyGoalUI()
	{
		GoalItems = new List<DailyGoalItem>();
		_dailyGoalList = new List<ObjectivesManager.ObjectiveData>();
		_goalObjects = new List<GameObject>();
		// Two-goal layout places the slots at x = -175 and x = 175, both at y = 17.
		_twoGoalPositions = new List<Vector3>{ new Vector3( -175, 17, 0 ),
							 			  	   new Vector3(  175, 17, 0 ) };
		_originalPositions = new Dictionary<GameObject, Vector3>();
	}
	
	private void Awake()
	{
		_title = Util.GetObjectExactMatch( gameObject, "Title" );
		_subtitle = Util.GetObjectExactMatch( gameObject, "SubTitle" );
		_noGoalsLabel = Util.GetObjectExactMatch( gameObject, "NoGoalsLabel" );
		_okBtn = Util.GetObjectExactMatch( gameObject, "Next_btn" );
		_outterBG = Util.GetObjectExactMatch( gameObject, "OutterBG" );
		_innerBG = Util.GetObjectExactMatch( gameObject, "InnerBG" );
		// The objective count read here decides the slot layout before Start fills the cards.
		_dailyGoalList = ObjectivesManager.Instance.Objectives;
		
		// store the original relative positions
		_originalPositions.Add( _outterBG, _outterBG.transform.localPosition );
		_originalPositions.Add( _innerBG, _innerBG.transform.localPosition );
		_originalPositions.Add( _title, _title.transform.localPosition );
		_originalPositions.Add( _subtitle, _subtitle.transform.localPosition );
		_originalPositions.Add( _noGoalsLabel, _noGoalsLabel.transform.localPosition );
		
		NGUITools.SetActive( _noGoalsLabel, false );
		
		// get goal objects and set their place
		for( int i = 0; i < 3; i++ )
		{
			// One goal is centred at x = 0, two use the positions above, and any other count keeps
			// the scene positions; each slot is then hidden and, with everything else, moved 2000
			// units right.
			_goalObjects.Add( Util.GetObjectExactMatch( gameObject, "Goal" + i ) );
			
			// if we've got 2 goals then we need to shift and center them
			if( _dailyGoalList.Count == 2 && i < 2 )
				_goalObjects[ i ].transform.localPosition = _twoGoalPositions[ i ];
			else if ( _dailyGoalList.Count == 1 && i < 1 )
				_goalObjects[ i ].transform.localPosition = new Vector3(  0, 17, 0 );
			
			// store the original relative positions
			_originalPositions.Add( _goalObjects[ i] , _goalObjects[ i ].transform.localPosition );
			
			// manually hide gameObject
			NGUITools.SetActive( _goalObjects[ i ], false );
		}
		
		// store ok button original position
		_originalPositions.Add( _okBtn, _okBtn.transform.localPosition );
		
		// manually hide everything
		foreach( KeyValuePair<GameObject, Vector3> pair in _originalPositions )
			pair.Key.transform.localPosition += new Vector3( 2000, 0, 0 );
		
		// When every objective is complete, the subtitle takes the title's colour and the
		// completed text key.
		if( ObjectivesManager.Instance.AllObjectivesComplete() )
		{
			_subtitle.GetComponent<UILabel>().color = _title.GetComponent<UILabel>().color;
			_subtitle.GetComponent<UILabel>().text = "ID_UI_DAILY_GOALS_COMPLETED";
		}
	}
	
	private void Start()
	{
		// z = -225 places the screen in front of other UI.
		gameObject.transform.localPosition = new Vector3( 0, 0, -225 );
		
		StartCoroutine( AnimateIn() );
		ShowObjectives( ObjectivesManager.Instance.Objectives );
		ObjectivesManager.Instance.ShowingObjectivesScreen();
		
		// The profile records how many goals are completed at the time the screen opens.
		Profile.Instance.NewGoalsCompleted = ObjectivesManager.Instance.GetCompletedCount();
	}
	
	// show the data
	private void ShowObjectives( List<ObjectivesManager.ObjectiveData> data )
	{
		_dailyGoalList = data;
		
		if( _dailyGoalList.Count > 0 )
		{
			int index = 0;
			
			foreach( DailyGoalItem goalItemComponent in GoalItems )
			{
				if( _dailyGoalList.Count > index )
				{
					// Returning here skips AnimateGoalsIn, so the slots and OK button are not slid
					// back.
					if(_goalObjects == null || _goalObjects[ index ] == null)
						return;
					NGUITools.SetActive( _goalObjects[ index ], true );
					goalItemComponent.Setup( _dailyGoalList[ index ] );
				}

				index++;
			}
		}
		else
		{
			NGUITools.SetActive( _noGoalsLabel, true );
		}
		
		StartCoroutine( AnimateGoalsIn() );
	}
	
	// handle animations
	private IEnumerator AnimateIn()
	{
		float animateInTime = 0f;
		
		// Background moves take 0.3 s; the title starts at 0.2 s and the subtitle at 0.3 s, but
		// the flag is set after 0.5 s while the subtitle is still moving.
		AnimatePosition.Do( _outterBG, EZAnimation.ANIM_MODE.To, _originalPositions[ _outterBG ], EZAnimation.sinusOut, 0.3f, 0 );
		AnimatePosition.Do( _innerBG, EZAnimation.ANIM_MODE.To, _originalPositions[ _innerBG ], EZAnimation.sinusOut, 0.3f, 0 );
		AnimatePosition.Do( _noGoalsLabel, EZAnimation.ANIM_MODE.To, _originalPositions[ _noGoalsLabel ], EZAnimation.sinusOut, 0.3f, 0 );
		animateInTime += 0.3f;
		
		AnimatePosition.Do( _title, EZAnimation.ANIM_MODE.To, _originalPositions[ _title ], EZAnimation.sinusOut, 0.3f, 0.2f );
		AnimatePosition.Do( _subtitle, EZAnimation.ANIM_MODE.To, _originalPositions[ _subtitle ], EZAnimation.sinusOut, 0.3f, 0.3f );
		animateInTime += 0.2f;
		
		yield return new WaitForSeconds( animateInTime );
		
		_animateInComplete = true;
	}
	
	private IEnumerator AnimateGoalsIn()
	{
		// Polls once per frame until AnimateIn sets the flag.
		while( !_animateInComplete )
		{
			yield return null;
		}

		float delay = 0;
		// All three slots slide in with delays 0, 0.1 and 0.2, hidden ones included; the OK button
		// follows at 0.4 s.
		for( int i = 0; i < _goalObjects.Count; i++ )
		{
			AnimatePosition.Do( _goalObjects[ i ], EZAnimation.ANIM_MODE.To, _originalPositions[ _goalObjects[ i ] ], EZAnimation.sinusOut, 0.3f, delay );
			delay += 0.1f;
		}
		
		AnimatePosition.Do( _okBtn, EZAnimation.ANIM_MODE.To, _originalPositions[ _okBtn ], EZAnimation.sinusOut, 0.3f, delay + 0.1f );
		
		yield return new WaitForSeconds( delay );
		
		bool shouldResync = false;
		int index = 0;
		foreach( DailyGoalItem goalItemComponent in GoalItems )
		{
			if( _dailyGoalList.Count > index )
			{
				goalItemComponent.RunProgressBarAnimations();
				// Completion effects play only for goals completed but not yet rewarded;
				// RunCompleteAnimations marks them rewarded.
				if( _dailyGoalList[ index ].Objective.IsComplete && !_dailyGoalList[ index ].Rewarded )
				{
					goalItemComponent.RunCompleteAnimations();
					shouldResync = true;
				}
			}
			index++;
		}
		
		if( shouldResync )
			ObjectivesManager.Instance.ResyncObjectives( null );
	}
	
	// button presses
	private void OnNextClicked()
	{
		// OnClose runs before the screen is closed by name.
		if( OnClose != null )
			OnClose();
		
		ScreenManager.Instance.CloseScreen( "DailyGoalUI" );
	}

	private void OnBackClicked()
	{
		// Back only closes once the OK button is active in the hierarchy.
		if( _okBtn.activeInHierarchy )
			OnNextClicked();
	}
}
