/*
 * A* search over nodes that expose their own neighbours. Paths are expanded in order of cost so
 * far plus the caller's estimate. The first path taken from the queue that ends at destination is
 * returned; enumerating it yields the destination first. The result is null when the destination
 * cannot be reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIVIVAN.Model {
    public static class PathFinder {
      public static Path<Node> FindPath<Node>(Node start, Node destination, Func<Node, Node, int> distance, Func<Node, int> estimate)
          where Node : IHasNeighbours {
            var closed = new HashSet<Node>();
            var queue = new PriorityQueue<int, Path<Node>>();
            queue.Enqueue(0, new Path<Node>(start));

            while (!queue.IsEmpty) {
                var path = queue.Dequeue();
                // A node can be queued several times through different paths. Only the first,
                // cheapest one taken is expanded, and later copies are skipped.
                if (closed.Contains(path.LastStep)) continue;
                if (path.LastStep.Equals(destination)) return path;

                closed.Add(path.LastStep);

                foreach (Node n in path.LastStep.Neighbours) {
                    var d = distance(path.LastStep, n);
                    var newPath = path.AddStep(n, d);
                    queue.Enqueue(newPath.TotalCost + estimate(n), newPath);
                }
            }

            return null;
        }
    }
}
