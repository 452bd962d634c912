using System;
using System.Collections.Generic;

namespace DataStructures
{
    /// <summary>
    /// Base class for items that can be stored in a FastPriorityQueue.
    /// </summary>
    public class PriorityQueueItem
    {
        /// <summary>
        /// The priority of the item in the queue; lower values come first
        /// </summary>
        public float Priority { get; protected internal set; }

        /// <summary>
        /// Represents the index in the queue, aka the place in the array
        /// </summary>
        public int QueueIndex { get; internal set; }

    }

    /// <summary>
    /// A fixed-size min-priority queue implemented as a binary heap over an array.
    /// </summary>
    public class FastPriorityQueue<T> where T : PriorityQueueItem
    {
        /// <summary>
        /// The list of nodes, with an (offset by one) implicit reconstruction
        /// of the tree structure.
        /// Conceptually, the root node &lt;c&gt;n0&lt;/c&gt; is the node at array index 1.  Each subsequent
        /// node &lt;c&gt;n&lt;sub&gt;k&lt;/sub&gt;&lt;/c&gt; has a parent node &lt;c&gt;n&lt;sub&gt;floor(k/2)&lt;/sub&gt;&lt;/c&gt;.
        /// And a left child node &lt;c&gt;n&lt;sub&gt;2k&lt;/sub&gt;&lt;/c&gt;.
        /// and a right child node &lt;c&gt;n&lt;sub&gt;2k+1&lt;/sub&gt;&lt;/c&gt;.
        /// The node at array index 0 is not used.
        /// </summary>
        private T[] m_Nodes;

        /// <summary>
        /// The number of nodes in the queue.
        /// </summary>
        private int m_Count;

        /// <summary>
        /// Instantiate a new Priority Queue.
        /// </summary>
        /// <param name="count">The maximum number of nodes in the queue.</param>
        public FastPriorityQueue(int count)
        {
            // Slot 0 is left unused so the parent of k is k/2 and the children are 2k and 2k+1. A
            // queue of count 10 allocates 11 slots.
            m_Nodes = new T[count + 1];
        }

        /// <summary>
        /// Returns the number of nodes in the queue.
        /// O(1)
        /// </summary>
        public int Count
        {
            get
            {
                return m_Count;
            }
        }

        /// <summary>
        /// Returns the maximum number of items that can be enqueued at once in this queue.   Once you hit this number (ie. once Count == MaxSize),
        /// attempting to enqueue another item will cause undefined behavior.  O(1)
        /// </summary>
        public int MaxSize
        {
            get
            {
                return m_Nodes.Length - 1;
            }
        }

        /// <summary>
        /// Returns the head of the queue, without removing it (use Dequeue() for that).
        /// O(1)
        /// </summary>
        public T First
        {
            // Returns null when the queue is empty, because slot 1 is cleared on removal.
            get { return m_Nodes[1]; }
        }

        /// <summary>
        /// Removes every node from the queue.
        /// O(n)
        /// </summary>
        public void Clear()
        {
            // Only slots 1..m_Count hold nodes, so clearing that range empties the array.
            Array.Clear(m_Nodes, 1, m_Count);
            m_Count = 0;
        }

        /// <summary>
        /// Returns (in O(1)!) whether the given node is in the queue. If node is null or was not constructed with an ItemIndex, then the result is undefined. O(1)
        /// </summary>
        public bool Contains(T node)
        {
			return m_Nodes[node.QueueIndex] == node;
        }

        /// <summary>
        /// Enqueue a node for further processing.  If the queue is full, behavior is undefined. O(log n)
        /// </summary>
        public void Enqueue(T node, float priority)
        {
            // Enqueue performs no capacity check, so going past MaxSize throws
            // IndexOutOfRangeException.
            node.Priority = priority;
            m_Count++;
            m_Nodes[m_Count] = node;
            node.QueueIndex = m_Count;
            CascadeUp(m_Nodes[m_Count]);
        }

