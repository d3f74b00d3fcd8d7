/*
 * Keeps the client's list of objectives in step with the hub's objectives manager and counts
 * matching player actions toward them. Awake publishes the instance and Initialize loads the hub's
 * current objectives, then subscribes so each later fetch rebuilds the list through
 * OnObjectivesLoaded. LogObjectiveAction gathers pending per-objective counts in _reportList.
 * Report applies them to local progress, marks those objectives for display and sends the batch,
 * whose reply reloads the list. GetObjectiveProgress then hands out the marked objectives once.
 */
using UnityEngine;
using EB;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

using EB.Sparx;

public class ObjectivesManager : MonoBehaviour
{
	#region Classes
	/// <summary>
	/// Wraps an ObjectiveItem. The constructor turns its short type and category codes into enums,
	/// and the getters derive display text, the reward and the brand logo from the item.
	/// </summary>
	public class ObjectiveData
	{
		public int LastProgressShown { get; private set; }
		/// <summary>
		/// Callers can compare this snapshot with Objective.Current later to see how much progress
		/// has not yet been shown.
		/// </summary>
		public void UpdateLastProgressShown()
		{ LastProgressShown = Objective.Current; }
		
		public ObjectiveData(ObjectiveItem item)
		{
			LastProgressShown = 0;
			Objective = item;
			Category = GetCategoryFromString(item.Category);
			Rewarded = item.Rewarded;
			RequirementType = GetTypeFromString(item.ObjectiveType);
			Manufacturer = string.Empty;
			
			if (item.Data != null)
			{
				// Each Hashtable overwrites Manufacturer, so the last entry's "manufacture" value
				// wins. With no entries, Manufacturer stays empty.
				foreach (Hashtable data in item.Data)
				{
					Manufacturer = EB.Dot.String("manufacture", data, string.Empty);
					
					//Check to make sure we match the server construct)
					if (Manufacturer.ToLower().Equals("chevy"))
						Manufacturer = "chevrolet";
				}
			}
		}

		public ObjectiveItem Objective { get; private set;}
		public ObjectiveCategory Category { get; private set;}
		public bool Rewarded { get; set;}
		public ObjectiveRequirementType RequirementType { get; private set;}
		public string Manufacturer { get; private set; }
		
		public RedeemerItem Reward
		{
			get
			{
				RedeemerItem reward = null;
				// With no rewards this returns a RedeemerItem built from null rather than null, so
				// RewardTexture and RewardColor still have an item to pass on.
				if (Objective.Rewards.Length > 0)
					reward = Objective.Rewards[0];
				else
					reward = new RedeemerItem(null);
				
				return reward;
			}
		}
		
		public string Name
		{
			get
			{
				// A name from the server wins. Otherwise a localization key is picked by
				// requirement type, and unknown types get an empty string.
				if (!string.IsNullOrEmpty(Objective.Name))
					return Objective.Name;
				
				switch (RequirementType)
				{
				case ObjectiveRequirementType.PERFECT_DRIFT: return "ID_UI_DAILY_GOALS_DRIFTS_TITLE";
				case ObjectiveRequirementType.PERFECT_LAUNCH: return "ID_UI_DAILY_GOALS_LAUNCH_TITLE";
				case ObjectiveRequirementType.PERFECT_SHIFT: return "ID_UI_DAILY_GOALS_SHIFTS_TITLE";
				case ObjectiveRequirementType.PERFORMANCE_UPGRADE: return "ID_UI_DAILY_GOALS_PU_TITLE";
				case ObjectiveRequirementType.VISUAL_UPGRADE: return "ID_UI_DAILY_GOALS_VU_TITLE";
				case ObjectiveRequirementType.RACE_WON: return "ID_UI_DAILY_GOALS_WINS_TITLE";
				default: return string.Empty;
				}
			}
			private set{}

		}
		
