/*
 * Runs a coroutine by hand, one step per Tick, and descends into nested IEnumerator yields. A
 * yielded enumerator becomes the current task while its parent waits on a stack, and the parent
 * resumes when it ends. Other yielded values, such as wait instructions, are stepped past without
 * waiting. Tick returns false once the outermost coroutine has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Utils
{
    internal class CoroutineExecutionStepper
    {
        private Stack<IEnumerator> _stack;

        private IEnumerator _currentTask;

        public CoroutineExecutionStepper(IEnumerator coroutine)
        {
            _currentTask = coroutine;
            _stack = new Stack<IEnumerator>();
        }

        public bool Tick()
        {
            if (_currentTask == null)
            {
                return false;
            }

            if (_currentTask.MoveNext())
            {
                if (_currentTask.Current != null && _currentTask.Current is IEnumerator)
                {
                    _stack.Push(_currentTask);
                    _currentTask = _currentTask.Current as IEnumerator;
                }
            }
            else
            {
                // The parent's MoveNext is not called on this tick, so it resumes on the next one.
                _currentTask = _stack.Count > 0 ? _stack.Pop() : null;
            }

            return _currentTask != null;
        }
    }
}
