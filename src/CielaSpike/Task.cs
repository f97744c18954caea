// Stand-in for the missing part of Thread Ninja, completing the partial copy in Ninja.cs beside it
// (namespace CielaSpike): the Task that StartCoroutineAsync runs as a coroutine. It sits here, not in
// stubs/Libs, because it reads Ninja and TaskState, which live in this assembly. The routine starts
// on a worker thread; yielding Ninja.JumpToUnity moves it onto the main thread (its later yields go
// to the engine as in any coroutine) and Ninja.JumpBack moves it back to a worker.
using System;
using System.Collections;
using System.Threading;

namespace CielaSpike
{
    public class Task : IEnumerator
    {
        private readonly IEnumerator routine;
        private volatile bool inBackground;
        private volatile bool finished;
        private object current;

        public Task(IEnumerator routine)
        {
            this.routine = routine;
            State = TaskState.Init;
        }

        public TaskState State { get; private set; }

        /// <summary>
        /// What the routine threw on a worker or on the main thread, or null.
        /// </summary>
        public Exception Exception { get; private set; }

        public object Current
        {
            get { return current; }
        }

        /// <summary>
        /// Called by the engine on the main thread once a frame (or after what Current waits for).
        /// </summary>
        public bool MoveNext()
        {
            current = null;
            if (State == TaskState.Init)
            {
                State = TaskState.Running;
                RunInBackground();
                return true;
            }
            if (State != TaskState.Running)
            {
                return false;
            }
            if (inBackground)
            {
                return true;
            }
            if (finished)
            {
                State = Exception != null ? TaskState.Error : TaskState.Done;
                return false;
            }
            if (!Step())
            {
                State = Exception != null ? TaskState.Error : TaskState.Done;
                return false;
            }
            if (routine.Current == Ninja.JumpBack)
            {
                RunInBackground();
            }
            else if (routine.Current != Ninja.JumpToUnity)
            {
                current = routine.Current;
            }
            return true;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stops the routine before its next step.
        /// </summary>
        public void Cancel()
        {
            if (State == TaskState.Init || State == TaskState.Running)
            {
                State = TaskState.Cancelled;
            }
        }

        private bool Step()
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                Exception = e;
                return false;
            }
        }

        /// <summary>
        /// Runs the routine on a worker until it ends or yields Ninja.JumpToUnity; other yields
        /// there are passed over.
        /// </summary>
        private void RunInBackground()
        {
            inBackground = true;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                while (State == TaskState.Running)
                {
                    if (!Step())
                    {
                        finished = true;
                        break;
                    }
                    if (routine.Current == Ninja.JumpToUnity)
                    {
                        break;
                    }
                }
                inBackground = false;
            });
        }
    }
}
