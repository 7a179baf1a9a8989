/*
 * Immutable path stored as a linked chain from the last step back to the start. Each node carries
 * the total cost so far. AddStep returns a new path that shares the existing chain, so branching
 * paths cost little. Enumeration yields the last step first and the start last.
 */
using System.Collections;
using System.Collections.Generic;

namespace PRIVIVAN.Model {
    public class Path<Node> : IEnumerable<Node> {
        public Node LastStep { get; private set; }
        public Path<Node> PreviousSteps { get; private set; }
        public int TotalCost { get; private set; }

        private Path(Node lastStep, Path<Node> previousSteps, int totalCost) {
            LastStep = lastStep;
            PreviousSteps = previousSteps;
            TotalCost = totalCost;
        }

        public Path(Node start) : this(start, null, 0) {}

        public Path<Node> AddStep(Node step, int stepCost) {
            // The new path's cost is this path's total plus stepCost. For example, total 3 with a
            // step of 2 gives 5.
            return new Path<Node>(step, this, TotalCost + stepCost);
        }

      public IEnumerator<Node> GetEnumerator() {
            Path<Node> p = this;
            while (p != null) {
                yield return p.LastStep;
                p = p.PreviousSteps;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
