// Plain stand-in for the Unity engine (not Unity's code): coroutines and what they wait for.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Unity derives WaitForSecondsRealtime from CustomYieldInstruction and waits through
    /// keepWaiting. Here it is a plain YieldInstruction, and Coroutine.Step reads its seconds to
    /// set a realtimeSinceStartup deadline.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    /// <summary>
    /// Has neither the priority setting nor the completed event of Unity's AsyncOperation.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        int readyFrame;
        float scaledUntil, realUntil;
        Coroutine waitingFor;
        AsyncOperation operation;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal bool Ready
        {
            get
            {
                if (Time.frameCount < readyFrame || Time.time < scaledUntil || Time.realtimeSinceStartup < realUntil) return false;
                if (waitingFor != null && !waitingFor.done) return false;
                return operation == null || operation.isDone;
            }
        }

        // Runs the routine up to its next yield and records what that yield waits for.
        internal void Step()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (System.Exception e)
                {
                    Engine.Exceptions.Add(e);
                    Debug.LogError(e);
                    Stop();
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) Stop();
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested) { stack.Push(nested); continue; }
                readyFrame = Time.frameCount + 1;
                scaledUntil = realUntil = 0;
                waitingFor = null;
                operation = null;
                if (yielded is WaitForSeconds ws) scaledUntil = Time.time + ws.seconds;
                else if (yielded is WaitForSecondsRealtime wr) realUntil = Time.realtimeSinceStartup + wr.seconds;
                else if (yielded is Coroutine co) waitingFor = co;
                else if (yielded is AsyncOperation op) operation = op;
                return;
            }
        }

        internal void Stop()
        {
            done = true;
            Engine.coroutines.Remove(this);
        }
    }
}
