using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;


public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Set by Awake, so the most recently awakened instance wins; callers read it before any
    /// instance exists only at their own risk.
    /// </summary>
    public static TutorialManager Instance { get; set; }
	
    /// <summary>
    /// The tutorial ids to skip in Tutorial 2.
    /// </summary>
    public static int[] TutorialIdsToSkip = {12, 13};
	
    /// <summary>
    /// Arrow components registered per id; an id keeps its list only while it has at least one
    /// arrow, or after a lookup creates an empty one.
    /// </summary>
    private Dictionary<string, List<UITutorialArrow>> activeIds = new Dictionary<string, List<UITutorialArrow>>();
    /// <summary>
    /// Ids currently asked to be shown, held independently of registration so a request made before
    /// an arrow registers still applies when it does.
    /// </summary>
    private List<string> arrowsRequested = new List<string>();
	
    #region Outside Accessors
	
    private bool _gamepadSkippingAllowed = true;

    /// <summary>
    /// Set if you don't want to allow gamepad users to skip certain parts of the tutorial.
    /// </summary>
    public bool GamePadSkippingAllowed
    {
        get
        {
            return _gamepadSkippingAllowed;
        }
        set
        {
            _gamepadSkippingAllowed = value;
        }
    }

    // Tracking the ID rather than the name to make our logic a bit easier.
    private int _currentActiveTutorial = 0;
    public int CurrentTutorialId
    {
        get{ return _currentActiveTutorial; }
    }

    // The steps of the first tutorial race (tutorial_01 runs steps 1 to 3, GetTutorialRaceId) that teach shifting and
    // nitrous, after the launch of step 1; the tutorial graph runs them so.
    public static class TUTORIAL_ID
    {
        public const int SHIFT = 2;
        public const int NOS = 3;
    }

    public enum TUTORIAL_UI_ELEMENTS
    {
        None = -1,
        BG, 
        PERFECT_RPM_ARROW,
        PERFECT_SHIFT_RPM_ARROW,
        MESSAGE,
        GEAR_ARROW,
        NOS_ARROW,
		PROMPT,
        WELCOME,
        INSTRUCTION,
        BLOCKER_BG,
        MAX,
        NONE = None
    }
	

    void Awake()
    {
		Instance = this;
        useGUILayout = false;
		// Persists across scene loads so requested arrows and the active step survive moving
		// between garage and race.
		DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Activates the next available tutorial.
    /// </summary>
    // Lets the tutorial start from whichever level they pick.
    public void ActivateNextAvailableTutorial(int tutorialID)
    {
		// Ids above TOTAL_TUTORIALS reset the active step to 0; an id equal to TOTAL_TUTORIALS is
		// still accepted.
		if(tutorialID > TOTAL_TUTORIALS)
        {
            _currentActiveTutorial = 0;
			return;
		}
		
        _currentActiveTutorial = tutorialID;
    }

    public bool IsTutorialCompleted()
    {
        // Done once the last completed id reaches 17, so any larger stored id also counts as
        // complete.
        return Profile.Instance.LastCompletedTutorialId >= TutorialManager.TOTAL_TUTORIALS;
    }

    public bool IsTutorialInGarage()
    {
		
        // Keyed on the last completed step, not the active one, so this answers where the step
        // after it takes place.
        switch(Profile.Instance.LastCompletedTutorialId)
        {
            case 7:
            case 8:
            case 9:
            case 14:
            case 15:
            case 16:
                return true;

            default:
                return false;
        }
    }

    void Update()
    {

    }

    public const int TOTAL_TUTORIALS = 17;

    #endregion

    #region Tutorial Maps

    // Here is a definition of Tutorial Race Ids.
    public static string GetTutorialRaceId(int tutorialID)
    {
        switch(tutorialID)
        {
            case 1:
            case 2:
			case 3:
				return  "tutorial_01";

				
            case 4:
			case 5:
                return  "tutorial_02";
			
			//Skipping 6-9, since they don't have a specific course.

			
            case 10:
                return "e_drift_ladder_01";

            // Steps without a course, including 6 to 9 and anything above 10, yield an empty id.
            default:
                return string.Empty;
        }
    }

    // There are gaps in the tutorial IDs, need to sort the previous ID to set state on the pro and garage pages correctly.
    public static int GetCorrectedLastCompletedTutorialID(int tutorialID)
    {
        // Ids not listed map to themselves, e.g. 7 gives 7 while 5 gives 3.
        switch(tutorialID)
        {
            case 1:
            case 2:
                return 0;

            case 4:
            case 5:
                return 3;

            case 9:
                return 8;

            case 10:
                return 9;

            case 12:
                return 11;

            default:
                return tutorialID;
        }
    }
    #endregion

    public bool IsArrowEnabled(string id)
    {
        return arrowsRequested.Contains(id);
    }

    public void EnableArrow(string id, bool bState)
    {
        if (bState)
        {
            if (!arrowsRequested.Contains(id))
            {
                arrowsRequested.Add(id);
            }
        }
        else
        {
            // Removes only the single request, since Add above never stores duplicates.
            arrowsRequested.Remove(id);
        }

        // Applied immediately to every arrow already registered under this id.
        ProcessArrow(id);
    }

    private List<UITutorialArrow> GetList(string id)
    {
        List<UITutorialArrow> list = null;
        if (!activeIds.TryGetValue(id, out list))
        {
            list = new List<UITutorialArrow>();
            activeIds[id] = list;
        }
        return list;
    }

    public void RegisterArrow(string id, UITutorialArrow arrow)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        List<UITutorialArrow> list = GetList(id);

        // Re-registering the same arrow is ignored, so it is never shown or hidden twice per call.
        if (!list.Contains(arrow))
        {
            list.Add(arrow);
        }
        
        ProcessArrow(id);
    }

    public void UnRegisterArrow(string id, UITutorialArrow arrow)
    {
        // GetList may create the list here, and the empty check below then removes it again.
        List<UITutorialArrow> list = GetList(id);
        list.Remove(arrow);

        //Clean up the sets. 
        if (list.Count == 0)
        {
            activeIds.Remove(id);
        }
    }

    public void ProcessArrow(string id)
    {
        // Calling this for an unregistered id leaves an empty list in activeIds.
        List<UITutorialArrow> list = GetList(id);
        bool bShouldBeActive = arrowsRequested.Contains(id);

        foreach (UITutorialArrow arrow in list)
        {
            // Skips arrows whose Unity objects were destroyed without unregistering.
            if (arrow != null)
            {
                if (bShouldBeActive)
                {
                    arrow.ShowArrow();
                }
                else
                {
                    arrow.HideArrow();
                }
            }
        }
    }

}
