/*
 * Node of a DynamicList, holding its Prev/Next links and Index. Its methods keep those links
 * consistent when the item joins, leaves or swaps with a neighbour. When swapping, it also
 * exchanges the two transforms' local positions so the on-screen order follows the list.
 */
using UnityEngine;

public class DynamicListItem : MonoBehaviour {

	[HideInInspector]
	public string ItemName;
	[HideInInspector]
	public DynamicListItem Prev;
	[HideInInspector]
	public DynamicListItem Next;

	[HideInInspector]
	public int Index;

	private DynamicList _list;

	/// <summary>
	/// Finds the DynamicList two levels up the hierarchy on first use and caches it, so the item
	/// must sit under a child of the list object.
	/// </summary>
	protected DynamicList ContainerList {
		get { 
			if (_list == null) {
				_list = gameObject.transform.parent.gameObject.transform.parent.gameObject.GetComponent<DynamicList>();
			}
			return _list;
		}
	}

	public void SetDraggablePanel( UIDraggablePanel panel ) {
		UIDragPanelContents dragger = gameObject.GetComponent<UIDragPanelContents>();
		if (dragger != null) {
			dragger.draggablePanel = panel;				
		}
	}

	/// <summary>
	/// Links this item between top and bottom and points each non-null neighbour back at it. A null
	/// end makes this item the head or the tail.
	/// </summary>
	public void PutInList(DynamicListItem top, DynamicListItem bottom, int index)
	{
		Index = index;
		Prev  = top;
		Next  = bottom;

		if (Prev != null)
			Prev.Next = this;
		if (Next != null)
			Next.Prev = this;
	}
	public void RemoveFromList()
	{
		// Joins the two neighbours to each other before destroying the game object. The caller
		// still has to drop the item from its own list.
		if(Prev != null) 
			Prev.Next = Next;        
		if(Next != null)
			Next.Prev = Prev;

		Destroy(this.gameObject);
	}

	public void PushUp()
	{
		// Swaps local positions with Prev and shifts both indices, e.g. items at 2 and 1 become 1
		// and 2. The links are left for DynamicList.MoveUp to change.
		if(Prev == null)
				return;
		//carbon copy of our position
		Vector3 myPos = new Vector3(Prev.gameObject.transform.localPosition.x, Prev.gameObject.transform.localPosition.y, Prev.gameObject.transform.localPosition.z);
		Vector3 prevsPos = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);

		Prev.gameObject.transform.localPosition = prevsPos;
		gameObject.transform.localPosition = myPos;

		Index--;
		Prev.Index++;
	}
	public void PushDown()
	{
		// Same swap with Next. At the tail there is no Next, so nothing moves.
		if(Next == null)
				return;
		//carbon copy of our position
		Vector3 myPos = new Vector3(Next.gameObject.transform.localPosition.x, Next.gameObject.transform.localPosition.y, Next.gameObject.transform.localPosition.z);
		Vector3 prevsPos = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
		
		Next.gameObject.transform.localPosition = prevsPos;
		gameObject.transform.localPosition = myPos;

		Index++;
		Next.Index--;
	}
}
