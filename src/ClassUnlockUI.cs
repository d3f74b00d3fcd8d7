/*
 * Builds a popup that announces the car class after the player's last completed story class. Awake
 * finds the panel, grid and draggable panel by child name and records the panel's starting
 * position. It then picks the class and calls SetParams, which runs Init. Init tints the flag and
 * title with that tier's colour, adds the unlocked, non-hidden cars of the class to the grid as
 * prefab items in sortPriority order, and queues a delayed slide of the draggable panel. The Yes
 * button, hooked up in OnStart, closes the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EB;

public class ClassUnlockUI : PopupScript
{
	public UILabel label;


	private bool _repositionNow;


	public UIDraggablePanel _draggablePanel;


	private GameObject panel;


	private UIGrid grid;


	private Vector3 _panelOrigPos;


	public GameObject carItemPrefab;


	public Vector2 InitialGridPosition = new Vector2(0f, 0f);


	private void Awake()
	{
		panel = EB.Util.GetObjectExactMatch(base.gameObject, "Draggable Panel");
		grid = EB.Util.GetObjectExactMatch(base.gameObject, "Grid").GetComponent<UIGrid>();
		_repositionNow = false;
		_draggablePanel = EB.Util.FindComponent<UIDraggablePanel>(panel);
		// Saved before any offset is applied, so EnterAnimation can bring the panel back to
		// exactly this spot.
		_panelOrigPos = panel.transform.localPosition;
		MapManager.Class lastCompletedStoryClass = Profile.Instance.GetLastCompletedStoryClass();
		// Each finished class unlocks the one after it; any other value skips SetParams, so the
		// label, colours and grid are left unfilled.
		switch (lastCompletedStoryClass)
		{
		case MapManager.Class.ONE:
			SetParams(CarClass.CAR_CLASS.TWO);
			break;
		case MapManager.Class.TWO:
			SetParams(CarClass.CAR_CLASS.THREE);
			break;
		case MapManager.Class.THREE:
			SetParams(CarClass.CAR_CLASS.FOUR);
			break;
		case MapManager.Class.FOUR:
			SetParams(CarClass.CAR_CLASS.FIVE);
			break;
		}
	}

	protected override void OnStart()
	{
		base.OnStart();
		GameObject buttonYes = EB.Util.GetObjectExactMatch(base.gameObject, "ButtonYes");
		if (buttonYes != null)
		{
			ButtonScript buttonScript = EB.Util.FindComponent<ButtonScript>(buttonYes);
			// Only the Yes button is wired here; if ButtonYes is absent, this close path does not
			// exist.
			buttonScript.onButtonClick += this.OnYes;
		}
	}

	public void SetParams(CarClass.CAR_CLASS carClass)
	{
		Init(carClass);
		// Applied after Init has queued its delayed slide, moving the draggable panel 1000 units
		// right of where it stood.
		_draggablePanel.transform.localPosition += new Vector3(1000f, 0f, 0f);
	}

	protected override void OnUpdate()
	{
	}

	private void Update()
	{
		if (_repositionNow)
		{
			_repositionNow = false;
			GameObject labelObject = EB.Util.GetObjectExactMatch(panel, "Label");
			NGUITools.SetActive(labelObject, true);
			float y = InitialGridPosition.y;
			BoxCollider boxCollider = panel.GetComponent<BoxCollider>();
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(panel.transform);
			boxCollider.center = new Vector3(bounds.center.x, bounds.center.y, 0f);
			base.transform.localPosition = new Vector3(22f, 0f, 0f);
			EnterAnimation();
		}
	}

	private void EnterAnimation()
	{
		// Dragging stays off while the panel slides from 1500 units right back to its saved
		// position; the completion callback re-enables dragging and snaps the position exactly.
		_draggablePanel.enabled = false;
		panel.transform.localPosition += new Vector3(1500f, 0f, 0f);
		AnimatePosition.Do(panel, EZAnimation.ANIM_MODE.To, _panelOrigPos, EZAnimation.expInOut, 1f, 0f, null, SafeAction.Wrap<EZAnimation>(this, delegate(EZAnimation anim)
		{
			_draggablePanel.enabled = true;
			panel.transform.localPosition = _panelOrigPos;
		}));
	}

	private void OnYes(GameObject caller)
	{
		ClosePopup();
	}

	private void OnOk(GameObject caller)
	{
		ClosePopup();
	}

	/// <summary>
	/// Subtraction comparer: it is negative when a has the lower sortPriority, so lower values sort
	/// first.
	/// </summary>
	public static int SortByPriority(MyCarsCarItem.MyCarInfo a, MyCarsCarItem.MyCarInfo b)
	{
		return a.carMetaData.sortPriority - b.carMetaData.sortPriority;
	}

	public void Init(CarClass.CAR_CLASS carClass)
	{
		// Shows the enum's underlying value plus one, so a class whose value is 1 reads "2".
		label.text = ((int)(carClass + 1)).ToString();
		int tierIndex = (int)carClass;
		// Keeps the index inside TierColors: with five colours, an index of 7 becomes 4 and a
		// negative index becomes 0.
		tierIndex = Mathf.Clamp(tierIndex, 0, Tuning.Instance.TierColors.Length - 1);
		GameObject flagIcon = EB.Util.GetObjectExactMatch(base.gameObject, "Flag_icon");
		if (flagIcon != null)
		{
			UISprite flagSprite = flagIcon.GetComponent<UISprite>();
			flagSprite.color = Tuning.Instance.TierColors[tierIndex];
		}
		GameObject flagGlow = EB.Util.GetObjectExactMatch(base.gameObject, "Flag_Glow");
		if (flagGlow != null)
		{
			UISprite glowSprite = flagGlow.GetComponent<UISprite>();
			glowSprite.color = Tuning.Instance.TierColors[tierIndex];
		}
		GameObject classTitle = EB.Util.GetObjectExactMatch(base.gameObject, "Class_title");
		if (classTitle != null)
		{
			UILabel titleLabel = classTitle.GetComponent<UILabel>();
			titleLabel.color = Tuning.Instance.TierColors[tierIndex];
		}
		int unlockedCount = 0;
		List<MyCarsCarItem.MyCarInfo> unlockedCars = new List<MyCarsCarItem.MyCarInfo>();
		bool showDefaultCarAsOwned = Tuning.Instance.ShowDefaultCarAsOwned;
		List<CarDB.CarMetaData> carDataForClass = CarDB.GetCarDataForClass(carClass);
		for (int i = 0; i < carDataForClass.Count; i++)
		{
			MyCarsCarItem.MyCarInfo myCarInfo = new MyCarsCarItem.MyCarInfo();
			myCarInfo.carMetaData = carDataForClass[i];
			// Hidden cars are skipped before the unlock check, so they never appear even when
			// unlocked.
			if (!myCarInfo.carMetaData.isHidden)
			{
				bool isUnlocked = UnlocksManager.Instance.IsUnlocked(myCarInfo.carMetaData.name);
				if (isUnlocked)
				{
					unlockedCars.Add(myCarInfo);
					unlockedCount++;
				}
			}
		}
		// Ascending sortPriority; j then becomes each item's display index.
		unlockedCars.Sort(SortByPriority);
		for (int j = 0; j < unlockedCars.Count; j++)
		{
			CreateItem(j, unlockedCars[j]);
		}
		// Lays out the newly added children, which CreateItem placed all at the same spot.
		grid.Reposition();
		// Both branches run the same slide from x -300 after a 0.75 s delay; they differ only in
		// dragging, which is allowed only when the grid holds four or more cars.
		if (unlockedCount < 4)
		{
			AnimatePosition.Do(_draggablePanel.gameObject, EZAnimation.ANIM_MODE.FromTo, new Vector3(-300f, _draggablePanel.transform.localPosition.y, _draggablePanel.transform.localPosition.z), EZAnimation.sinusOut, 1f, 0.75f, null, null);
			_draggablePanel.enabled = false;
		}
		else
		{
			AnimatePosition.Do(_draggablePanel.gameObject, EZAnimation.ANIM_MODE.FromTo, new Vector3(-300f, _draggablePanel.transform.localPosition.y, _draggablePanel.transform.localPosition.z), EZAnimation.sinusOut, 1f, 0.75f, null, null);
			_draggablePanel.enabled = true;
		}
	}

	private void CreateItem(int counter, MyCarsCarItem.MyCarInfo info)
	{
		GameObject carItem = NGUITools.AddChild(grid.gameObject, carItemPrefab);
		// Names are 1-based: counter 0 gives MyCar_CarItem[1].
		carItem.name = string.Format("MyCar_CarItem[{0}]", counter + 1);
		// Every item starts at (0, 0, -5); grid.Reposition in Init then spreads them out.
		Vector3 localPosition = Vector3.back * 5f;
		carItem.transform.localPosition = localPosition;
		ClassUnlockCarItem carItemComponent = carItem.GetComponent<ClassUnlockCarItem>();
		// A prefab without ClassUnlockCarItem is still added, just without car data.
		if (carItemComponent != null)
		{
			carItemComponent.Init(info.carMetaData);
		}
	}

	private void OnCarTextureLoaded(Texture2D texture)
	{
		if (null != texture)
		{
			GameObject textureHolder = EB.Util.GetObjectExactMatch(base.gameObject, "TextureHolder");
			UITexture uiTexture = EB.Util.FindComponent<UITexture>(textureHolder);
			if (uiTexture != null)
			{
				uiTexture.mainTexture = texture;
			}
			GameObject topGlow = EB.Util.GetObjectExactMatch(base.gameObject, "TopGlow");
			GameObject bottomGlow = EB.Util.GetObjectExactMatch(base.gameObject, "BottomGlow");
			if (null != topGlow)
			{
				AnimatePosition.Do(topGlow, EZAnimation.ANIM_MODE.By, new Vector3(-2000f, 0f, 0f), EZAnimation.linear, 0.9f, 0.1f, null, null);
			}
			if (null != bottomGlow)
			{
				AnimatePosition.Do(bottomGlow, EZAnimation.ANIM_MODE.By, new Vector3(2000f, 0f, 0f), EZAnimation.linear, 0.9f, 0.1f, null, null);
			}
		}
	}
}
