using System;
using System.Collections.Generic;

namespace BrideVik
{
    /// <summary>
    /// A set of objects held by weak references, so being in it keeps no object alive. Not thread-safe.
    /// </summary>
    public sealed class WeakReferenceCollection<T> where T : class
    {
        private readonly List<WeakReference<T>> m_Items = new List<WeakReference<T>>();

        public void Add(T item)
        {
            m_Items.RemoveAll(w => !w.TryGetTarget(out _));
            m_Items.Add(new WeakReference<T>(item));
        }

        public bool Remove(T item)
        {
            bool found = Contains(item);
            m_Items.RemoveAll(w => !w.TryGetTarget(out T target) || ReferenceEquals(target, item));
            return found;
        }

        public bool Contains(T item)
        {
            return m_Items.Exists(w => w.TryGetTarget(out T target) && ReferenceEquals(target, item));
        }
    }
}
