using System;
using System.Collections.Generic;

/// <summary>
/// Minheap class.
///
/// How to implement a custom IComparable element for heap:
/// eg:
/// public class HeapElement : System.IComparable
/// {
/// 	public int CompareTo(System.Object other) 
/// 	{
/// 		HeapElement h = (HeapElement) other;
/// 		return value.CompareTo(h.value); // Normal compare.
/// 	}
/// }
/// </summary>
public class MinHeap<T> where T : System.IComparable, new()
{
	// The heap data
	private List<T> heap;

	// When constructed it builds up an empty heap with null first element
    public MinHeap()
    {
        heap = new List<T>();
		Clear();
    }
	
	// Also resets the heap to empty
	public void Clear ()
	{
		heap.Clear();
		// Slot 0 holds a dummy so that the children of i are 2i and 2i+1 and its parent is i/2.
		heap.Add(default(T)); // The first element is here to make calculations easier.
	}
	
	// Returns the min value without removal
	public T GetMin {
		get {
			// Throws when the heap is empty, because index 1 is then out of range.
			return heap[1];
		}
	}

	// This will return how many elements are currently in the heap
	public int Count
	{
		get {
			return heap.Count-1;
		}
	}

	//Inserts an element into the heap and rebalances it 
	public void Add(T element)
	{
		heap.Add(element);
		RecalcAdded();
	}

	/// <summary>
	/// Remove the specified element from the heap (if it is present)
	/// O(n)
	/// </summary>
	/// <param name="element">The element to remove from the heap</param>
	public void Remove(T element) {
		int index = heap.IndexOf(element);
		if (index != -1) {
			heap.RemoveAt(index);
			Heapify();
		}
    }
	
	// Pop the min element and move the last elemto to the first spot in the heap
	public T Pop()
	{
		if (Count > 0) {
			T min = heap[1];

            heap.RemoveAt(1);
            // The last element moves to the root and then sinks; with one element it is copied and
            // then removed, leaving the heap empty.
            heap.Insert(1, heap[heap.Count - 1]);
            heap.RemoveAt(heap.Count - 1);

            RecalcPopped();

			return min;
		} else {
			// An empty heap returns default(T) rather than throwing.
			return default(T);
		}
	}

	/// <summary>
	/// Heapify this heap.
	/// A repair of heap properties.O(n)
	/// </summary>
    private void Heapify() {
    	// Walks from the last index to 2, sinking any parent that is larger than its child.
    	for(int i= heap.Count-1; i > 1; i--) {
    		int parent = i >> 1;
    		parent = parent >= 0 ? parent : 0;

    		if(heap[parent].CompareTo(heap[i]) > 0) {
    			Swap(parent,i);
    			RecalcPopped(i);
    		}	
    	}
    }
	
	// Recalcs the tree by first switching out the bottom element on moving it up
	private void RecalcPopped(int index = 1)
	{
		bool moved = true;

		while(moved)
		{
			moved = false;

			int left = index * 2;
			int right = index*2 + 1;
			
			// If we have a full node.
			if(right <= heap.Count-1)
			{
				T me = heap[index];
				T ld = heap[left];
				T rd = heap[right];

				if(me.CompareTo(ld) > 0 || me.CompareTo(rd) > 0)
				{
					moved = true;
					// Swap with the smallest
					if(ld.CompareTo(rd) < 0)
					{
						Swap(index, left);
						index = left;
					}
					else
					{
						Swap(index, right);
						index = right;
					}
				}
			}
			else if (left <= heap.Count-1) // Only 1 child
			{
				T me = heap[index];
				T ld = heap[left];

				if (me.CompareTo(ld) > 0)
				{
					moved = true;
					Swap(index, left);
					index = left;
				}
			}
		}
	}
	
	/// <summary>
	/// Calcs the added element by moving it up the tree.
	/// </summary>
	/// <param name="idx">The index to use for calculation, default is the last element.</param>
	private void RecalcAdded(int idx = -1)
	{
		int index = (idx == -1) ? heap.Count-1 : idx;

		while(index > 1)
		{
			int parent = index>>1;
			
			T added = heap[index];
			T pare = heap[parent];

			// Stops as soon as the parent is no larger, so equal elements keep their positions.
			if(added.CompareTo(pare) < 0)
			{
				Swap(index,parent);
			}
			else
			{
				break;
			}

			index = parent;
		}
	}
	
	private void Swap(int index1, int index2)
	{
		T temp = heap[index1];
		heap[index1] = heap[index2];
		heap[index2] = temp;
	}
}
