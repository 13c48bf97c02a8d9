// Stand-in for the engine's coroutines: Coroutine, the yield instructions and the scheduler that resumes them each frame.
using System;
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

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Fixed, EndOfFrame, Other }

        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Wait wait;
        internal int waitFrame;
        internal double waitTime;
        internal Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop() { done = true; stack.Clear(); }
    }

    internal static class Coroutines
    {
        // Runs the coroutine until its next yield (or end) and records what it waits for.
        internal static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Finish(co); return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                switch (top.Current)
                {
                    case null:
                        co.wait = Coroutine.Wait.Frame; co.waitFrame = Time.frameCount; return;
                    case WaitForSeconds w:
                        co.wait = Coroutine.Wait.Seconds; co.waitTime = Time.timeD + w.seconds; return;
                    case WaitForFixedUpdate _:
                        co.wait = Coroutine.Wait.Fixed; return;
                    case WaitForEndOfFrame _:
                        co.wait = Coroutine.Wait.EndOfFrame; return;
                    case Coroutine other:
                        if (other.done) continue;
                        co.wait = Coroutine.Wait.Other; co.waitFor = other; return;
                    case IEnumerator nested:
                        co.stack.Push(nested); continue;
                    default:
                        co.wait = Coroutine.Wait.Frame; co.waitFrame = Time.frameCount; return;
                }
            }
        }

        static void Finish(Coroutine co)
        {
            co.Stop();
            // Coroutines waiting for this one continue at once.
            var list = EngineLoop.coroutines;
            for (int i = 0; i < list.Count; i++)
            {
                var w = list[i];
                if (!w.done && w.wait == Coroutine.Wait.Other && ReferenceEquals(w.waitFor, co)) { w.waitFor = null; Step(w); }
            }
        }

        // Resumes every coroutine whose wait of the given kind is over (each at most once per call).
        internal static void Resume(Coroutine.Wait kind)
        {
            var list = EngineLoop.coroutines;
            int n = list.Count;
            for (int i = 0; i < n; i++)
            {
                var co = list[i];
                if (co.done) continue;
                bool ready;
                if (kind == Coroutine.Wait.Frame)
                {
                    switch (co.wait)
                    {
                        case Coroutine.Wait.Frame: ready = Time.frameCount > co.waitFrame; break;
                        case Coroutine.Wait.Seconds: ready = Time.timeD + 1e-6 >= co.waitTime; break;
                        case Coroutine.Wait.Other: ready = co.waitFor == null || co.waitFor.done; break;
                        default: ready = false; break;
                    }
                }
                else ready = co.wait == kind;
                if (ready) Step(co);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in EngineLoop.coroutines)
                if (!co.done && ReferenceEquals(co.owner, owner)) co.Stop();
        }

        internal static void StopAll(GameObject go)
        {
            foreach (var co in EngineLoop.coroutines)
                if (!co.done && ReferenceEquals(co.owner.go, go)) co.Stop();
        }
    }
}
