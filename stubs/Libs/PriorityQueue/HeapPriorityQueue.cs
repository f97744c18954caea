// Stand-in for the older API of the High-Speed Priority Queue (namespace Priority_Queue):
// HeapPriorityQueue and PriorityQueueNode, which the served OptimizedPriorityQueue package has
// renamed. Hands on to its StablePriorityQueue, which keeps the old queue's order: lowest
// priority first, and nodes of equal priority in the order they came.
namespace Priority_Queue
{
    /// <summary>
    /// Base class of what a HeapPriorityQueue holds.
    /// </summary>
    public class PriorityQueueNode : StablePriorityQueueNode
    {
    }

    /// <summary>
    /// A min-priority queue of at most maxNodes nodes.
    /// </summary>
    public sealed class HeapPriorityQueue<T> where T : PriorityQueueNode
    {
        private readonly StablePriorityQueue<T> queue;

        public HeapPriorityQueue(int maxNodes)
        {
            queue = new StablePriorityQueue<T>(maxNodes);
        }

        public int Count
        {
            get { return queue.Count; }
        }

        public void Enqueue(T node, double priority)
        {
            queue.Enqueue(node, (float)priority);
        }

        /// <summary>
        /// Removes and returns the node of lowest priority.
        /// </summary>
        public T Dequeue()
        {
            return queue.Dequeue();
        }

        /// <summary>
        /// Removes node from wherever it is in the queue; a node that is not in the queue (any
        /// more) is left alone.
        /// </summary>
        public void Remove(T node)
        {
            if (queue.Contains(node))
            {
                queue.Remove(node);
            }
        }
    }
}