		public string Description
		{
			get
			{
				if (!string.IsNullOrEmpty(Objective.Description))
					return Objective.Description;
					
				switch (RequirementType)
				{
				// The target fills the string, e.g. a drift objective with Target 5 formats the
				// drift text with 5.
				case ObjectiveRequirementType.PERFECT_DRIFT: return Localizer.Format("ID_UI_DAILY_GOALS_DRIFTS", Objective.Target);
				case ObjectiveRequirementType.PERFECT_LAUNCH: return Localizer.Format("ID_UI_DAILY_GOALS_LAUNCH", Objective.Target);
				case ObjectiveRequirementType.PERFECT_SHIFT: return Localizer.Format("ID_UI_DAILY_GOALS_SHIFTS", Objective.Target);
				case ObjectiveRequirementType.PERFORMANCE_UPGRADE: return Localizer.Format("ID_UI_DAILY_GOALS_PU", Objective.Target);
				case ObjectiveRequirementType.VISUAL_UPGRADE: return Localizer.Format("ID_UI_DAILY_GOALS_VU", Objective.Target);
				// When a manufacturer is set, the brand-specific string gets both the target and
				// the manufacturer name.
				case ObjectiveRequirementType.RACE_WON: return (Manufacturer == string.Empty) ? Localizer.Format("ID_UI_DAILY_GOALS_WINS", Objective.Target) :
					Localizer.Format("ID_UI_DAILY_GOALS_MANU_WINS", Objective.Target, Manufacturer);
				default: return string.Empty;
				}
			}
			private set{}
		}
		
		public string RewardTexture
		{
			get { return Hub.Instance.RedeemerManager.GetTextureName(Reward, false); }
		}
		public Color RewardColor
		{
			get { return Hub.Instance.RedeemerManager.GetQuantityTextColour(Reward); }
		}
		
		/// <summary>
		/// An unknown code logs an error and falls back to RACE_WON, so a bad code yields a
		/// race-win objective instead of an exception.
		/// </summary>
		private ObjectiveRequirementType GetTypeFromString(string type)
		{
			switch (type)
			{
			case "rw": return ObjectiveRequirementType.RACE_WON;
			case "ps": return ObjectiveRequirementType.PERFECT_SHIFT;
			case "pd": return ObjectiveRequirementType.PERFECT_DRIFT;
			case "pl": return ObjectiveRequirementType.PERFECT_LAUNCH;
			case "pu": return ObjectiveRequirementType.PERFORMANCE_UPGRADE;
			case "vu": return ObjectiveRequirementType.VISUAL_UPGRADE;
			default:
				EB.Debug.LogError("No objective type defined for string " + type);
				return ObjectiveRequirementType.RACE_WON;
			}
		}

		/// <summary>
		/// An unknown category likewise logs and falls back to CAR.
		/// </summary>
		private ObjectiveCategory GetCategoryFromString(string cat)
		{
			switch (cat)
			{
			case "car": return ObjectiveCategory.CAR;
			case "mid": return ObjectiveCategory.MID;
			case "long": return ObjectiveCategory.LONG;
			default:
				EB.Debug.LogError("Unknown objective category {0}", cat);
				return ObjectiveCategory.CAR;
			}
		}
		
		public string GetManufacturerLogoName()
		{
			// The brand is lowercased before matching. An empty manufacturer or an unlisted brand
			// returns an empty string.
			if (Manufacturer != string.Empty)
			{
				switch (Manufacturer.ToLower())
				{
				case "acura": return "CarBrand_Acura";
				case "bmw": return "CarBrand_BMW";
				case "dodge": return "CarBrand_Dodge";
				case "srt": return "CarBrand_SRT";
				case "ford": return "CarBrand_Ford";
				case "honda": return "CarBrand_Honda";
				case "pontiac": return "CarBrand_Pontiac";
				case "chevrolet": return "CarBrand_Chevrolet";
				default: break;
				}
			}
			return string.Empty;
		}
	}
	#endregion

	#region Members

	/// <summary>
	/// Pending counts per objective, filled by LogObjectiveAction and flushed by Report.
	/// </summary>
	private List<ObjectiveReport> _reportList = new List<ObjectiveReport>();
	