        /// <summary>
        /// Removes the head of the queue and returns it.
        /// </summary>
        public T Dequeue()
        {
            // On an empty queue m_Nodes[1] is null and Remove will throw.
            var ret = m_Nodes[1];
            Remove(ret);
            return ret;
        }

        /// <summary>
        /// Changes the maximum number of nodes the queue can hold, keeping the nodes that still fit.
        /// O(n)
        /// </summary>
        /// <param name="count">The new maximum number of nodes in the queue.</param>
        public void Resize(int count)
        {
            T[] newNodes = new T[count + 1];
            // Nodes past the new capacity are dropped, and m_Count is lowered to match.
            var minCount = Math.Min(count, m_Count); 
            for (var i = 0; i <= minCount; i++)
            {
                newNodes[i] = m_Nodes[i];
            }
            m_Nodes = newNodes;
            m_Count = minCount;
        }

        /// <summary>
        /// This method must be called on a node every time its priority changes while it is in the queue.  
        /// <b>Forgetting to call this method will result in a corrupted queue!</b>
        /// Calling this method on a node not in the queue results in undefined behavior O(log n)
        /// </summary>
        /// <param name="node">The node to call UpdatePriority() on</param>
        public void UpdatePriority(T node, float priority)
        {
            node.Priority = priority;
            OnNodeUpdated(node);
        }

        /// <summary>
        /// Removes a node from the queue.  The node does not need to be the head of the queue.  
        /// If the node is not in the queue, the result is undefined.  If unsure, check Contains() first
        /// O(log n)
        /// </summary>
        /// <param name="node">The node to remove from the queue.</param>
        public void Remove(T node)
        {
            // Removing the last slot needs no reordering. Any other slot is filled by the last
            // node, which is then sifted up or down.
            if (node.QueueIndex == m_Count)
            {
                m_Nodes[m_Count] = null;
                m_Count--;
            }
            else
            {
                var formerLastNode = m_Nodes[m_Count];
                Swap(node, formerLastNode);
                m_Nodes[m_Count] = null;
                m_Count--;
                OnNodeUpdated(formerLastNode);
            }
        }

        /// <summary>
        /// Enumerates the nodes in the queue, in array order.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
			for (int i = 1; i <= m_Count; i++)
			{
				yield return m_Nodes[i];
			}
        }

        /// <summary>
        /// <b>Should not be called in production code.</b>
		/// Checks to make sure the queue is still in a valid state.  Used for testing/debugging the queue.
        /// </summary>
        public bool IsValidQueue()
        {
            // Each non-null node is checked against both children. Equal priorities are valid.
            for (var i = 0; i < m_Nodes.Length; i++)
            {
                var node = m_Nodes[i];
                if (node != null)
                {
                    var leftChildIndex = i * 2;
                    if (leftChildIndex < m_Nodes.Length)
                    {
                        var child = m_Nodes[leftChildIndex];
                        if (child != null)
                        {
                            if (HasHigherPriority(child, node)) return false;
                        }
                    }
                    var rightChildIndex = leftChildIndex + 1;
                    if (rightChildIndex < m_Nodes.Length)
                    {
                        var child = m_Nodes[rightChildIndex];
                        if (child != null)
                        {
                            if (HasHigherPriority(child, node)) return false;
                        }
                    }
                }
            }
            return true;
        }

        private void Swap(T node1, T node2)
        {
            //Swap the nodes
            m_Nodes[node1.QueueIndex] = node2;
            // The array slots and the QueueIndex fields must be swapped together, or Contains and
            // Remove will point at the wrong slot.
            m_Nodes[node2.QueueIndex] = node1;

            //Swap their indicies
            var temp = node1.QueueIndex;
            node1.QueueIndex = node2.QueueIndex;
            node2.QueueIndex = temp;
        }


