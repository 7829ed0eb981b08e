/*
 * Base for finders that locate one Unity object of type T. Conditions given to the constructor or
 * added later are combined with a logical AND by CheckConditions, and each subclass implements the
 * parameterless Find. The Find overload that takes a parent stores the parent and index before it
 * delegates. ToString and the assertion messages can then show a chain: the parent's text, then
 * '*', the index and the type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using NUnit.Framework;
using UnityEngine;

namespace IntegrationTests.Finders
{
    abstract public class AbstractFinder<T> : IFinder<T> where T : UnityEngine.Object
    {
        private          object           Parent  { get; set; }
        private          int              Index   { get; set; }
        private readonly List<Condition<T>> _conditions = new List<Condition<T>>();
        
        
        public AbstractFinder(params Condition<T>[] conditions)
        {
            _conditions.AddRange(conditions);
        }

        protected string LocalAssertMessage(string message)
        {
            return $"{this} => {message}";
        }

        protected bool CheckConditions(T input)
        {
            // All returns true on an empty list, so a finder with no conditions accepts every
            // object it is offered.
            return _conditions.All(x => x(input));
        }
        
        public void AddCondition(Condition<T> condition)
        {
            _conditions.Add(condition);
        }

        public override string ToString()
        {
            return (Parent == null ? string.Empty : $"{Parent} => ") + $"*{Index} {GetType().GetRealTypeName()}";
        }

        public T Find(object parent, int currentIndex = 0, bool includeInactive = false)
        {
            // Parent and Index are overwritten on every call, so a finder shared between callers
            // reports the most recent caller in its messages.
            Parent = parent;
            Index  = currentIndex;
            
            return Find(includeInactive);
        }

        abstract public T Find(bool includeInactive = false);
    }
}
