/*
 * When this spell takes effect on a target that is a Dynamic, it reads the influence kind and
 * duration from its type settings. Any handlers of a static event may then change the duration by
 * reference, and the influence is added only if the final duration is positive. The action hint is
 * cleared when the influence cannot be added to the hovered object. A private nested subclass is
 * what lets this class call the event's protected raiser.
 */
using System;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using Engine;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.Renderer;
using Engine.MapSystem;
using Engine.UISystem;
using Engine.SoundSystem;
using Engine.MathEx;
using GameCommon;

namespace GameEntities
{
	/// <summary>
	/// Defines the <see cref="SpellAddInfluence"/> entity type.
	/// </summary>
	public class SpellAddInfluence : SpellOnTarget
	{
		/// <summary>
		/// OnSpellEffect and FillContextSensitiveActionDescriptor read the influence settings from
		/// this instance through Type.
		/// </summary>
		[TypeField]
		private SpellAddInfluenceType type = null;

		//

		/// <summary>
		/// Defines the <see cref="SpellAddInfluence"/> remote access.
		/// </summary>
		public class RemoteAccess : Spell.RemoteAccess
		{
			public delegate void AddInfluenceDelegate( InfluenceType influenceType, Dynamic parent, ref float time, Unit sourceUnit );
			/// <summary>
			/// A static event shared by every instance; handlers get the duration by reference, so
			/// one that sets it to zero stops the influence from being added.
			/// </summary>
			public static event AddInfluenceDelegate AddInfluence;

			[MethodImpl( MethodImplOptions.NoInlining )]
			protected static void InvokeAddInfluenceEvent( InfluenceType influenceType, Dynamic parent, ref float time, Unit sourceUnit )
			{
				// With several handlers, each receives the duration as changed by the ones before
				// it.
				if( AddInfluence != null )
				{
					AddInfluence( influenceType, parent, ref time, sourceUnit );
				}
			}
		}

		/// <summary>
		/// Exists only so the outer class can call the protected static raiser inherited from
		/// RemoteAccess.
		/// </summary>
		private class RemoteAccessInvoker : RemoteAccess
		{
			[MethodImpl( MethodImplOptions.NoInlining )]
			public static void InvokeAddInfluence( InfluenceType influenceType, Dynamic parent, ref float time, Unit sourceUnit )
			{
				InvokeAddInfluenceEvent( influenceType, parent, ref time, sourceUnit );
			}
		}

		//

		[MethodImpl( MethodImplOptions.NoInlining )]
		public SpellAddInfluence()
		{
		}

		public SpellAddInfluenceType Type
		{
			[MethodImpl( MethodImplOptions.NoInlining )]
			get { return type; }
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		protected override bool OnSpellEffect()
		{

			float influenceTime = Type.InfluenceTime;
			InfluenceType influenceType = Type.InfluenceType;

			// Targets that are not Dynamic get no influence, yet the method still returns true.
			if( TargetObject is Dynamic parent )
			{
				RemoteAccessInvoker.InvokeAddInfluence( influenceType, parent, ref influenceTime, Speller );
				// For example, InfluenceTime 5 with a handler that halves it adds a 2.5 influence;
				// a handler that sets it to 0 adds nothing.
				if( influenceTime > 0 )
				{
					Influence.Add( influenceType, parent, influenceTime, Speller );
				}
			}

			return true;
		}

		/// <summary>
		/// Overriden to context sensitive hint for this action.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public override string FillContextSensitiveActionDescriptor( ref ContextSensitiveActionDescriptor contextSensitiveActionDescriptor, ContextSensitiveActionDescriptor.ContextIDValue contextID )
		{
			string actionOnMapObject = base.FillContextSensitiveActionDescriptor( ref contextSensitiveActionDescriptor, contextID );

			// When the hovered object cannot take this influence, both actions are cleared and an
			// empty string is returned in place of the base result.
			if( contextSensitiveActionDescriptor.MapObject is Dynamic dynamic &&
				!Influence.IsCanAdd( Type.InfluenceType, dynamic, Speller ) )
			{
				contextSensitiveActionDescriptor.ActionOnMapObject = null;
				contextSensitiveActionDescriptor.ActionOnPosition = null;
				actionOnMapObject = string.Empty;
			}

			return actionOnMapObject;
		}
	}
}
