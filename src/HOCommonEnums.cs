/*
 * Declares mode enums shared by the game entities for position restoring, moving, scaling,
 * rotating and cursor display, plus two delegate signatures.
 */
using System;
using Engine.MathEx;
using Engine;
using Engine.MapSystem;
using Engine.PhysicsSystem;

namespace GameEntities
{
    /// <summary>
    /// The first member of each enum is zero, so an unset field of that enum type defaults to it.
    /// </summary>
    public enum RestorePosition
    {
        No = 0,
        Full,
        OnlyZ
    }

    public enum MoveTypes
    {
        None = 0,
        OneTime,
        Cycled,
        PingPong,
        OneTimeReverse,
        CycledReverse,
        PingPongReverse,
        Reset
    };

    public enum ScaleTypes
    {
        None = 0,
        ByCurve,
        ByRotation,
        Reset,
    }

    public enum RotateTypes
    {
        None = 0,
        ByCurve,
        ToForvard,
        ToForvardNoZ,
        ToPoint,
        Reset,
    }

    public enum CursorTypes
    {
        Standart = 0,
        Scale,
        Move,
        Use
    }

    /// <summary>
    /// Callback shape that takes a collected object and an elapsed time delta and returns a bool.
    /// </summary>
    public delegate bool TickFunctor(HOCollected obj, float delta);

    public delegate float Func(object funcArg);
}
