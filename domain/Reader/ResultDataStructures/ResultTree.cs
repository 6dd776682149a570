using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Calculations;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.ResultDataStructures
{
    /// <summary>
    /// The calculated results of a session: one node a measurement step, with the calculations
    /// made on its results as child nodes.
    /// </summary>
    public class ResultTree : IResultTree
    {
        public List<ResultTreeNode> Children { get; set; } = new List<ResultTreeNode>();
    }

    /// <summary>
    /// The results of one step: the step, the calculation that holds its result rows, and the
    /// nodes of the calculations made on them.
    /// </summary>
    public class ResultTreeNode
    {
        public Step Step { get; set; }

        public CalculationBase Calculation { get; set; }

        public ResultTreeNode Parent { get; private set; }

        public List<ResultTreeNode> Children { get; } = new List<ResultTreeNode>();

        /// <summary>
        /// Appends a child node and makes this node its parent; returns the child.
        /// </summary>
        public ResultTreeNode AddChild(ResultTreeNode child)
        {
            child.Parent = this;
            Children.Add(child);
            return child;
        }
    }
}
