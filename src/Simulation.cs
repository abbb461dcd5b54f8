/*
 * Tracks a game tick time counted from its own baseline and controls pausing of the entity system
 * simulation. The TickTime getter resets the baseline whenever Map.Instance changes and leaves out
 * entity time that passed while paused. The Running setter counts pause requests and pauses or
 * resumes the simulation and the default sound channel group together.
 */
using Engine;
using Engine.MapSystem;
using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Allows to control simulation speed.
	/// </summary>
	public static partial class Simulation
	{
		/// <summary>
		/// Map the baseline was last set for, compared by reference in TickTime to detect a map
		/// change.
		/// </summary>
		static object processingMap = null;

		/// <summary>
		/// Specifies a custom tick time provider.
		/// </summary>
		public static TickTimeProviderDelegate TickTimeProvider = null;

		/// <summary>
		/// Allow/disallow to pause the simulation.
		/// </summary>
		public static bool AllowPause = true;

		static float customTicksGeneratedPrevTime = 0;
		static float customEntitiesSimulationTimePrevTime = float.NaN;
		static bool customEntitiesSimulationTimeUsed = false;
		/// <summary>
		/// Pause request count: each Running=false adds one, each Running=true subtracts one, and
		/// the simulation resumes only when it reaches zero or below.
		/// </summary>
		static int pauseDisable = 0;

		/// <summary>
		/// Gets the current tick time.
		/// </summary>
		public static float TickTime
		{
			get
			{
				if( TickTimeProvider != null )
					return (float)TickTimeProvider();

				if( processingMap != Map.Instance )
				{
					processingMap = Map.Instance;
					customEntitiesSimulationTimePrevTime = float.NaN;
					customEntitiesSimulationTimeUsed = false;

					if( Entities.Instance != null )
						customTicksGeneratedPrevTime = Entities.Instance.TickTime;
				}

				//update timing

				if( Entities.Instance != null && EntitySystemWorld.Instance.Simulation &&
					!float.IsNaN( customEntitiesSimulationTimePrevTime ) )
				{
					// Moves the baseline forward by the entity time that passed since the pause
					// began, so that span is not counted.
					customTicksGeneratedPrevTime += Entities.Instance.TickTime - customEntitiesSimulationTimePrevTime;
					customEntitiesSimulationTimePrevTime = float.NaN;
				}

				{
					float delta = Entities.Instance == null ? 0 : Entities.Instance.TickTime - customTicksGeneratedPrevTime;

					if( delta > 0 && !customEntitiesSimulationTimeUsed )
					{
						customEntitiesSimulationTimeUsed = true;
						// The first positive delta is cut to one tick: a TickTime of 5.0 with a
						// TickDelta of 0.03 gives a baseline of 4.97 and a result of 0.03.
						customTicksGeneratedPrevTime = Entities.Instance.TickTime - Entity.TickDelta;
						delta = Entities.Instance != null ? Entities.Instance.TickTime - customTicksGeneratedPrevTime : 0;
					}

					return delta;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether simulation of the entity system is running.
		/// </summary>
		public static bool Running
		{
			get
			{
				if( EntitySystemWorld.Instance.Simulation )
					pauseDisable = 0;

				return EntitySystemWorld.Instance.Simulation;
			}
			set
			{
				//update timing
				float currentTickTime = TickTime;

				if( EntitySystemWorld.Instance.Simulation )
					pauseDisable = 0;

				if( value )
				{
					pauseDisable--;
				}
				else
				{
					if( !AllowPause )
						return;
					pauseDisable++;
				}

				if( pauseDisable <= 0 )
				{
					pauseDisable = 0;
					EntitySystemWorld.Instance.Simulation = true;
					currentTickTime = TickTime;

					EngineApp.Instance.DefaultSoundChannelGroup.Pause = false;
				}
				else
				{
					if( EntitySystemWorld.Instance.Simulation && Entities.Instance != null )
						customEntitiesSimulationTimePrevTime = Entities.Instance.TickTime;

					EntitySystemWorld.Instance.Simulation = false;

					// Sound is paused only once the tick time exceeds one second.
					if( TickTime > 1f )
						EngineApp.Instance.DefaultSoundChannelGroup.Pause = true;
				}
			}
		}
	}
}