	/// <summary>
	/// Keyed by objective Id, so an objective reported several times between reads appears once.
	/// Report fills it and GetObjectiveProgress empties it.
	/// </summary>
	private Dictionary<string, ObjectiveData> _shouldDisplayDict = new Dictionary<string, ObjectiveData>();
	
	public const int MAX_DAILY_GOALS = 3;
	#endregion
	
	#region Accessors
	public static ObjectivesManager Instance { get; private set; }
	public List<ObjectiveData> Objectives { get; private set; }
	#endregion
	
	#region Enums
	public enum ObjectiveCategory
	{
		CAR,
		MID,
		LONG,
	}
	
	public enum ObjectiveRequirementType
	{
		RACE_WON,
		PERFECT_SHIFT,
		PERFECT_DRIFT,
		PERFECT_LAUNCH,
		PERFORMANCE_UPGRADE,
		VISUAL_UPGRADE,
		
		NUM,
	}
	#endregion

	/// <summary>
	/// Created here so Objectives is an empty list, not null, before Initialize runs.
	/// </summary>
	public ObjectivesManager()
	{
		Objectives = new List<ObjectiveData>();
	}

	/// <summary>
	/// Only incomplete objectives of the given type are counted. When no recipe is passed, the
	/// profile's current recipe decides the car brand. Counts stay local until Report.
	/// </summary>
	public void LogObjectiveAction(ObjectiveRequirementType type, bool checkManufacturer = true, CarDB.Recipe playerCurrentRecipe = null)
	{
		if(Objectives!=null)
		{
			ObjectiveData objective;
			for (int i=0; i<Objectives.Count; i++)
			{
				objective = Objectives[i];
				
				if (objective.RequirementType == type)
				{
					//added this objectives complete check because Current was going over the target by one then reporting to server
					if (!objective.Objective.IsComplete)
					{
						CarDB.Recipe recipe = playerCurrentRecipe == null ? Profile.Instance.Recipe : playerCurrentRecipe;

						var objectiveManu = objective.Manufacturer;
						// The brand comes from the car's logo sprite name, lowercased. Any name
						// containing "srt" is treated as dodge, so Dodge objectives accept SRT
						// cars.
						var recipeManu = CarDB.GetCarMetaData(recipe.hash).logoSpriteName.ToLower();
						if(recipeManu.ToLower().Contains("srt"))
						{
							recipeManu = "dodge";
						}
						
						// The match is by substring: an objective for "ford" accepts a logo name
						// containing "ford". No brand check is made when checkManufacturer is
						// false or the objective has no manufacturer.
						if (checkManufacturer && objectiveManu != string.Empty && !recipeManu.Contains(objectiveManu.ToLower()))
							continue;
						
						// Only one report exists per objective Id. The first match creates it with
						// count 1 and later matches increment that report.
						var item = _reportList.Find(report => report.Id == objective.Objective.Id);
						if (item != null)
						{
							item.IncrementCount();
						}
						else
						{
							var objectiveReport = new ObjectiveReport(
								objective.Category.ToString().ToLower(), 
								objective.Objective.Id, 
								1);
							
							_reportList.Add(objectiveReport);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the objectives touched since the last call that are still incomplete, then clears
	/// the set so each is returned only once.
	/// </summary>
	public List<ObjectiveData> GetObjectiveProgress()
	{
		List<ObjectiveData> list = new List<ObjectiveData>();

		foreach(ObjectiveData objective in _shouldDisplayDict.Values)
		{
			if (!objective.Objective.IsComplete)
			{
				list.Add(objective);
			}
		}
		_shouldDisplayDict.Clear();
		return list;
	}

	public void Report()
	{
		if (_reportList.Count > 0)
		{
			//increase the progress of this task item
			foreach (ObjectiveReport obj in _reportList)
			{
				// Reports for objectives no longer in the list are skipped locally but are still
				// sent in the batch.
				var target = Objectives.Find(objective => objective.Objective.Id == obj.Id);
				if (target == null)
					continue;
				// Local progress rises by one for each report entry, so the display reflects the
				// change before the server replies.
				target.Objective.IncrementProgress(1);
				_shouldDisplayDict[target.Objective.Id] = target;
			}

			// The server reply is routed to OnObjectivesLoaded. The list is cleared after the call
			// so the next Report does not resend these actions.
			Hub.Instance.ObjectivesManager.Report(_reportList, OnObjectivesLoaded);
			_reportList.Clear();
		}
	}
	
	/// <summary>
	/// After the reload, completed objectives are marked Rewarded before the callback receives the
	/// rebuilt list. The callback may be null.
	/// </summary>
	public void ResyncObjectives(EB.Action<List<ObjectiveData>> cb)
	{
		Hub.Instance.ObjectivesManager.Sync((objectives) => 
		{
			OnObjectivesLoaded(objectives);

			//added this becuase once an objective is rewareded, a new one is queued up to be
			//the actual next one, this should remove the glimpse of the next objective in the summary screen
			foreach(var objective in Objectives)
			{
				if(objective.Objective.IsComplete)
				{
					objective.Rewarded = true;
				}
			}

			if (cb != null)
				cb(Objectives);
		});
	}
	
	public int NewObjectiveCount()
	{
		int count = 0;
		if(Objectives!=null) {
		foreach (var item in Objectives)
		{
			if (item.Objective.IsNew)
				count++;
		}
		}
		return count;
	}
	
	public int GetCompletedCount()
	{
		int count = 0;
		foreach (var item in Objectives)
		{
			if (item.Objective.IsComplete)
				count++;
		}
		return count;
	}
	
	/// <summary>
	/// With checkRewarded true, only a complete objective not yet rewarded counts. With it false,
	/// any complete objective counts.
	/// </summary>
	public bool AnyObjectiveComplete(bool checkRewarded)
	{
		foreach (var item in Objectives)
		{
			if (item.Objective.IsComplete)
			{
				if ((checkRewarded && !item.Rewarded) || !checkRewarded)
					return true;
			}
		}
		return false;
	}
	
	public bool AllObjectivesComplete()
	{
		foreach (var item in Objectives)
		{
			if (!item.Objective.IsComplete)
				return false;
		}
		// An empty list returns false, so having no objectives does not count as all complete.
		return Objectives.Count > 0 ? true : false;
	}
	
	/// <summary>
	/// Set true on every reload and cleared by ShowingObjectivesScreen once the screen is shown.
	/// </summary>
	public bool ShouldShowObjectiveScreen
	{
		get;
		private set;
	}
	
	public void ShowingObjectivesScreen()
	{
		ShouldShowObjectiveScreen = false;
	}
	
	/// <summary>
	/// Asks the hub to reset, then resyncs without a callback so the list reflects the reset.
	/// </summary>
	public void ResetObjectives()
	{
		Hub.Instance.ObjectivesManager.ResetObjectives();
		//force a re-sync
		ResyncObjectives(null);
	}
	
	/// <summary>
	/// Rebuilds the list from scratch and drops invalid items. New ObjectiveData objects start with
	/// LastProgressShown at 0.
	/// </summary>
	private void OnObjectivesLoaded(List<ObjectiveItem> objectives)
	{
		Objectives.Clear();
		foreach (var item in objectives)
		{
			if (item.IsValid)
					Objectives.Add(new ObjectiveData(item));
		}
		
		// Sorts by category in enum order CAR, MID, LONG. List.Sort is unstable, so the order
		// within one category is not guaranteed.
		Objectives.Sort(
		delegate(ObjectiveData x, ObjectiveData y)
		{
			if (x.Category < y.Category) return -1;
			if (x.Category > y.Category) return 1;
			return 0;
		});
		
		ShouldShowObjectiveScreen = true;
	}
	
	private void Awake()
	{
		// Whichever instance runs Awake last becomes the static Instance.
		Instance = this;
	}

	public void Initialize()
	{
		// Loads the objectives already fetched first, then subscribes so later fetches also
		// rebuild the list.
		OnObjectivesLoaded(Hub.Instance.ObjectivesManager.Objectives);
		Hub.Instance.ObjectivesManager.OnFetchedObjectivesComplete += OnObjectivesLoaded;
	}
}
