using UnityEngine;

namespace Promises
{
    /// <summary>
    /// Engine-side helpers for promises. IfNull ties the callbacks registered through the returned
    /// promise to a GameObject's lifetime (see <see cref="PromiseBreaker"/>): once the object is
    /// destroyed they are skipped, so a late server answer does not touch a destroyed UI.
    /// </summary>
    public static class PromisesExtensions
    {
        public static Promise<T> IfNull<T>(this Promise<T> self, GameObject lifecycleObject)
        {
            return PromiseBreaker.IfNull(self, lifecycleObject);
        }

        public static Promise IfNull(this Promise self, GameObject lifecycleObject)
        {
            return PromiseBreaker.IfNull(self, lifecycleObject);
        }
    }
}
