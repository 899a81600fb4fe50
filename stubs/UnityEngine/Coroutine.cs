// Stand-in for the Unity engine: coroutines and the instructions they yield.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _eigenaar;
        internal IEnumerator _wortel;
        internal readonly Stack<IEnumerator> _stapel = new Stack<IEnumerator>();
        internal object _wacht;
        internal int _wachtSinds;
        internal float _wachtTijd;
        internal bool _klaar;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconden;
        public WaitForSeconds(float seconds) { _seconden = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Asked each frame after Update, as a nested enumerator that waits while keepWaiting holds.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float _tot = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (_tot < 0f) _tot = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < _tot) return true;
                _tot = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _klaar;
        public WaitUntil(Func<bool> predicate) { _klaar = predicate; }
        public override bool keepWaiting => !_klaar();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _zolang;
        public WaitWhile(Func<bool> predicate) { _zolang = predicate; }
        public override bool keepWaiting => _zolang();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool _klaar;
        public bool isDone => _klaar;
    }
}
