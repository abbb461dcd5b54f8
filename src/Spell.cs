/*
 * Runs the timed lifecycle of a spell cast by a MagicianUnit parent: Perform checks IsPossible,
 * then OnSpellInit normally calls DoCreation, which spends the resource, starts the creation
 * timer, stuns the caster and subscribes to BreakSpell. Each OnTick then finishes creation by
 * calling DoEffect, runs recovery, and keeps the creation sound playing, fading it and finally
 * stopping it. Both timers hold absolute simulation times, with zero meaning inactive. Static
 * events let outside code veto casting (DeliverSpellPossible), observe effects (Global.Effect) and
 * mirror creation (RemoteAccess.ReflectingCreation).
 */
using System;
using System.Runtime.CompilerServices;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.SoundSystem;

namespace GameEntities
{
	/// <summary>
	/// Subclasses customise behaviour through the On* virtuals; OnTick and OnPostCreate are sealed,
	/// so the timer logic cannot be overridden.
	/// </summary>
	public abstract class Spell : Resource.Consumer
	{
		[Entity.TypeField] SpellType type;

		/// <summary>
		/// Only read by IsPossible; a spell whose flag is false is never possible.
		/// </summary>
		bool exists;
		/// <summary>
		/// Stun applied to the caster during creation; deleted when creation completes or the spell
		/// is broken.
		/// </summary>
		StunInfluence stunInfluence;
		Object targetObject;
		Vec3 targetPoint;
		/// <summary>
		/// Set by DoEffect when NeedsEffectAbortion is true; while set, IsPossible returns true and
		/// Perform aborts the effect instead of casting again.
		/// </summary>
		bool waitingForEffectAbortion;

		/// <summary>
		/// Holds a VirtualChannel and is cast back to one wherever it is used.
		/// </summary>
		Object soundEmitterChannelCreation;
		/// <summary>
		/// Absolute simulation time at which creation ends, or zero when no creation is running.
		/// </summary>
		float creationTimeRemaining;
		/// <summary>
		/// Absolute simulation time at which recovery ends, or zero when recovery is over;
		/// IsPossible needs it to be zero.
		/// </summary>
		float recoveryTimeRemaining;

		/// <summary>
		/// While true, OnTick pushes the recovery deadline forward by TickDelta each tick, so
		/// recovery keeps its remaining length and cannot expire.
		/// </summary>
		protected bool SuspendRecovery;

		[MethodImpl( MethodImplOptions.NoInlining )]
		public void SetRecoveryTimeRemaining( float recoveryTimeRemaining )
		{
			// The argument is a duration: at TickTime 10, passing 3 stores a deadline of 13.
			this.recoveryTimeRemaining = Simulation.TickTime + recoveryTimeRemaining;

			AddTimer();
		}

		public SpellType Type
		{
			get { return type; }
		}

		public bool Exists
		{
			get { return exists; }
			set { exists = value; }
		}

		protected MagicianUnit Speller
		{
			get { return Parent as MagicianUnit; }
		}

		protected MapObject TargetObject
		{
			get { return (MapObject)targetObject; }
			private set { targetObject = value; }
		}

		protected Vec3 TargetPoint
		{
			get { return targetPoint; }
			private set { targetPoint = value; }
		}

		public bool WaitingForEffectAbortion
		{
			get { return waitingForEffectAbortion; }
		}

		public float CreationTimeRemaining
		{
			[MethodImpl( MethodImplOptions.NoInlining )]
			get
			{
				// Turns the stored deadline into a duration: creation started at TickTime 10 with
				// CreationTime 2 gives 12, so at TickTime 11 this returns 1.
				float result = creationTimeRemaining - Simulation.TickTime;
				if( result > 0 )
					return result;

				// Reports one tick instead of zero so the value stays above zero while the effect
				// awaits abortion.
				if( waitingForEffectAbortion )
					return TickDelta;

				return 0;
			}
		}

