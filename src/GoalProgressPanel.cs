/*
 * Shows a panel that slides in and lists up to three objective goals with their progress.
 * ShowProgress reads progress from ObjectivesManager and waits until no report is animating. It
 * then merges the entries into _data, writes the starting values and starts WaitToReport, which
 * also waits for any item delivery to finish before running AnimateIn. AnimateIn slides the panel
 * in and grows it one row per goal, revealing each row as the height passes it. It then shows the
 * final values, holds them, and reverses everything. At the end, AnimateIn clears _data and
 * _reportingInProgress, which frees the next queued report.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB;

public class GoalProgressPanel : MonoBehaviour 
{
	/// <summary>
	/// How long the final values stay on screen before the panel slides out.
	/// </summary>
	public float SecondsToShow = 2.0f;
	
	private GameObject _background;
	private GameObject _border;
	
	/// <summary>
	/// Three fixed rows, Item0 to Item2; this matches the three-goal limit in SetGoalProgress.
	/// </summary>
	private GameObject[] _progressItems;
	/// <summary>
	/// With two goals, the background grows to 60 + 2×50 = 160 and the border to 80 + 2×50 = 180.
	/// </summary>
	private float _itemHeight = 50f;		
	private float _initBGHeight = 60f;	
	private float _initBorderHeight = 80f;
	
	private float _onScreenYPos = 220f;
	/// <summary>
	/// OnOpenScreen parks the panel at this y position.
	/// </summary>
	private float _offScreenYPos = 280f;
	
	private List<ProgressData> _data;
	
	/// <summary>
	/// True from the end of WaitToReport until AnimateIn finishes.
	/// </summary>
	private bool _reportingInProgress;
	public bool ReportingInProgress {
		get { return _reportingInProgress; }
	}
	
    void Awake() 
	{
		_data = new List<ProgressData>();
		
		_progressItems = new GameObject[3];
		_background = Util.GetObjectExactMatch(gameObject, "BG");
		_border = Util.GetObjectExactMatch(gameObject, "Border");
		
		for(int i = 0; i < 3; i++)
		{
			_progressItems[i] = Util.GetObjectExactMatch(gameObject, "Item" + i);
			NGUITools.SetActive(_progressItems[i], false); 
		}
	}
	

	void OnOpenScreen()
	{
		// Resets the position and heights to the collapsed state, so the tweens start from known
		// values.
		gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, _offScreenYPos, gameObject.transform.localPosition.z);
		
		_background.transform.localScale = new Vector3(_background.transform.localScale.x, _initBGHeight, _background.transform.localScale.z);
    	_border.transform.localScale = new Vector3(_border.transform.localScale.x, _initBorderHeight, _border.transform.localScale.z);
	}
	
	void SetupGoals()
	{
		for(int i = 0; i < _data.Count; i++)
		{
			Util.GetObjectExactMatch(_progressItems[i], "ItemName").GetComponent<UILabel>().text = _data[i].Name;
			// Shows the value before this report's increment, using NGUI colour markup. For
			// example, current 7, increment 2 and required 10 show "5 /10", and AnimateIn later
			// writes 7.
			Util.GetObjectExactMatch(_progressItems[i], "ProgressLabel").GetComponent<UILabel>().text = "[3AB1EA]" + (_data[i].Current - _data[i].Increment).ToString() + "[-] /" + _data[i].Required.ToString();
		}
	}
	
	IEnumerator WaitToReport()
	{
		GameObject itemPanel = ScreenManager.Instance.FindScreen("ItemDeliveredPanelUI", true);
		// The item delivery panel is checked so that the two reports do not play at once.
		bool deliveringItem = itemPanel != null && itemPanel.GetComponent<ItemDeliveredPanelUI>().DeliveryInProgress;
		
		// deliveringItem is re-read every frame, so a delivery that starts or ends while
		// waiting changes the wait.
		while(_reportingInProgress || deliveringItem)
		{
			yield return 1;
			deliveringItem = itemPanel != null && itemPanel.GetComponent<ItemDeliveredPanelUI>().DeliveryInProgress;
		}
		
		// The flag is set before AnimateIn starts, so that other waiting reports keep waiting.
		_reportingInProgress = true;
		StartCoroutine(AnimateIn());
	}
	
	IEnumerator AnimateIn()
	{
		TweenPosition tp = gameObject.GetComponent<TweenPosition>();	
		tp.enabled = true;
		tp.Play(true);
		// Waits for the slide-in to finish before the panel grows.
		yield return new WaitForSeconds(tp.duration);
		
		TweenScale ts1 = _background.GetComponent<TweenScale>();
		float backgroundHeight = _initBGHeight + _itemHeight * _data.Count;
		float borderHeight = _initBorderHeight + _itemHeight * _data.Count;
		
		float duration = ts1.duration - ts1.duration * ((3 - _data.Count) / 3);
		
		ts1.from = new Vector3(_background.transform.localScale.x, _initBGHeight, _background.transform.localScale.z);  
		ts1.to = new Vector3(_background.transform.localScale.x, backgroundHeight, _background.transform.localScale.z);	
		ts1.duration = duration;
		ts1.enabled = true;
		ts1.Play(true);
		
		TweenScale ts2 = _border.GetComponent<TweenScale>();
		ts2.from = new Vector3(_border.transform.localScale.x, _initBorderHeight, _border.transform.localScale.z);  
		ts2.to = new Vector3(_border.transform.localScale.x, borderHeight, _border.transform.localScale.z);	
		ts2.duration = duration;
		ts2.enabled = true;
		ts2.Play(true);
		
		for(int i = 0; i < _data.Count; i++)
		{
			// Row i appears once the background height reaches 60 + (i+1)×50; for example, row 0
			// appears at 110.
			while(_background.transform.localScale.y < _initBGHeight + (i + 1) * _itemHeight)
			{
				yield return null;
			}
			NGUITools.SetActive(_progressItems[i], true);
		}
		
		yield return new WaitForSeconds(0.2f);
		
		for(int i = 0; i < _data.Count; i++)
		{
			Util.GetObjectExactMatch(_progressItems[i], "ProgressLabel").GetComponent<UILabel>().text = "[3AB1EA]" + _data[i].Current.ToString() + "[-] /" + _data[i].Required.ToString();
		}

		yield return new WaitForSeconds(SecondsToShow);
		
		// Reverses all three tweens to collapse the panel and slide it out.
		tp.Play(false);
		ts1.Play(false);
		ts2.Play(false);
		
		//Hide them one at a time
		for(int i = _data.Count - 1; i >=0; i--)
		{
			// Each row hides once the shrinking height drops below that row's threshold.
			while(_background.transform.localScale.y > _initBGHeight + (i + 1) * _itemHeight)
			{
				yield return null;
			}
			NGUITools.SetActive(_progressItems[i], false);
		}
		yield return new WaitForSeconds(tp.duration);

		tp.enabled = false;
		ts1.enabled = false;
		ts2.enabled = false;
		// Clearing the data and the flag ends the report, so a waiting ShowProgressWhenIdle can
		// continue.
		_data.Clear();
		_reportingInProgress = false;
	}
	
	void SetGoalProgress(string id, string name, int currentVal, int increment, int required)
	{
		// An entry with the same id is merged instead of added.
		ProgressData data = _data.Find(x => x.Id == id);
		// A fourth distinct goal is logged and dropped.
		if(data == null && _data.Count >= 3)
		{
			EB.Debug.LogError("Adding too many goals to goal progress panel");
			return;
		}
		
		if(data != null)
		{
			// For an existing entry, only the increment grows; its name, current value and
			// required value are unchanged.
			data.IncrementProgress(increment);			
		}
		else
		{
			ProgressData pd = new ProgressData(id, name, currentVal, increment, required);
			_data.Add(pd);
		}
	}
	
	public class ProgressData
	{
		public ProgressData(string id, string name, int currentVal, int increment, int required)
		{
			Id = id;
			Name = name;
			Current = currentVal;
			Increment = increment;
			Required = required;
		}

		public void IncrementProgress(int amount)
		{
			// Keeps Increment between its current value and Required. For example, with Required
			// 10 and Increment 8, an amount of 5 becomes 2; a negative amount becomes 0.
			amount = Mathf.Clamp(amount, 0,  Required - Increment);
			
			Increment += amount;
		}
		
		public string Id { get; private set; }
		public string Name { get; private set; }
		public int Current { get; private set; }
		public int Increment { get; private set; }
		public int Required { get; private set; }
	}

	/// <summary>
	/// Clones the label and fades the clone from scale 1 to 1.5 and alpha 1 to 0 over 0.3 seconds.
	/// The clone is destroyed when the scale tween finishes.
	/// </summary>
	void GlowText(UILabel label)
	{
		float scaleOrigin = 1.0f;
		float scaleDestination = 1.5f;
		float alphaOrigin = 1.0f;
		float alphaDestination = 0.0f;
		float duration = 0.3f;
		
		GameObject bonusFX = Instantiate(label.gameObject) as GameObject;
		bonusFX.name = bonusFX.name + "GlowClone";
		bonusFX.transform.parent = label.transform.parent;
		bonusFX.transform.localPosition = label.transform.localPosition;
		bonusFX.transform.localScale = label.transform.localScale;
		bonusFX.transform.localRotation = label.transform.localRotation;

		UITweener[] uiTweens = bonusFX.GetComponents<UITweener>();
		foreach(UITweener uiTween in uiTweens)
		{
			// Tweens copied from the original label are removed, so only the two new tweens run.
			Destroy(uiTween);
		}
		
		TweenScale ts = bonusFX.AddComponent<TweenScale>();
		ts.from = bonusFX.transform.localScale * scaleOrigin;
		ts.to = bonusFX.transform.localScale * scaleDestination;
		ts.duration = duration;
		ts.enabled = true;
		ts.onFinished = delegate(UITweener obj) 
		{
			Destroy(bonusFX);
		};			

		TweenAlpha ta = bonusFX.AddComponent<TweenAlpha>();
		ta.from = alphaOrigin;
		ta.to = alphaDestination;
		ta.duration = duration;
		ta.enabled = true;
	}
	
	public void ShowProgress()
	{		
		List<ObjectivesManager.ObjectiveData> progress = ObjectivesManager.Instance.GetObjectiveProgress();
		
		// With an empty progress list, nothing is shown.
		if(progress.Count > 0)
		{
			// A report still animating clears its goals when it ends, so new ones wait for it.
			StartCoroutine(ShowProgressWhenIdle(progress));
		}
	}
	
	private IEnumerator ShowProgressWhenIdle(List<ObjectivesManager.ObjectiveData> progress)
	{
		while(_reportingInProgress)
		{
			yield return null;
		}
		
		foreach(ObjectivesManager.ObjectiveData ood in progress)
		{
			// LastProgressShown is passed in as the increment.
			SetGoalProgress(ood.Objective.Id, ood.Name, ood.Objective.Current, ood.LastProgressShown, ood.Objective.Target);
		}
		
		SetupGoals();
		
		StartCoroutine(WaitToReport());
	}
	
	public void ToggleProgressUI(bool enable)
	{
	    NGUITools.SetActive(gameObject, enable);
	}
}
