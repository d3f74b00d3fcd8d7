/*
 * Keeps a scrolling NGUI grid of list items. Awake finds the UIGrid under the child named
 * "contents". PadEnd and the AddItemToPanel overloads then instantiate prefabs under that grid and
 * record them in _panelItems, and RemoveItemFromPanel takes them out of that list. Each add
 * overload resets the grid's cell size from the new item's size plus padding, so the item added
 * last sets the spacing for all of them. Items report selection through OnNewItemSelected, which
 * can spring the grid to centre the chosen item and clears selection on the others. Every method
 * uses _grid, so none may run before Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScrollListPanel : MonoBehaviour 
{
    public GameObject _emptyItemPrefab;
    /// <summary>
    /// When false, OnNewItemSelected returns at once, so neither the centring nor the deselection
    /// of the other items happens.
    /// </summary>
    public bool _animateToMiddleOnSelection;
    /// <summary>
    /// PadEnd instantiates this prefab and looks up a ScrollListItem on it to set ParentPanel, so
    /// the prefab needs that component.
    /// </summary>
    public GameObject ScrollListPaddingPrefab;
    
	/// <summary>
	/// Every AddItemToPanel overload instantiates this prefab. It must be set through
	/// GridItemPrefab first, and it must carry the component type that the chosen overload looks
	/// up.
	/// </summary>
	private GameObject _gridItemPrefab;
    private ScrollListItem _selectedItem;
    private UIGrid _grid;

    public UIPanel contents;

    /// <summary>
    /// Holds every created item in creation order, padding included. OnNewItemSelected calls
    /// GetComponent&lt;ScrollListItem&gt; on each entry, so each one needs that component.
    /// </summary>
    private List<GameObject> _panelItems = new List<GameObject>();
    public List<GameObject> PanelItems
    {
        get { return _panelItems; }
    }

    void Awake()
    {
        GameObject grid = EB.Util.GetObjectExactMatch(gameObject, "contents");
        // The grid is the object that gets moved, resized and repositioned by every other method
        // here.
        _grid = EB.Util.FindComponent<UIGrid>(grid);
    }

    public void Reposition(Vector3 newPosition, float strength)
    {
        // Springs the grid object toward newPosition. OnNewItemSelected uses a strength of 8.
        SpringPanel.Begin(_grid.gameObject, newPosition, strength, true);
    }

	public GameObject GridItemPrefab
    {
        get
        {
            return _gridItemPrefab;
        }
        set
        {
            _gridItemPrefab = value;
        }
    }
	
	public void OnNewItemSelected(ScrollListItem selectedItem)
    {
        if (!_animateToMiddleOnSelection)
            return;
        float distance = 0;
        // Only the x of this world point is used. Example: the item is at world x 1.2 and the
        // screen middle maps to 0.2, so distance is 1.0 and the grid is sprung 1.0 to the left.
        Vector3 screenMiddle = UICamera.mainCamera.ScreenToWorldPoint(new Vector3(EB.Util.ScreenSize.x * 0.5f, 0, 0));
        distance = selectedItem.gameObject.transform.position.x - screenMiddle.x;

        //Initial selection
        if (_selectedItem == null)
        {
        }
        else
        {
            //create a spring panel on the UI to move the grid to show this item in the center
            Reposition(new Vector3(_grid.gameObject.transform.position.x - distance, _grid.gameObject.transform.position.y, _grid.gameObject.transform.position.z), 8);
        }

        // The item is stored only after the move check. On the first selection _selectedItem is
        // still null, so the grid stays where it is, and only later selections spring it.
        _selectedItem = selectedItem;

        //Deselect all other items
        foreach (GameObject item in _panelItems)
        {
            ScrollListItem listItem = item.GetComponent<ScrollListItem>();
            // Compares component references, so only the newly selected item keeps its selected
            // state.
            if (listItem != _selectedItem)
            {
                listItem.ToggleItemSelected(false);
            }
        }
    }

    public void PadEnd(int amount = 1)
    {
        // An amount of zero or less adds nothing, but the grid is still repositioned.
        for (int index = 0; index < amount; ++index)
        {
            GameObject item = NGUITools.AddChild(_grid.gameObject, ScrollListPaddingPrefab);
            item.name = "padding";

            _panelItems.Add(item);

            ScrollListItem gridItem = EB.Util.FindComponent<ScrollListItem>(item);
            gridItem.ParentPanel = this;
        }
        // Lays out all grid children with the current cell size.
        _grid.Reposition();
    }

    public ScrollListItemPerformanceUpgrade AddItemToPanel(GameObject callbackGameObject, string callBackFunctionName, string label,
        CarDB.ENGINE_UPGRADE_CATEGORY engineUpgradeCategory, string textureName, float padding = 0.0f)
    {
        GameObject item = NGUITools.AddChild(_grid.gameObject, _gridItemPrefab);
        item.name = "ScrollListItem";

        ScrollListItemPerformanceUpgrade scrollListItem = EB.Util.FindComponent<ScrollListItemPerformanceUpgrade>(item);
        scrollListItem.ParentPanel = this;

        // Example: an item with Size.x 120 and padding 10 gives a cellWidth of 130 for every cell
        // in the grid.
        _grid.cellWidth = scrollListItem.Size.x + padding;
        scrollListItem.SetParameters(callbackGameObject, callBackFunctionName, label, engineUpgradeCategory, textureName);
        _panelItems.Add(item);

        return scrollListItem;
    }

    public ScrollListItemVisualUpgrade AddItemToPanel(GameObject callbackGameObject, string callBackFunctionName, string label, 
		string spriteName, CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory, float padding = 0.0f)
    {
        GameObject item = NGUITools.AddChild(_grid.gameObject, _gridItemPrefab);
        item.name = "ScrollListItem";

        ScrollListItemVisualUpgrade scrollListItem = EB.Util.FindComponent<ScrollListItemVisualUpgrade>(item);
        scrollListItem.ParentPanel = this;

        _grid.cellWidth = scrollListItem.Size.x + padding;
        scrollListItem.SetParameters(callbackGameObject, callBackFunctionName, label, spriteName, visualUpgradeCategory);
        _panelItems.Add(item);

        return scrollListItem;
    }

    public ScrollListItemVisualUpgrade AddItemToPanel(GameObject callbackGameObject, string callBackFunctionName, string label,
		string spriteName, CarDB.VisualUpgradeMetaData visualUpgradeMetadata, float padding = 0.0f)
    {
        GameObject item = NGUITools.AddChild(_grid.gameObject, _gridItemPrefab);
        item.name = "ScrollListItem";

        ScrollListItemVisualUpgrade scrollListItem = EB.Util.FindComponent<ScrollListItemVisualUpgrade>(item);
        scrollListItem.ParentPanel = this;

        _grid.cellWidth = scrollListItem.Size.x + padding;
        scrollListItem.SetParameters(callbackGameObject, callBackFunctionName, label, spriteName, visualUpgradeMetadata);
        _panelItems.Add(item);

        return scrollListItem;
    }

    public ScrollListItemVisualUpgrade AddItemToPanel(GameObject callbackGameObject, string callBackFunctionName, string label,
	    CarDB.VisualUpgradeMetaData visualUpgradeMetadata, bool owned, float padding = 0.0f)
    {
        GameObject item = NGUITools.AddChild(_grid.gameObject, _gridItemPrefab);
        item.name = "ScrollListItem";

        ScrollListItemVisualUpgrade scrollListItem = EB.Util.FindComponent<ScrollListItemVisualUpgrade>(item);
        scrollListItem.ParentPanel = this;

        _grid.cellWidth = scrollListItem.Size.x + padding;
        // This overload takes the sprite name from the metadata's icon name. It applies the owned
        // state after the parameters are set.
        scrollListItem.SetParameters(callbackGameObject, callBackFunctionName, label, visualUpgradeMetadata.visualUpgradeUIIconName, visualUpgradeMetadata);
        scrollListItem.ToggleOwned(owned);
        _panelItems.Add(item);

        return scrollListItem;
    } 
    
    public ScrollListItemOnline AddItemToPanel(float won, float lost, float currencyReward, float respect,
        string userTexturePath, string userOldTexturePath, string textureName, float padding = 0.0f)
    {
        GameObject item = NGUITools.AddChild(_grid.gameObject, _gridItemPrefab);
        item.name = "ScrollListItem";

        ScrollListItemOnline scrollListItem = EB.Util.FindComponent<ScrollListItemOnline>(item);

        _grid.cellWidth = scrollListItem.Size.x + padding;
        scrollListItem.SetParameters(won, lost, currencyReward, respect, userTexturePath, userOldTexturePath, textureName);
        _panelItems.Add(item);

        return scrollListItem;
    }

    public ScrollListItemRaceWars AddItemToPanel(ScrollListItemRaceWars.ITEM_TYPE carType, string userTexturePath,
        string textureName, float padding = 0.0f)
    {
        GameObject item = NGUITools.AddChild(_grid.gameObject, _gridItemPrefab);
        item.name = "ScrollListItem";

        ScrollListItemRaceWars scrollListItem = EB.Util.FindComponent<ScrollListItemRaceWars>(item);

        _grid.cellWidth = scrollListItem.Size.x + padding;
        scrollListItem.SetParameters(carType, userTexturePath, textureName);
        _panelItems.Add(item);

        return scrollListItem;
    }

    public ScrollListItemPUDelivered AddItemToPanel(
        CarDB.ENGINE_UPGRADE_CATEGORY engineUpgradeCategory, int upgradeLevel, float padding = 0.0f)
    {
        GameObject item = NGUITools.AddChild(_grid.gameObject, _gridItemPrefab);
        item.name = "ScrollListItem";

        ScrollListItemPUDelivered scrollListItem = EB.Util.FindComponent<ScrollListItemPUDelivered>(item);

        // This overload sizes rows through cellHeight from Size.y instead of cellWidth, for a
        // vertically stacked grid.
        _grid.cellHeight = scrollListItem.Size.y + padding;
        scrollListItem.SetParameters(engineUpgradeCategory, upgradeLevel);
        _panelItems.Add(item);

        return scrollListItem;
    }

    public void RemoveItemFromPanel(GameObject item, bool destroy = false)
    {
        // An item not in the list is ignored, even when destroy is true. Without destroy, a
        // removed item stays under the grid in the hierarchy.
        if (_panelItems.Contains(item) == true)
        {
            _panelItems.Remove(item);
            if (destroy == true)
                NGUITools.Destroy(item);
        }
    }
}
