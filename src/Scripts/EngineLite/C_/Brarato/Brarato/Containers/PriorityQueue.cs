using System.Collections.Generic;

namespace Brarato.Containers
{
	// A binary heap: Dequeue gives the item that the comparer orders first.
	public class PriorityQueue<T>
	{
		private List<T>		m_heap;
		private IComparer<T>	m_comparer;

		public PriorityQueue(IComparer<T> _comparer, int _capacity)
		{
			m_comparer = _comparer;
			m_heap = new List<T>(_capacity);
		}

		public int Count
		{
			get { return m_heap.Count; }
		}

		public void Enqueue(T _item)
		{
			m_heap.Add(_item);
			int i = m_heap.Count - 1;
			while (i > 0)
			{
				int parent = (i - 1) / 2;
				if (m_comparer.Compare(m_heap[i], m_heap[parent]) >= 0)
					break;
				Swap(i, parent);
				i = parent;
			}
		}

		public bool Dequeue(out T _item)
		{
			if (m_heap.Count == 0)
			{
				_item = default(T);
				return false;
			}

			_item = m_heap[0];
			int last = m_heap.Count - 1;
			m_heap[0] = m_heap[last];
			m_heap.RemoveAt(last);

			int i = 0;
			while (true)
			{
				int left = 2 * i + 1, right = left + 1, first = i;
				if (left < m_heap.Count && m_comparer.Compare(m_heap[left], m_heap[first]) < 0)
					first = left;
				if (right < m_heap.Count && m_comparer.Compare(m_heap[right], m_heap[first]) < 0)
					first = right;
				if (first == i)
					break;
				Swap(i, first);
				i = first;
			}
			return true;
		}

		private void Swap(int _a, int _b)
		{
			T t = m_heap[_a];
			m_heap[_a] = m_heap[_b];
			m_heap[_b] = t;
		}
	}
}
