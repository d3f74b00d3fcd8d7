/*
 * Builds and lays out one tab of gacha boxes inside a draggable, clipped grid. Awake finds the
 * "DraggablePanel" and "Grid" children, and Init must run after it: Init links the TabInfo back to
 * this tab and its parent UI, sizes the grid from the info, and fills it from the named gacha set.
 * ToggleSelected shows or hides the tab's children and updates its button. When it shows the tab,
 * it also re-centres the grid and sends the tab's name and description to the parent header.
 * DoInitalAnimations is a coroutine that slides the boxes in one after another.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class GachaTab : MonoBehaviour
{
	/// <summary>
	/// Per-tab settings. Unity does not serialize the two private back-references, so they stay
	/// null until Init assigns them.
	/// </summary>
	[Serializable]
	public class TabInfo
	{
		public string gachaSet;
		/// <summary>
		/// Chooses the prefab from the parent's _boxTypeToPrefab. The value EVENT also turns on
		/// filtering of expired boxes in AddBoxes.
		/// </summary>
		public GachaBoxObject.BOX_TYPE boxType;
		public string name;
		public string description;
		public bool isScrollable;

		/// <summary>
		/// Used both for the grid cell size and for the collider size of scrollable boxes.
		/// </summary>
		public Vector2 cellSize;
		public int numColumns;
		public float spacing;

		private GachaTab tabComponent;
		private NewGachaUI parent;

		public GachaTab TabComponent
		{
			get { return tabComponent; }
			set { tabComponent = value; }
		}

		public NewGachaUI Parent
		{
			get { return parent; }
			set { parent = value; }
		}
	}

	public TabInfo Info { get; private set; }
	public GachaTabButton _myButton;
	
	public List<GachaBoxObject> Boxes { get { return _boxes; } }
	private List<GachaBoxObject> _boxes = new List<GachaBoxObject>();
	private int _boxCount;

	private UIDraggablePanel _dragPanel;
	private UIGrid _grid;

	public float _verticalOffset = 48f;

	
	void Awake()
	{
		_dragPanel = EB.Util.GetObjectExactMatch(this.gameObject, "DraggablePanel").GetComponent<UIDraggablePanel>();
		_grid = EB.Util.GetObjectExactMatch(this.gameObject, "Grid").GetComponent<UIGrid>();
	}
	
	public void Init(TabInfo info, NewGachaUI parent)
	{
		info.TabComponent = this;
		info.Parent = parent;
		this.Info = info;
		
		TutorialHook hook = this.gameObject.GetComponent<TutorialHook>();
		if (hook != null)
		{
			hook._tutorialId = Info.name;
		}
		
		// Adds half the spacing to each cell. For example, cellSize.x 200 and spacing 20 give
		// cellWidth 210.
		_grid.cellWidth = Info.cellSize.x + Info.spacing * .5f;
		_grid.cellHeight = Info.cellSize.y + Info.spacing * .5f;

		_grid.maxPerLine = Info.numColumns;
		_grid.reverseOrder = true;

		// Worked example: cellSize.x 200 with 2 columns gives offsetX 100 - 200 = -100.
		var offsetX = Info.cellSize.x / Info.numColumns - Info.cellSize.x;
		var offsetY = Info.cellSize.y / 2 - _verticalOffset;
		_grid.transform.localPosition = new Vector3(
											offsetX, 
											offsetY, 
											this.transform.localPosition.z);

		AddBoxes ();
	}
	
	private void AddBoxes()
	{
		// Removes boxes from any earlier fill so that a second Init rebuilds the grid instead of
		// appending to it.
		foreach (GachaBoxObject boxObject in _boxes)
		{
			GameObject.Destroy(boxObject.gameObject);	
		}
		
		_boxes.Clear();
			
		List<EB.Sparx.GachaBox> boxes = EB.Sparx.Hub.Instance.GachaManager.GetGachaSet(Info.gachaSet).Boxes;

		// skip event boxes which are expired
		foreach (EB.Sparx.GachaBox curBox in boxes)
		{
			// Skips null entries. Past EndTime is only checked for EVENT tabs, and an EndTime of
			// -1 counts as never expiring.
			if (curBox == null || (curBox.EndTime < EB.Time.Now && curBox.EndTime != -1 && Info.boxType == GachaBoxObject.BOX_TYPE.EVENT))
			{
				continue;
			}

			GameObject boxObject = NGUITools.AddChild(_grid.gameObject, Info.Parent._boxTypeToPrefab[Info.boxType]);
			GachaBoxObject boxScript = boxObject.GetComponent<GachaBoxObject>();
			
			_boxes.Add(boxScript);
			boxScript._gachaUI = Info.Parent;
			boxScript.InitBox(curBox, curBox.Index);

			// A collider sized to the cell plus UIDragPanelContents lets a drag that starts on a
			// box scroll the shared panel.
			if (Info.isScrollable)
			{
				BoxCollider boxCollider = boxObject.AddComponent<BoxCollider>();
				boxCollider.size = Info.cellSize;
				UIDragPanelContents contents = boxObject.AddComponent<UIDragPanelContents>();
				contents.draggablePanel = _dragPanel;
			}
		}

		_dragPanel.disableDragIfFits = true;
		RepositionTab();
	}

	public void ToggleSelected(bool enable)
	{
		if (!enable)
		{
			// set active toggles the game objects, but we also have offset stuff attached to the arrows,
			// so we are changing them active state like this
			NGUITools.SetActiveChildren(gameObject, false);
		}
		else
		{
			NGUITools.SetActiveChildren(gameObject, true);
		}
		
		this._myButton.Selected = enable;
		
		if (enable)
		{
			RepositionTab();
			this.Info.Parent.UpdateHeaderLabels(this.Info.name, this.Info.description);
		}
	}

	private void RepositionTab()
	{
		// Unlike the offset in Init, this one also subtracts spacing * numColumns / 4. For
		// example, cellSize.x 200, 2 columns and spacing 20 give 100 - 200 - 10 = -110.
		var offsetX = Info.cellSize.x / Info.numColumns - Info.cellSize.x - Info.spacing * Info.numColumns * .25f;
		var offsetY = Info.cellSize.y / 2 - _verticalOffset;
		// Resets any scroll position before the grid is laid out again.
		this._dragPanel.transform.localPosition = Vector3.zero;
		_dragPanel.repositionClipping = true;

		_grid.transform.localPosition = new Vector3(
												offsetX, 
												offsetY, 
												this.transform.localPosition.z);
		
		_grid.Reposition();
	}

	/// <summary>
	/// Must be run with StartCoroutine. Each box needs a TweenPosition component. The boxes animate
	/// from last to first, 0.25 s apart, after an initial 0.2 s pause.
	/// </summary>
	public IEnumerator DoInitalAnimations()
	{
		// Turn off the boxes and set their offsets first
		foreach (GachaBoxObject boxObject in Boxes)
		{
			NGUITools.SetActive(boxObject._globalHolder, false);
		}

		yield return new WaitForSeconds(0.2f);

		int boxIndex = Boxes.Count - 1;
		while(boxIndex >= 0)
		{
			GachaBoxObject boxObject = Boxes[boxIndex];

			yield return new WaitForSeconds(0.25f);

			TweenPosition boxAnimation = boxObject.gameObject.GetComponent<TweenPosition>();
			// Starts the box 2000 units to the right. The tween's target is from + left * 2000,
			// which is the box's original local position.
			boxAnimation.from = boxObject.transform.localPosition + Vector3.right * 2000;
			boxAnimation.to = boxAnimation.from + Vector3.left * 2000;
			boxAnimation.Play(true);
			// Waits for the frame to end so the tween has placed the box off to the right before
			// its holder becomes visible.
			yield return new WaitForEndOfFrame();
			NGUITools.SetActive(boxObject._globalHolder, true);

			--boxIndex;
		}
	}
}
