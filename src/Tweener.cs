/*
 * Animates float-valued properties of objects through reflection, one tweener per object. Add
 * registers a shared functor with HOFunctorMgr on first use and accepts the tweener unless its
 * object already has one, reading each named property's start value at that moment. Every Tick
 * advances each tweener by one step once its delay steps have passed, writing eased values between
 * start and destination. A finished tweener runs its completion callback and is dropped, and its
 * chained tweener is added. When no tweeners remain, Tick clears its stored id and returns 0
 * instead of 0.0015, and the next Add registers the functor again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Engine;

namespace GameEntities
{
    public class Tweener
    {
        public delegate void OnCompleteFunction(object refObj);
        public delegate float Ease(float t, float b, float d, float c);

        /// <summary>
        /// Keyed by the animated object, so Add ignores a tweener for an object that already has
        /// one instead of queuing it. A chained tweener for the same object is accepted because the
        /// finished one is removed first.
        /// </summary>
        private static Dictionary<object, Tweener> tweeners = new Dictionary<object, Tweener>();

        /// <summary>
        /// Duration and delay are counted in Tick calls, not in time; _counter is the number of
        /// animation steps taken.
        /// </summary>
        private int _duration;
        private int _counter = 0;
        private int _delay = 0;
        private Ease _easingFunction;
        private Tweener _chainedTweener;
        private OnCompleteFunction _onComplete;
        private object _onCompleteRef;
        private List<KeyValuePair<string, float>> _transitions;
        private TweenData[] _tweenData;
        private object _animatedObject;

        public Tweener ChainedTweener
        {
            get
            {
                return _chainedTweener;
            }
        }

        public object AnimatedObject
        {
            get
            {
                return _animatedObject;
            }
        }

        /// <summary>
        /// Start values are read later, when Add calls Init, not here.
        /// </summary>
        public Tweener(object animatedObject, TweenPairs transitions, Ease easingFunction, int duration, int delay)
        {
            _duration = duration;
            _easingFunction = easingFunction;
            _delay = delay;
            _transitions = transitions;
            _animatedObject = animatedObject;
        }

        public Tweener(object animatedObject, TweenPairs transitions, Ease easingFunction, int duration, int delay, Tweener chainedTweener)
            : this(animatedObject, transitions, easingFunction, duration, delay)
        {
            _chainedTweener = chainedTweener;
        }

        public void OnComplete(OnCompleteFunction f, object refObj)
        {
            _onComplete = f;
            _onCompleteRef = refObj;
        }

        public void DoOnComplete()
        {
            if (_onComplete != null)
            {
                _onComplete(_onCompleteRef);
            }
        }

        private void Init()
        {
            _tweenData = new TweenData[_transitions.Count];
            for (int i = 0, l = _transitions.Count; i < l; i++)
            {
                _tweenData[i] = new TweenData(_animatedObject, _transitions[i].Key, _transitions[i].Value);
            }
        }

        class TweenData
        {
            private object _object;
            private float _start;
            private float _dest;
            private PropertyInfo _prop;

            public TweenData(object o, string property_name, float dest)
            {
                _object = o;
                // A missing property makes GetProperty return null and the following lines throw.
                // The start value goes through ToString and float.Parse, so an int property
                // holding 5 starts at 5.
                _prop = _object.GetType().GetProperty(property_name);
                _dest = dest;
                _start = float.Parse(_prop.GetValue(_object, null).ToString());
            }

            public float Start
            {
                get { return _start; }
            }

            public float Dest
            {
                get { return _dest; }
            }

            /// <summary>
            /// Sets the property through reflection with the given boxed value; Animate passes a
            /// float.
            /// </summary>
            public void SetProperty(object v)
            {
                _prop.SetValue(_object, v, null);
            }

            public void SetProperty(object v, int index)
            {
                _prop.SetValue(_object, v, new object[] { index });
            }
        }

        /// <summary>
        /// Non-null while the shared Tick functor is registered with HOFunctorMgr.
        /// </summary>
        private static Guid? functorId = null;

        static public void Add(Tweener tweener)
        {
            if (functorId == null)
            {
                functorId = HOFunctorMgr.Instance.AddFunctor(0.0015f, new Func(Tick), null);
            }

            if (!tweeners.ContainsKey(tweener._animatedObject))
            {
                // Start values are read now, so a tweener added later through chaining starts from
                // the values the earlier one left.
                tweener.Init();
                tweeners.Add(tweener.AnimatedObject, tweener);
            }
        }

        static public float Tick(object arg)
        {
            List<object> toRemove = new List<object>();
            List<Tweener> toAdd = new List<Tweener>();

            // Removals and chained adds are collected first, and a copy of the tweeners is walked,
            // because the dictionary cannot change while it is being enumerated; a completion
            // callback may add a tweener, which then starts on the next tick.
            foreach (Tweener o in new List<Tweener>(tweeners.Values))
            {
                o.Animate();
                if (o.Finished())
                {
                    o.DoOnComplete();
                    toRemove.Add(o.AnimatedObject);

                    if (o.ChainedTweener != null)
                    {
                        toAdd.Add(o.ChainedTweener);
                    }
                }
            }

            foreach (object o in toRemove)
            {
                tweeners.Remove(o);
            }

            foreach (Tweener o in toAdd)
            {
                Add(o);
            }

            // Returns 0 instead of 0.0015 once no tweeners remain and clears functorId, so the
            // next Add registers the functor again.
            if (tweeners.Keys.Count == 0 && functorId != null)
            {
                functorId = null;
                return 0.0f;
            }

            return 0.0015f;
        }

        private bool Finished()
        {
            return _counter >= _duration;
        }

        private void Animate()
        {
            // Each Tick either uses up one delay step or takes an animation step: delay 2 and
            // duration 3 finish on the fifth Tick.
            if (_delay == 0)
            {
                // The counter goes 1 to duration during animation, so the last step sets dest.
                _counter++;

                for (int i = 0, l = _tweenData.Length; i < l; i++)
                {
                    _tweenData[i].SetProperty(Tween(_tweenData[i].Start, _tweenData[i].Dest));
                }
            }
            else
            {
                _delay--;
            }
        }

        private float Tween(float start, float dest)
        {
            // Arguments go in the order time, start, duration, change, as the Ease functions
            // expect.
            float t = _counter;
            float b = start;
            float c = dest - start;
            float d = _duration;

            return _easingFunction(t, b, d, c);
        }

        public static float EaseInQuad(float t, float b, float d, float c)
        {
            // t/d rises from 0 to 1: start 10 and dest 20 at step 5 of 10 give 10 + 10 × 0.25 =
            // 12.5.
            return c * (t /= d) * t + b;
        }

        public static float EaseOutQuad(float t, float b, float d, float c)
        {
            return -c * (t /= d) * (t - 2) + b;
        }

        public static float EaseInOutQuad(float t, float b, float d, float c)
        {
            // t is measured in half-durations. The first half eases in and the second eases out,
            // meeting at start plus half the change.
            if ((t /= d / 2) < 1) return c / 2 * t * t + b;
            return -c / 2 * ((--t) * (t - 2) - 1) + b;
        }

        public static float EaseInCubic(float t, float b, float d, float c)
        {
            return c * (t /= d) * t * t + b;
        }

        public static float EaseOutCubic(float t, float b, float d, float c)
        {
            return c * ((t = t / d - 1) * t * t + 1) + b;
        }

        public static float EaseInOutCubic(float t, float b, float d, float c)
        {
            if ((t /= d / 2) < 1) return c / 2 * t * t * t + b;
            return c / 2 * ((t -= 2) * t * t + 2) + b;
        }

        public static float EaseInQuart(float t, float b, float d, float c)
        {
            return c * (t /= d) * t * t * t + b;
        }

        public static float EaseInExpo(float t, float b, float d, float c)
        {
            return (t == 0) ? b : (float)(c * Math.Pow(2, 10 * (t / d - 1)) + b);
        }
        public static float EaseOutExpo(float t, float b, float d, float c)
        {
            // At t equal to d it returns exactly start plus change, which the exponential term
            // alone would miss slightly.
            return (t == d) ? b + c : (float)(c * (-Math.Pow(2, -10 * t / d) + 1) + b);
        }

        public static float EaseOutBack(float t, float b, float d, float c)
        {
            float s = 1.25f;
            // This formula passes beyond dest before settling on it; at t equal to d it gives
            // exactly dest.
            return c * ((t = t / d - 1) * t * ((s + 1) * t + s) + 1) + b;
        }

        public static float Linear(float t, float b, float d, float c)
        {
            return c * t / d + b;
        }
    }
}