	    //This method moves a node up in the tree until it is at the highest point where it
		//has greater or equal priority to its parent
        private void CascadeUp(T node)
        {
            //aka Heapify-up
            var parent = node.QueueIndex >> 1;
            // Stops at the root (index 1). Slot 0 is never compared.
            while (parent >= 1)
            {
                var parentNode = m_Nodes[parent];
                // The node stops only when its parent is strictly smaller. On a tie it moves above
                // the parent.
                if (HasHigherPriority(parentNode, node))
                    break;

                //Node has lower priority value, so move it up the heap
                Swap(node, parentNode);

                parent = node.QueueIndex >> 1;
            }
        }

        private bool HasHigherPriority(T higher, T lower)
        {
			// Strict less-than, so equal priorities never count as higher.
			return higher.Priority < lower.Priority;
        }

        private void CascadeDown(T node)
        {
            //aka Heapify-down
            int finalQueueIndex = node.QueueIndex;
            // The node is held out of the array and written once at its final slot, while
            // higher-priority children move up into the gap.
            while (true)
            {
                var childLeftIndex = 2 * finalQueueIndex;

                // If leaf node, we're done
                if (childLeftIndex > m_Count)
                {
                    node.QueueIndex = finalQueueIndex;
                    m_Nodes[finalQueueIndex] = node;
                    break;
                }

                // Check if the left-child is higher-priority than the current node
                var childLeft = m_Nodes[childLeftIndex];
                if (HasHigherPriority(childLeft, node))
                {
                    // Check if there is a right child. If not, swap and finish.
                    var childRightIndex = childLeftIndex + 1;
                    if (childRightIndex > m_Count)
                    {
                        node.QueueIndex = childLeftIndex;
                        childLeft.QueueIndex = finalQueueIndex;
                        m_Nodes[finalQueueIndex] = childLeft;
                        m_Nodes[childLeftIndex] = node;
                        break;
                    }
                    // Check if the right-child is higher-priority than the left-child
                    var childRight = m_Nodes[childRightIndex];
                    // On a tie the left child wins.
                    if (!HasHigherPriority(childRight, childLeft))
                    {
                        // left is highest, move it up and continue
                        childLeft.QueueIndex = finalQueueIndex;
                        m_Nodes[finalQueueIndex] = childLeft;
                        finalQueueIndex = childLeftIndex;
                    }
                    else
                    {
                        // right is even higher, move it up and continue
                        childRight.QueueIndex = finalQueueIndex;
                        m_Nodes[finalQueueIndex] = childRight;
                        finalQueueIndex = childRightIndex;
                    }
                }
                // Not swapping with left-child, does right-child exist?
                else
                {
                    var childRightIndex = childLeftIndex + 1;
                    if (childRightIndex > m_Count)
                    {
                        node.QueueIndex = finalQueueIndex;
                        m_Nodes[finalQueueIndex] = node;
                        break;
                    }
                    // Check if the right-child is higher-priority than the current node
                    var childRight = m_Nodes[childRightIndex];
                    if (HasHigherPriority(childRight, node))
                    {
                        childRight.QueueIndex = finalQueueIndex;
                        m_Nodes[finalQueueIndex] = childRight;
                        finalQueueIndex = childRightIndex;
                    }
                    // Neither child is higher-priority than current, so finish and stop.
                    else
                    {
                        node.QueueIndex = finalQueueIndex;
                        m_Nodes[finalQueueIndex] = node;
                        break;
                    }
                }
            }
        }

		private void OnNodeUpdated(T node)
		{

		    var parentIndex = node.QueueIndex >> 1;
			// For the root, parentIndex is 0 and slot 0 is null. The parentIndex check comes
			// first, so the null node is never read.
			var parentNode = m_Nodes[parentIndex];
			if (parentIndex > 0 && HasHigherPriority(node, parentNode))
			{
				//Node has lower priority value, so move it up the heap
				CascadeUp(node);
			}
			else
			{
				//Node has higher priority value, so move it down the heap
				CascadeDown(node); //Percolate down the heap
			}
		}
    }
}
