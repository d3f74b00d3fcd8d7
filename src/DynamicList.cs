/*
 * Keeps an ordered set of DynamicListItem objects in two forms at once: the _items list, whose
 * order matches each item's Index, and the Prev/Next links held on the items themselves. Insert
 * appends at the tail. MoveElement swaps an item with a neighbour in the list, in the links and on
 * screen. RemoveElement bubbles the target to the tail before unlinking and destroying it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DynamicList : MonoBehaviour
{
	public enum ElementMoveDirection
	{
		FORWARD = 0,
		BACKWARD
	}

	protected List<DynamicListItem> _items = null;

	/// <summary>
	/// Throws if read before Awake has created the list.
	/// </summary>
	public int ListSize { get { return _items.Count; } }

	public void ClearList()
	{
		// Removing from the tail means each RemoveElement call finds its target already last, so
		// nothing needs to move.
		for(int i = _items.Count - 1; i >= 0; i--)
			RemoveElement(i);
	}

	public DynamicListItem GetElementAt(int index)
	{
		if (index < 0 || index >= _items.Count)
		{
			EB.Debug.LogError("Invalid dynamic list index {0}", index);
			return null;
		}
		return _items[index];
	}

	public void MoveElement(int index, ElementMoveDirection direction )
	{
		if (index < 0 || index >= _items.Count)
		{
			EB.Debug.LogError("Invalid list index {0}", index);
			return;
		}

		// PushUp must run before MoveUp, because it swaps positions and Index with the current
		// Prev, which MoveUp then changes. At index 0 both calls do nothing and the order is kept.
		if(direction == ElementMoveDirection.FORWARD)
		{
			_items[index].PushUp();

			MoveUp(_items[index]);

			if(index > 0)
			{
				DynamicListItem temp = _items[index];
				_items[index] = _items[index - 1];
				_items[index - 1] = temp;
			}
		}
		else
		{
			_items[index].PushDown();

			MoveDown(_items[index]);
			if(index < _items.Count - 1)
			{
				DynamicListItem temp = _items[index];
				_items[index] = _items[index + 1];
				_items[index + 1] = temp;
			}
		}
	}

	public void AddElement(DynamicListItem item)
	{
		Insert(item);
	}

	public void RemoveElement(int index)
	{
		if(index < 0 || index >= _items.Count)
		{
			EB.Debug.LogError("Cannot remove item at index {0}", index);
			return;
		}

		// Each BACKWARD move swaps the target with its successor, so it ends up last. Removing
		// index 1 of 4 swaps 1↔2, then 2↔3, then finds no Next at 3.
		for(int i = index; i < _items.Count; ++i)
	    {
	        MoveElement(i, ElementMoveDirection.BACKWARD);
	    }

		DynamicListItem item = _items[_items.Count - 1];
		
		item.RemoveFromList();

		_items.Remove(item);
	}

	/// <summary>
	/// Appends as the new tail, linked after the old tail with no Next. The Index equals the list
	/// position, e.g. the third item added gets 2.
	/// </summary>
	private void Insert(DynamicListItem item)
	{
		if(_items == null)
			_items = new List<DynamicListItem>();
		
		_items.Add(item);

		DynamicListItem lastElement = null;
		if(_items.Count >1)
		{
			lastElement = _items[_items.Count - 2];
		}
        item.PutInList(lastElement, null, _items.Count - 1);
	}

	private void MoveUp(DynamicListItem item)
	{
		if(item.Prev == null)
			return;

	    // Swaps item with its predecessor B. Item takes B's old Prev, B takes item's old Next, and
	    // both outer neighbours are repointed, so A,B,item,C becomes A,item,B,C.
	    DynamicListItem playerB = item.Prev;
	    DynamicListItem original = new DynamicListItem();

	    original.Next = item.Next;
	    original.Prev = item.Prev;

		item.Prev = playerB.Prev;
	    item.Next = playerB;
	    playerB.Prev = item;
	    playerB.Next = original.Next;

	    if (playerB.Next != null)
			playerB.Next.Prev = playerB;
	    if (item.Prev != null)
			item.Prev.Next = item;
	}

	private void MoveDown(DynamicListItem item)
	{
		if(item.Next == null)
			return;

	    // Mirror of MoveUp: A,item,N,C becomes A,N,item,C.
	    DynamicListItem nextPlayer = item.Next;
	    DynamicListItem original = new DynamicListItem();
	    
	    original.Next = item.Next;
	    original.Prev = item.Prev;
	    
		item.Next = nextPlayer.Next;
	    item.Prev = nextPlayer;
	    nextPlayer.Next = item;
	    nextPlayer.Prev = original.Prev;

	    if (nextPlayer.Prev != null)
			nextPlayer.Prev.Next = nextPlayer;
	    if (item.Next != null)
			item.Next.Prev = item;

	}

	/// <summary>
	/// Subclasses that override this must call base.Awake so that _items exists.
	/// </summary>
	public virtual void Awake () {
		_items = new List<DynamicListItem>();
	}
}
