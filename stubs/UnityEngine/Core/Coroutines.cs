// Stand-in for Unity: coroutines and yield instructions, run by EngineHost's frames.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    /// <summary>
    /// Only isDone and progress are kept, whereas Unity's AsyncOperation also has
    /// allowSceneActivation, priority and the completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();
        internal static bool endOfFramePass;
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private bool finished;
        private object waitingFor;
        private float resumeTime;
        private int resumeFrame;

        private Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            owner.coroutines.Add(coroutine);
            running.Add(coroutine);
            coroutine.run();
            return coroutine;
        }

        internal void stop()
        {
            finished = true;
            stack.Clear();
            owner.coroutines.Remove(this);
        }

        private void run()
        {
            while (!finished)
            {
                if (stack.Count == 0)
                {
                    stop();
                    return;
                }
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    stop();
                    return;
                }
                if (finished)
                {
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                waitingFor = current;
                resumeFrame = Time.frameCount + (current is WaitForEndOfFrame && endOfFramePass ? 1 : 0);
                if (current is WaitForSeconds wait)
                {
                    resumeTime = Time.time + wait.seconds;
                }
                return;
            }
        }

        private bool ready(bool endOfFrame)
        {
            if (waitingFor is WaitForEndOfFrame)
            {
                return endOfFrame && Time.frameCount >= resumeFrame;
            }
            if (endOfFrame || Time.frameCount <= resumeFrame)
            {
                return false;
            }
            switch (waitingFor)
            {
                case WaitForSeconds _:
                    return Time.time >= resumeTime;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case Coroutine other:
                    return other.finished;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return true;
            }
        }

        internal static void RunPass(bool endOfFrame)
        {
            endOfFramePass = endOfFrame;
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (!coroutine.finished && (coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy))
                {
                    coroutine.stop();
                }
                else if (!coroutine.finished && coroutine.ready(endOfFrame))
                {
                    coroutine.run();
                }
            }
            running.RemoveAll(coroutine => coroutine.finished);
            endOfFramePass = false;
        }

        internal static void StopAll()
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                coroutine.stop();
            }
            running.Clear();
        }
    }
}
