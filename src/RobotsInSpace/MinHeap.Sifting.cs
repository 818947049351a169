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
                T tmp = m_data[i];
                m_data[i] = m_data[smallest];
                m_data[smallest] = tmp;
                Heapify(smallest);
            }
        }

        /// <summary>
        /// Stores key at index and lifts it until its parent is not larger.
        /// </summary>
        public void HeapDecreaseKey(int index, T key)
        {
            while (index > 0 && m_data[parent(index)].CompareTo(key) > 0)
            {
                m_data[index] = m_data[parent(index)];
                index = parent(index);
            }
            m_data[index] = key;
        }
    }
}
