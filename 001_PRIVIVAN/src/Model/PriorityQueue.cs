using System.Collections.Generic;
using System.Linq;
namespace PRIVIVAN.Model {
  /// <summary>
  /// Min-priority queue built on a SortedDictionary of FIFO queues. The lowest key comes out first,
  /// and equal keys keep insertion order. Dequeue requires a non-empty queue, so check IsEmpty
  /// first.
  /// </summary>
  internal class PriorityQueue<P,V>
  {
    private SortedDictionary<P,Queue<V>> list = new SortedDictionary<P,Queue<V>>();
 
    public void Enqueue(P priority, V value)
    {
      Queue<V> q;
      if (!list.TryGetValue(priority, out q))
      {
        q = new Queue<V>();
        list.Add(priority, q);
      }
      q.Enqueue(value);
    }

    public V Dequeue()
    {
      var pair = list.First();
      V v = pair.Value.Dequeue();
      // Removing empty buckets keeps First() pointing at a live queue and lets IsEmpty stay
      // accurate.
      if (pair.Value.Count == 0) // nothing left of the top priority.
        list.Remove(pair.Key);
      return v;
    }

    public bool IsEmpty
    {
      get { return !list.Any(); }
    }
  }
}
