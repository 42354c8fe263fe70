using System.Collections.Generic;
namespace IxbeRia
{
    public class FifoQueue<T>
    {
        /// <summary>
        /// Zero or less means unbounded; a positive value caps how many items push accepts.
        /// </summary>
        private int maxSize;
        private List<T> queue;

        public FifoQueue(int maxSize)
        {
            this.maxSize = maxSize;
            this.queue = new List<T>();
        }

        public FifoQueue()
        {
            this.maxSize = 0;
            this.queue = new List<T>();
        }

        public bool push(T toPush)
        {
            // With maxSize 3 and three items held, 3 + 1 > 3 rejects the item and leaves the list
            // unchanged.
            if (this.maxSize > 0 && this.queue.Count + 1 > this.maxSize)
            {
                return false;
            }

            this.queue.Add(toPush);
            return true;
        }

        public T pop()
        {
            // On an empty queue the list indexer throws ArgumentOutOfRangeException, so callers
            // check count first.
            T toReturn = this.queue[0];
            // RemoveAt(0) shifts every remaining item down one slot, so each pop costs time
            // proportional to count.
            this.queue.RemoveAt(0);
            return toReturn;
        }

        public T peek()
        {
            return this.queue[0];
        }

        public void clear()
        {
            this.queue.Clear();
        }

        public int count()
        {
            return this.queue.Count;
        }
    }
}
