/*
 * Keeps a binary min-heap in an array. A node at index i has its parent at (i-1)>>1 and its
 * children at 2i+1 and 2i+2. m_count marks how many leading slots are live. Insert appends the
 * value at the end and calls HeapDecreaseKey on that index. Extract moves the last item to the
 * root and calls Heapify(0).
 */
using System;

namespace RobotsInSpace
{
    partial class MinHeap<T> where T : IComparable<T>
    {
        #region Private Members

        /// <summary>
        /// This is public so the pathfinder can locate a node's index with Array.IndexOf over the
        /// first Count slots.
        /// </summary>
        public T[] m_data;
        private const int DEFAULT_INIT_SIZE = 100;

        private int m_count = 0;

        #endregion

        #region Properties

        public int Count
        {
            get { return m_count; }
        }
        #endregion

        #region Constructor
        public MinHeap()
        {
            m_data = new T[DEFAULT_INIT_SIZE];
            m_count = 0;
        }
        #endregion

        #region Essential Heap functions

        private void BuildHeap()
        {
            for (int i = m_count / 2; i >= 0; i--)
                Heapify(i);
        }

        public void HeapSort()
        {
            int length = m_count;
            // This moves each root to the end of a shrinking range. It then restores m_count so
            // that every item stays counted.
            for (int i = m_count - 1; i >= 1; i--)
            {
                T tmp = m_data[0];
                m_data[0] = m_data[i];
                m_data[i] = tmp;
                m_count--;
                Heapify(0);
            }
            m_count = length;
        }

        public void HeapInsert(T value)
        {
            m_count++;
            // The array doubles in size, so the 101st insert copies 100 items into 200 slots.
            if (m_count > m_data.Length)
            {
                T[] temp = new T[m_data.Length * 2];
                System.Array.Copy(m_data, temp, m_data.Length);
                m_data = temp;
            }

            m_data[m_count - 1] = value;
            HeapDecreaseKey(m_count - 1, value);
        }

        public T HeapExtract()
        {
            // An empty heap throws instead of returning a value.
            if (m_count <= 0) throw new Exception("Heap is empty");

            T val = m_data[0];
            m_data[0] = m_data[m_count - 1];
            m_count--;
            Heapify(0);
            return val;
        }

        public void HeapDecreaseKey(T key)
        {
            // This matches by CompareTo equality, so it lifts the first element that ranks equal,
            // which need not be the same object.
            for (int i = 0; i < m_count; i++)
            {
                if (key.CompareTo(m_data[i]) == 0)
                {
                    HeapDecreaseKey(i, key);
                    return;
                }
            }
        }

        public T HeapHead()
        {
            return m_data[0];
        }
        #endregion

        #region Helper Functions

        private int parent(int i)
        {
            // For example, parent(5) is 2, and left(2) and right(2) are 5 and 6.
            return (i - 1) >> 1;
        }

        private int left(int i)
        {
            return (i << 1) + 1;
        }

        private int right(int i)
        {
            return (i << 1) + 2;
        }
        #endregion
    }

}
