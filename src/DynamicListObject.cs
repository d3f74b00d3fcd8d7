/*
 * A DynamicList bound to a UIGrid among its children. It sizes the grid's cells from GridSize plus
 * ItemSpacing and reports the list's total height.
 */
using UnityEngine;

public class DynamicListObject : DynamicList
{
	public int ItemSpacing = 0;

	private UIGrid _grid = null;
	private Vector2 _gridSize;

	public float ListHeight
	{
		// The cell height already includes ItemSpacing once GridSize is set: a height of 80,
		// spacing of 10 and 5 items give 450.
		get { return _grid.cellHeight * _items.Count; }
	}

	public Vector2 GridSize
	{
		get { return _gridSize; }
		// Stores the unspaced size; only the grid's cell height gets ItemSpacing added.
		set { _gridSize = value; _grid.cellWidth = _gridSize.x; _grid.cellHeight = _gridSize.y + ItemSpacing; }
	}

	public override void Awake()
	{
		base.Awake();

		_grid = gameObject.GetComponentInChildren<UIGrid>();
		if(_grid == null)
		{
			EB.Debug.LogError("Could not find UIGrid on dynamic list object");
			return;
		}

		_gridSize = new Vector2(_grid.cellWidth, _grid.cellHeight);
	}
}
