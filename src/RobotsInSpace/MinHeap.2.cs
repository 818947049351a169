namespace RobotsInSpace
{
    partial class MinHeap<T>
    {
        /// <summary>
        /// Sinks the element at i until neither child is smaller.
        /// </summary>
        private void Heapify(int i)
        {
            int smallest = i;
            if (left(i) < m_count && m_data[left(i)].CompareTo(m_data[smallest]) < 0)
                smallest = left(i);
            if (right(i) < m_count && m_data[right(i)].CompareTo(m_data[smallest]) < 0)
                smallest = right(i);

            if (smallest != i)
            {
                Swap(i, smallest);
                Heapify(smallest);
            }
        }

        /// <summary>
        /// Stores key at index and lifts it until its parent is not larger.
        /// </summary>
        public void HeapDecreaseKey(int index, T key)
        {
            m_data[index] = key;
            while (index > 0 && m_data[parent(index)].CompareTo(m_data[index]) > 0)
            {
                Swap(index, parent(index));
                index = parent(index);
            }
        }

        private void Swap(int a, int b)
        {
            T tmp = m_data[a];
            m_data[a] = m_data[b];
            m_data[b] = tmp;
        }
    }
}
