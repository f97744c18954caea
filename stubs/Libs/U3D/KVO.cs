// Stand-in for U3D.KVO (namespace U3D.KVO), observable values and lists: the members the client
// calls. Setting a value or a list tells every observer, also when nothing changed; an observer
// registered "scoped" to a GameObject is dropped once that object is destroyed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace U3D.KVO
{
    /// <summary>
    /// The observers of an observable, each with the GameObject it lives as long as (or none).
    /// </summary>
    internal class Observers<A>
    {
        private readonly List<KeyValuePair<GameObject, A>> list = new List<KeyValuePair<GameObject, A>>();
        private readonly List<bool> scoped = new List<bool>();

        public void Add(GameObject owner, A observer)
        {
            list.Add(new KeyValuePair<GameObject, A>(owner, observer));
            scoped.Add(owner != null);
        }

        /// <summary>
        /// The observers still alive, in the order they were registered.
        /// </summary>
        public A[] Alive()
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (scoped[i] && list[i].Key == null)
                {
                    list.RemoveAt(i);
                    scoped.RemoveAt(i);
                }
            }
            return list.Select(it => it.Value).ToArray();
        }
    }

    public class ReadOnlyValueObserving<T>
    {
        protected T value;
        internal readonly Observers<Action<T>> observers = new Observers<Action<T>>();

        public T @get
        {
            get { return value; }
        }

        /// <summary>
        /// Calls observer with each new value for as long as owner lives.
        /// </summary>
        public void RegisterObserverScoped(GameObject owner, Action<T> observer)
        {
            observers.Add(owner, observer);
        }
    }

    public class ValueObserving<T> : ReadOnlyValueObserving<T>
    {
        public T @set
        {
            set
            {
                this.value = value;
                foreach (var observer in observers.Alive())
                {
                    observer(value);
                }
            }
        }
    }

    public class ReadOnlyListObserving<T>
    {
        protected ReadOnlyCollection<T> items = new ReadOnlyCollection<T>(new List<T>());
        internal readonly Observers<Action<ReadOnlyCollection<T>, ReadOnlyCollection<T>>> observers = new Observers<Action<ReadOnlyCollection<T>, ReadOnlyCollection<T>>>();

        public ReadOnlyCollection<T> @get
        {
            get { return items; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Calls observer with the old and the new list on each change, for as long as owner
        /// lives.
        /// </summary>
        public void RegisterObserverScoped(GameObject owner, Action<ReadOnlyCollection<T>, ReadOnlyCollection<T>> observer)
        {
            observers.Add(owner, observer);
        }

        /// <summary>
        /// Calls observer with the old and the new list on each change, for as long as the list
        /// lives.
        /// </summary>
        public void RegisterObserver(Action<ReadOnlyCollection<T>, ReadOnlyCollection<T>> observer)
        {
            observers.Add(null, observer);
        }
    }

    public class ListObserving<T> : ReadOnlyListObserving<T>
    {
        /// <summary>
        /// Replaces the list with a copy of the given one.
        /// </summary>
        public IEnumerable<T> @set
        {
            set
            {
                var old = items;
                items = new ReadOnlyCollection<T>(value != null ? value.ToList() : new List<T>());
                foreach (var observer in observers.Alive())
                {
                    observer(old, items);
                }
            }
        }

        /// <summary>
        /// The same as set.
        /// </summary>
        public IEnumerable<T> Set
        {
            set { @set = value; }
        }
    }
}
