// Stand-in for the Artemis entity system library (Artemis-CSharp): the blackboard, named values
// that all systems share (EntitySystem.BlackBoard).
using System.Collections.Generic;

namespace Artemis.Blackboard
{
    /// <summary>
    /// Values by name, safe to use from several threads.
    /// </summary>
    public class BlackBoard
    {
        private readonly Dictionary<string, object> entries = new Dictionary<string, object>();
        private readonly object entriesLock = new object();

        /// <summary>
        /// Sets the value of name, replacing an earlier one.
        /// </summary>
        public void SetEntry<T>(string name, T value)
        {
            lock (entriesLock)
            {
                entries[name] = value;
            }
        }

        /// <summary>
        /// The value of name; the default of T when none is set or the value is of another type.
        /// </summary>
        public T GetEntry<T>(string name)
        {
            lock (entriesLock)
            {
                object value;
                if (entries.TryGetValue(name, out value) && value is T)
                {
                    return (T)value;
                }
                return default(T);
            }
        }
    }
}