		public float RecoveryTimeRemaining
		{
			[MethodImpl( MethodImplOptions.NoInlining )]
			get
			{
				float result = recoveryTimeRemaining - Simulation.TickTime;
				return result > 0 ? result : 0;
			}
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		protected sealed override void OnTick()
		{
			base.OnTick();

			//creation
			if( creationTimeRemaining != 0 )
			{
				// Creation completes only while the caster still has an active spell; otherwise it
				// is cancelled and recovery starts with no effect.
				if( Speller.ActiveSpell != null )
				{
					if( creationTimeRemaining - Simulation.TickTime <= 0 )
					{
						creationTimeRemaining = 0;
						// Recovery begins the same tick, so the recovery block below already sees
						// a nonzero deadline.
						recoveryTimeRemaining = Simulation.TickTime + Type.RecoveryTime;

						if( stunInfluence != null )
							stunInfluence.SetShouldDelete();
						// Unsubscribed before the effect so a break arriving afterwards no longer
						// calls OnSpellEffectAbortion.
						Speller.BreakSpell -= new MagicianUnit.BreakSpellDelegate( Speller_BreakSpell );

						// The subclass result of OnSpellEffect decides whether the Effect event
						// fires and abortion waiting begins.
						DoEffect( OnSpellEffect() );
					}
				}
				else
				{
					creationTimeRemaining = 0;
					recoveryTimeRemaining = Simulation.TickTime + Type.RecoveryTime;
				}
			}

			if( Type.CreationTime > 0 )
			{
				//keep creation sound playing
				if( Speller.ActiveSpell != null && !string.IsNullOrEmpty( Type.SoundCreation.Sound ) )
				{
					// Restarts the looping creation sound if its channel stopped or now plays a
					// different sound, keeping the old channel volume so an ongoing fade is not
					// undone.
					VirtualChannel channel = (VirtualChannel)soundEmitterChannelCreation;
					bool playing = channel != null && !channel.IsStopped() && channel.CurrentSound != null &&
						channel.CurrentSound.Name.Equals( Type.SoundCreation.Sound, StringComparison.OrdinalIgnoreCase );
					if( !playing )
					{
						float volume = Type.SoundCreation.Volume;
						if( channel != null )
							volume = channel.Volume;
						soundEmitterChannelCreation = Speller.SoundPlay3D( Type.SoundCreation.Sound,
							Type.SoundCreation.Pitch, Type.SoundCreation.Priority, volume, true );
					}
				}

				//fade out creation sound
				if( recoveryTimeRemaining != 0 && soundEmitterChannelCreation != null )
				{
					VirtualChannel channel = (VirtualChannel)soundEmitterChannelCreation;
					// Each tick divides the volume by 1.1; after ten ticks it is about 0.39 of the
					// start.
					if( !channel.IsStopped() )
						channel.Volume = channel.Volume / 1.1f;
				}
			}

			//recovery
			if( recoveryTimeRemaining != 0 )
			{
				if( SuspendRecovery )
					recoveryTimeRemaining += TickDelta;

				// When the deadline passes, the creation sound is stopped only if its channel
				// still plays that sound, then the timer registration is dropped.
				if( recoveryTimeRemaining - Simulation.TickTime <= 0 )
				{
					//stop creation sound
					if( !string.IsNullOrEmpty( Type.SoundCreation.Sound ) && soundEmitterChannelCreation != null )
					{
						VirtualChannel channel = (VirtualChannel)soundEmitterChannelCreation;
						if( channel.CurrentSound != null && channel.CurrentSound.Name.Equals(
							Type.SoundCreation.Sound, StringComparison.OrdinalIgnoreCase ) )
						{
							channel.Stop();
							soundEmitterChannelCreation = null;
						}
					}

					recoveryTimeRemaining = 0;
					RemoveTimer();
				}
			}

			// Called every tick after the base timers, whatever their state.
			OnSpellTick();
		}

		public void SetTarget( MapObject target )
		{
			TargetObject = target;
			// NaN components mark that no point target is set.
			TargetPoint = new Vec3( float.NaN, float.NaN, float.NaN );
		}

		public void SetTarget( Vec3 target )
		{
			TargetObject = null;
			TargetPoint = target;
		}

		public delegate void DefaultEventDelegate( Spell spell );

		//SpellPossibleDelegate

		public delegate void DeliverSpellPossibleDelegate( Spell spell, MagicianUnit speller, ref bool result );
		/// <summary>
		/// Multicast handlers receive the result by reference, so each may override the verdict
		/// computed before it.
		/// </summary>
		static DeliverSpellPossibleDelegate deliverSpellPossible;

		public static event DeliverSpellPossibleDelegate DeliverSpellPossible
		{
			[MethodImpl( MethodImplOptions.NoInlining | MethodImplOptions.Synchronized )]
			add { deliverSpellPossible = (DeliverSpellPossibleDelegate)Delegate.Combine( deliverSpellPossible, value ); }
			[MethodImpl( MethodImplOptions.NoInlining | MethodImplOptions.Synchronized )]
			remove { deliverSpellPossible = (DeliverSpellPossibleDelegate)Delegate.Remove( deliverSpellPossible, value ); }
		}

		/// <summary>
		/// Every check is evaluated even after an earlier one fails, so OnIsPossible always runs.
		/// Without a regenerator the resource counts as 0, so only a ResourceExpense of 0 or less
		/// passes that check.
		/// </summary>
		public bool IsPossible
		{
			[MethodImpl( MethodImplOptions.NoInlining )]
			get
			{
				if( WaitingForEffectAbortion )
					return true;

				bool result;
				bool logicIsPossible;

				result = true;

				logicIsPossible = Exists;
				result = result && logicIsPossible;

				float resource = 0;
				ResourceRegenerator resourceRegenerator;
				resourceRegenerator = ResourceRegenerator.Get( Speller, Type.Resource );
				if( resourceRegenerator != null )
					resource = resourceRegenerator.Resource;
				logicIsPossible = resource >= Type.ResourceExpense;
				result = result && logicIsPossible;

				logicIsPossible = recoveryTimeRemaining == 0;
				result = result && logicIsPossible;

				logicIsPossible = false;
				// Blocks a second spell that draws on the same resource as the caster's current
				// active spell.
				if( Speller.ActiveSpell == null || Speller.ActiveSpell.Type.Resource != Type.Resource )
					logicIsPossible = true;
				result = result && logicIsPossible;

				logicIsPossible = !Speller.IsConditionsAllSet( MapObjectExtended.ConditionValue.Stunned );
				result = result && logicIsPossible;

				logicIsPossible = OnIsPossible();
				result = result && logicIsPossible;

				// Handlers run last and can turn a false result true or a true result false.
				if( deliverSpellPossible != null )
					deliverSpellPossible( this, Speller, ref result );

				return result;
			}
		}


		[MethodImpl( MethodImplOptions.NoInlining )]
		public bool Perform()
		{
			if( !IsPossible )
				return false;

			// A spell waiting for abortion reaches here because IsPossible returned true early for
			// it.
			if( WaitingForEffectAbortion )
			{
				DoSpellEffectAbortion();
				return true;
			}

			//stop unit
			if( Type.CreationTime > 0 )
			{
				// Clears the AI order so the caster stops before a timed creation.
				OrderableAI orderableAI = Speller.Intellect as OrderableAI;
				if( orderableAI != null )
					orderableAI.Order = null;
			}

			return OnSpellInit();
		}

		public static StunInfluenceType StunInfluence
		{
			[MethodImpl( MethodImplOptions.NoInlining )]
			get
			{
				// Looks up the stun type by class name, creating it on first use, and sets its
				// Level to infinity on every access.
				StunInfluenceType influence = (StunInfluenceType)EntityTypes.Instance.
					GetByName( typeof( StunInfluence ).Name + "" );

				if( influence == null )
				{
					influence = (StunInfluenceType)EntityTypes.Instance.ManualCreateType( typeof( StunInfluence ).Name + "",
						EntityTypes.Instance.GetClassInfoByEntityClassName( typeof( StunInfluence ).Name ) );
				}

				influence.Level = float.PositiveInfinity;
				return influence;
			}
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		protected bool DoCreation()
		{
			// Runs first so the caster's ActiveSpell is this spell before the resource delegate or
			// OnTick reads it.
			DoEventAnimationSoundEffect();

			//resource consume	
			{
				ResourceRegenerator resourceRegenerator;
				resourceRegenerator = ResourceRegenerator.Get( Speller, Type.Resource );
				if( resourceRegenerator != null )
				{
					// The delegate reads the caster's active spell each time it is called, so the
					// regenerator sees whichever spell is active then, or null once the caster is
					// gone.
					resourceRegenerator.ProvideConsumer = delegate ()
					{
						if( Speller != null )
							return Speller.ActiveSpell;
						return null;
					};
					// Subtracted without a lower bound; IsPossible is what makes sure enough
					// resource was available.
					resourceRegenerator.Resource = resourceRegenerator.Resource - Type.ResourceExpense;
				}
			}

			// With CreationTime 0 the deadline equals the current time, so the next OnTick
			// completes creation right away.
			creationTimeRemaining = Simulation.TickTime + Type.CreationTime;

			//spell creation
			if( Type.CreationTime > 0 )
			{
				//stun
				stunInfluence = (StunInfluence)Influence.Add( StunInfluence, Speller, float.PositiveInfinity,
					Speller );
			}

			//break event
			Speller.BreakSpell += new MagicianUnit.BreakSpellDelegate( Speller_BreakSpell );

			AddTimer();

			return true;
		}


		[MethodImpl( MethodImplOptions.NoInlining )]
		void DoEffect( bool effectPerformed )
		{
			// Clears the active spell first, so IsPossible no longer sees it when handlers of the
			// Effect event run.
			Speller.ActiveSpell = null;

			//finished sound
			if( !string.IsNullOrEmpty( Type.SoundFinished.Sound ) && VirtualFile.Exists( Type.SoundFinished.Sound ) )
			{
				Speller.SoundPlay3D( Type.SoundFinished.Sound, Type.SoundFinished.Pitch,
					Type.SoundFinished.Priority, Type.SoundFinished.Volume, true );
			}

			if( effectPerformed )
			{
				GlobalAccess.Effect( this );

				// Only performed effects can wait for abortion.
				if( NeedsEffectAbortion )
					waitingForEffectAbortion = true;
			}
		}


		[MethodImpl( MethodImplOptions.NoInlining )]
		void DoEventAnimationSoundEffect()
		{
			// Raises RemoteAccess.ReflectingCreation before playing anything, so listeners can
			// mirror the creation elsewhere.
			RemoteAccessInvoker.ReflectCreation( this );

			//creation sound
			if( !string.IsNullOrEmpty( Type.SoundCreation.Sound ) && VirtualFile.Exists( Type.SoundCreation.Sound ) )
			{
				soundEmitterChannelCreation = Speller.SoundPlay3D( Type.SoundCreation.Sound,
					Type.SoundCreation.Pitch, Type.SoundCreation.Priority, Type.SoundCreation.Volume, true );
			}

			Speller.ActiveSpell = this;

			//creation animation
			if( Type.CreationTime > 0 )
			{
				string animationName = Type.SpellUnitAnimationName;
				float animationVelocityMultiplier = Type.SpellUnitAnimationVelocityMultiplier;
				// Falls back to the caster type's default animation and speed only when the spell
				// names no animation.
				if( string.IsNullOrEmpty( animationName ) )
				{
					animationName = Speller.Type.SpellDefaultAnimationName;
					animationVelocityMultiplier = Speller.Type.SpellDefaultAnimationVelocityMultiplier;
				}

				if( !string.IsNullOrEmpty( animationName ) )
					Speller.SetForceAnimation( animationName, animationVelocityMultiplier );
			}
		}


		[MethodImpl( MethodImplOptions.NoInlining )]
		private void Speller_BreakSpell()
		{
			// Unsubscribes first, so the handler runs at most once per creation.
			Speller.BreakSpell -= new MagicianUnit.BreakSpellDelegate( Speller_BreakSpell );

			OnSpellEffectAbortion();

			if( stunInfluence != null )
				stunInfluence.SetShouldDelete();
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		protected sealed override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );

			// Spells are deleted at once in the editor, so they exist only in the running
			// simulation.
			if( EntitySystemWorld.Instance.IsEditor() )
				SetDeleted();
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		protected void DoSpellEffectAbortion()
		{
			// Runs the subclass cleanup before clearing the flag, so the cleanup still sees
			// WaitingForEffectAbortion as true.
			OnSpellEffectAbortion();

			waitingForEffectAbortion = false;
		}

		public virtual bool NeedsEffectAbortion
		{
			get { return false; }
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		protected virtual bool OnIsPossible()
		{
			return true;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		protected virtual bool OnSpellInit()
		{
			return DoCreation();
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		protected virtual bool OnSpellEffect()
		{
			return true;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		protected virtual void OnSpellTick()
		{ }

		[MethodImpl( MethodImplOptions.NoInlining )]
		protected virtual void OnSpellEffectAbortion()
		{ }

		[MethodImpl( MethodImplOptions.NoInlining )]
		public virtual string FillContextSensitiveActionDescriptor( ref ContextSensitiveActionDescriptor
			contextSensitiveActionDescriptor, ContextSensitiveActionDescriptor.ContextIDValue contextID )
		{
			// The base version offers no context action: it clears the descriptor and returns
			// null.
			contextSensitiveActionDescriptor = null;
			return null;
		}

		public class Global
		{
			/// <summary>
			/// Synchronized static accessors lock on the type, so concurrent subscriptions do not
			/// lose handlers.
			/// </summary>
			static DefaultEventDelegate effect;

			public static event DefaultEventDelegate Effect
			{
				[MethodImpl( MethodImplOptions.NoInlining | MethodImplOptions.Synchronized )]
				add { effect = (DefaultEventDelegate)Delegate.Combine( effect, value ); }
				[MethodImpl( MethodImplOptions.NoInlining | MethodImplOptions.Synchronized )]
				remove { effect = (DefaultEventDelegate)Delegate.Remove( effect, value ); }
			}

			[MethodImpl( MethodImplOptions.NoInlining )]
			protected static void InvokeEffectEvent( Spell spell )
			{
				if( effect != null )
					effect( spell );
			}
		}

		/// <summary>
		/// Lets Spell raise Global.Effect through the protected static invoker without making it
		/// public.
		/// </summary>
		class GlobalAccess : Global
		{
			public static void Effect( Spell spell )
			{
				InvokeEffectEvent( spell );
			}
		}

		public class RemoteAccess : GameEntities.RemoteAccess
		{
			static DefaultEventDelegate reflectingCreation;

			public static event DefaultEventDelegate ReflectingCreation
			{
				[MethodImpl( MethodImplOptions.NoInlining | MethodImplOptions.Synchronized )]
				add { reflectingCreation = (DefaultEventDelegate)Delegate.Combine( reflectingCreation, value ); }
				[MethodImpl( MethodImplOptions.NoInlining | MethodImplOptions.Synchronized )]
				remove { reflectingCreation = (DefaultEventDelegate)Delegate.Remove( reflectingCreation, value ); }
			}

			[MethodImpl( MethodImplOptions.NoInlining )]
			public static void ReflectCreation( Spell spell )
			{
				// Replays creation sound, ActiveSpell assignment and animation on this spell; that
				// call raises ReflectingCreation again.
				spell.DoEventAnimationSoundEffect();
			}

			[MethodImpl( MethodImplOptions.NoInlining )]
			public static void Effect( Spell spell )
			{
				// Applies the effect with effectPerformed true: clears ActiveSpell, plays the
				// finished sound, raises Global.Effect and may start abortion waiting.
				spell.DoEffect( true );
			}

			[MethodImpl( MethodImplOptions.NoInlining )]
			protected static void InvokeReflectingCreationEvent( Spell spell )
			{
				if( reflectingCreation != null )
					reflectingCreation( spell );
			}
		}

		/// <summary>
		/// Gives Spell access to the protected ReflectingCreation invoker.
		/// </summary>
		class RemoteAccessInvoker : RemoteAccess
		{
			public static void ReflectCreation( Spell spell )
			{
				InvokeReflectingCreationEvent( spell );
			}
		}
	}
}
