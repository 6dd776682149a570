using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// A node of a session's step tree: the protocol, its measurement and control steps, and the
    /// calculations made on them.
    /// </summary>
    public abstract class Step
    {
        private readonly List<Step> children = new List<Step>();

        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public abstract StepType Type { get; }

        public Step Parent { get; private set; }

        public IList<Step> Children => children.AsReadOnly();

        /// <summary>
        /// Appends a child step and makes this step its parent; returns the child.
        /// </summary>
        public T AddChild<T>(T child) where T : Step
        {
            child.Parent = this;
            children.Add(child);
            return child;
        }

        /// <summary>
        /// True for steps that produce measured or calculated results.
        /// </summary>
        public virtual bool CanHaveResults()
        {
            return false;
        }

        /// <summary>
        /// The nearest step of the given type above this one, or this step itself when includeSelf
        /// is set and it has that type; null when there is none.
        /// </summary>
        public Step GetAncestor(StepType type, bool includeSelf)
        {
            for (Step step = includeSelf ? this : Parent; step != null; step = step.Parent)
            {
                if (step.Type == type)
                {
                    return step;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds this step (with includeSelf) and the steps below it to result in tree order, each
        /// step before its children. A type keeps the steps of that type only; directOnly stops at
        /// the direct children; onlyWithResults keeps the steps that can have results.
        /// </summary>
        public void GetChildren(StepType? type, List<Step> result, bool directOnly, bool includeSelf, bool onlyWithResults)
        {
            if (includeSelf && Matches(type, onlyWithResults))
            {
                result.Add(this);
            }

            foreach (Step child in children)
            {
                if (!directOnly)
                {
                    child.GetChildren(type, result, false, true, onlyWithResults);
                }
                else if (child.Matches(type, onlyWithResults))
                {
                    result.Add(child);
                }
            }
        }

        private bool Matches(StepType? type, bool onlyWithResults)
        {
            return (type == null || Type == type) && (!onlyWithResults || CanHaveResults());
        }
    }

    /// <summary>
    /// A step of the protocol the instrument runs.
    /// </summary>
    public abstract class ProtocolStep : Step
    {
        public TimeSpan? Duration { get; set; }
    }
}
