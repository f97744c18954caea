/*
 * Declares task states, two marker objects, and MonoBehaviour extensions that wrap an IEnumerator
 * routine in a Task and start that Task as a Unity coroutine on the given behaviour.
 */
using System.Collections;
using UnityEngine;

namespace CielaSpike
{
    public enum TaskState
    {
        Init,
        Running,
        Done,
        Cancelled,
        Error
    }

    public static class Ninja
    {
        public static readonly object JumpToUnity = new object();
        public static readonly object JumpBack = new object();
    }

    public static class ThreadNinjaMonoBehaviourExtensions
    {
        public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine, out Task task)
        {
            task = new Task(routine);
            return behaviour.StartCoroutine(task);
        }

        /// <summary>
        /// Overload for callers that don't need the Task handle; the Task is still created, then
        /// dropped.
        /// </summary>
        public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine)
        {
            Task task;
            return behaviour.StartCoroutineAsync(routine, out task);
        }
    }
}
