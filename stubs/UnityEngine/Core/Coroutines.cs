// Part of the Unity stand-in (not Unity API): runs coroutines and resumes them at the points of the frame Unity does.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Coroutines
    {
        internal enum Wait { None, NextFrame, Seconds, Fixed, EndOfFrame, Async, Coroutine }

        internal sealed class State
        {
            public MonoBehaviour Owner;
            public Coroutine Handle;
            public string MethodName;
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public Wait Kind;
            public float Until;
            public AsyncOperation Op;
            public int YieldFrame;
            public int YieldFixedStep;
            public bool Done;
            public readonly List<State> Waiters = new List<State>();
        }

        private static readonly List<State> _running = new List<State>();
        private static int _fixedStep;

        public static void Reset()
        {
            _running.Clear();
            _fixedStep = 0;
        }

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner == null || owner._gameObject == null) return null;
            if (!Engine.InPlay(owner._gameObject))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var s = new State { Owner = owner, MethodName = methodName };
            s.Stack.Push(routine);
            s.Handle = new Coroutine { _state = s };
            _running.Add(s);
            Step(s);
            return s.Handle;
        }

        private static void Step(State s)
        {
            s.Kind = Wait.None;
            while (!s.Done)
            {
                IEnumerator top = s.Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(s);
                    return;
                }
                if (s.Done) return;
                if (!more)
                {
                    s.Stack.Pop();
                    if (s.Stack.Count == 0) { Finish(s); return; }
                    continue;
                }
                object y = top.Current;
                s.YieldFrame = Time.frameCount;
                switch (y)
                {
                    case null:
                        s.Kind = Wait.NextFrame;
                        return;
                    case WaitForSeconds w:
                        s.Kind = Wait.Seconds;
                        s.Until = Time.time + w.m_Seconds;
                        return;
                    case WaitForFixedUpdate _:
                        s.Kind = Wait.Fixed;
                        s.YieldFixedStep = _fixedStep;
                        return;
                    case WaitForEndOfFrame _:
                        s.Kind = Wait.EndOfFrame;
                        return;
                    case Coroutine co:
                        if (co._state == null || co._state.Done) s.Kind = Wait.NextFrame;
                        else { s.Kind = Wait.Coroutine; co._state.Waiters.Add(s); }
                        return;
                    case AsyncOperation op:
                        s.Kind = Wait.Async;
                        s.Op = op;
                        return;
                    case IEnumerator nested:
                        s.Stack.Push(nested);
                        continue;
                    default:
                        s.Kind = Wait.NextFrame;
                        return;
                }
            }
        }

        private static void Finish(State s)
        {
            if (s.Done) return;
            s.Done = true;
            _running.Remove(s);
            foreach (State w in s.Waiters.ToArray())
            {
                if (!w.Done && w.Kind == Wait.Coroutine && Alive(w)) Step(w);
            }
            s.Waiters.Clear();
        }

        private static void Cancel(State s)
        {
            if (s.Done) return;
            s.Done = true;
            _running.Remove(s);
            // Whoever waited on it goes on next frame.
            foreach (State w in s.Waiters)
            {
                if (!w.Done && w.Kind == Wait.Coroutine) { w.Kind = Wait.NextFrame; w.YieldFrame = Time.frameCount; }
            }
            s.Waiters.Clear();
        }

        private static bool Alive(State s) => s.Owner != null && !s.Owner._destroyed;

        /// <summary>After Update: waits on the next frame, on time, on an async operation, on a custom instruction.</summary>
        public static void ResumeAfterUpdate()
        {
            int frame = Time.frameCount;
            foreach (State s in _running.ToArray())
            {
                if (s.Done) continue;
                if (!Alive(s)) { Cancel(s); continue; }
                if (s.YieldFrame >= frame) continue;
                bool ready;
                switch (s.Kind)
                {
                    case Wait.NextFrame: ready = true; break;
                    case Wait.Seconds: ready = Time.time >= s.Until; break;
                    case Wait.Async: ready = s.Op == null || s.Op.isDone; break;
                    default: ready = false; break;
                }
                if (ready) Step(s);
            }
        }

        public static void ResumeFixed()
        {
            _fixedStep++;
            foreach (State s in _running.ToArray())
            {
                if (s.Done || s.Kind != Wait.Fixed || s.YieldFixedStep >= _fixedStep) continue;
                if (!Alive(s)) { Cancel(s); continue; }
                Step(s);
            }
        }

        public static void ResumeEndOfFrame()
        {
            foreach (State s in _running.ToArray())
            {
                if (s.Done || s.Kind != Wait.EndOfFrame) continue;
                if (!Alive(s)) { Cancel(s); continue; }
                Step(s);
            }
        }

        public static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine?._state == null || routine._state.Owner != owner) return;
            Cancel(routine._state);
        }

        public static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (State s in _running.ToArray())
                if (s.Owner == owner && s.MethodName == methodName) Cancel(s);
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (State s in _running.ToArray())
                if (ReferenceEquals(s.Owner, owner)) Cancel(s);
        }
    }
}
