using System.Collections.Generic;

namespace Brarato.Containers
{
	// The runtime's priority queue, ordered by the comparer: Dequeue gives the item that it orders first.
	public class PriorityQueue<T>
	{
		/// <summary>
		/// Each item is its own priority. Items that compare equal come out in no fixed order.
		/// </summary>
		private System.Collections.Generic.PriorityQueue<T, T>	m_queue;

		public PriorityQueue(IComparer<T> _comparer, int _capacity)
		{
			m_queue = new System.Collections.Generic.PriorityQueue<T, T>(_capacity, _comparer);
		}

		public void Enqueue(T _item)
		{
			m_queue.Enqueue(_item, _item);
		}

		/// <summary>
		/// Returns false, with _item set to its default, when the queue is empty.
		/// </summary>
		public bool Dequeue(out T _item)
		{
			T priority;
			return m_queue.TryDequeue(out _item, out priority);
		}
	}
}
