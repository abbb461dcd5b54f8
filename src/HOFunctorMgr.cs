/*
 * Runs delayed, optionally repeating callbacks from the engine tick. The manager is created on
 * first access to Instance and then subscribes ProcessFunctors to the EngineApp Tick event. It
 * keeps two dictionaries keyed by functor ID. New functors go into the current one, and each tick
 * the manager flips the index, runs the functors of the previous dictionary, re-adds those still
 * pending to the other one and clears the processed one.
 */
using System;
using System.Collections.Generic;

namespace GameEntities
{
    // Описывает состояние функтора.
    public class HOFunctor
    {
        private float _deltaTime = 0.0f;
        private Func _func = null;
        private Object _funcArg = null;

        // Идентификтор функтора в списке.
        private Guid _id = Guid.Empty;

        public HOFunctor( float deltaTime, Func func, Object funcArg )
        {
            // A fresh ID per instance means the duplicate check in AddFunctor only rejects the
            // same object being added twice.
            _id = Guid.NewGuid();
            _deltaTime = deltaTime;
            _func = func;
            _funcArg = funcArg;
        }

        public HOFunctor( float deltaTime, Func func )
            : this( deltaTime, func, null )
        {
        }

        /// <summary>
        /// Subtracts the elapsed time and calls the callback once the delay drops to zero or below;
        /// its return value becomes the next delay. For example, a delay of 1.0 with ticks of 0.4
        /// gives 0.6, 0.2, then -0.2, which fires the callback; a returned 0.5 keeps the functor,
        /// while 0 makes this return false so the manager drops it.
        /// </summary>
        public bool Process( float deltaTime )
        {
            if ( _func != null )
            {
                _deltaTime -= deltaTime;
                if ( _deltaTime <= 0.0f )
                {
                    _deltaTime = _func( _funcArg );
                }
            }
            return _deltaTime > 0.0f;
        }

        public Guid ID
        {
            get { return _id; }
        }

        public Object Arg
        {
            get { return _funcArg; }
        }
    }
    // Управляет списком функторов.
    public class HOFunctorMgr
    {
        // Два списка - работают попеременно
        protected Dictionary<Guid, HOFunctor>[] _functors = { new Dictionary<Guid, HOFunctor>(), new Dictionary<Guid, HOFunctor>() };

        // Указывает, какой список в текущий момент используется для обработки
        private int _currentIndex = 0;

        private static HOFunctorMgr _instance = null;

        private HOFunctorMgr()
        {
            Engine.EngineApp.Instance.Tick += ProcessFunctors;
        }

        public static HOFunctorMgr Instance
        {
            get
            {
                if ( _instance == null )
                {
                    _instance = new HOFunctorMgr();
                }
                return _instance;
            }
        }

        public Guid AddFunctor( float deltaTime, Func func, Object funcArg )
        {
            return AddFunctor( new HOFunctor( deltaTime, func, funcArg ) );
        }

        public Guid AddFunctor( float deltaTime, Func func )
        {
            return AddFunctor( new HOFunctor( deltaTime, func, null ) );
        }

        /// <summary>
        /// Returns the ID to pass to RemoveFunctor, or Guid.Empty when the functor is null or
        /// already in the current dictionary.
        /// </summary>
        public Guid AddFunctor( HOFunctor functor )
        {
            if ( functor != null && !_functors[_currentIndex].ContainsKey( functor.ID ) )
            {
                _functors[_currentIndex].Add( functor.ID, functor );
                return functor.ID;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Обработка всех функторов.
        /// Активный список функторов определяется флагом _currentIndex.
        /// Второй список будет использован однозначно, так как флаг изменяется на противоположный.
        /// </summary>
        /// <param name="delta">Время которое прошло с последнего вызова.</param>
        public void ProcessFunctors( float delta )
        {
            // Flipping the index before the loop makes AddFunctor write to the other dictionary
            // instead of the one being enumerated, both for the re-adds below and for additions
            // made by callbacks.
            int processIndex = _currentIndex;
            _currentIndex = _currentIndex ^ 1;

            foreach ( HOFunctor functor in _functors[processIndex].Values )
            {
                if ( functor.Process( delta ) )
                {
                    AddFunctor( functor );
                }
            }
            _functors[processIndex].Clear();
        }

        public void RemoveFunctor( Guid id )
        {
            // A functor may sit in either dictionary depending on which tick last moved it, so
            // both are checked.
            if ( _functors[0].ContainsKey( id ) )
            {
                _functors[0].Remove( id );
            }

            if ( _functors[1].ContainsKey( id ) )
            {
                _functors[1].Remove( id );
            }
        }

        public void RemoveFunctor( Object funcArg )
        {
            int i = _functors.Length;
            while ( i-- > 0 )
            {
                if ( _functors[i].Count > 0 )
                {
                    // Keys are copied first because removing entries while enumerating the
                    // dictionary's own key collection would invalidate the enumerator.
                    Guid[] keys = new Guid[_functors[i].Count];
                    _functors[i].Keys.CopyTo( keys, 0 );
                    foreach ( Guid id in keys )
                    {
                        // Matching compares the argument by reference, so every functor registered
                        // with that same object is removed.
                        if ( _functors[i][id].Arg == funcArg )
                        {
                            _functors[i].Remove( id );
                        }
                    }
                }
            }
        }
    }
}
