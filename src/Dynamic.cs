using System.Collections.Generic;
using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.PhysicsSystem;
using Engine.Renderer;
using Engine.SoundSystem;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="Dynamic"/> entity type.
	/// </summary>
	public class DynamicType : MapObjectExtendedType
	{
		[FieldSerialize( "lifeMax" )]
		float lifeMax;
		[FieldSerialize( "lifeTime" )]
		float lifeTime;
		[FieldSerialize( "targetPriority" )]
		float targetPriority;

		[DefaultValue( 0.0f )]
		public float LifeMax
		{
			get { return lifeMax; }
			set { lifeMax = value; }
		}

		/// <summary>
		/// Seconds the object lives; zero means for ever.
		/// </summary>
		[DefaultValue( 0.0f )]
		public float LifeTime
		{
			get { return lifeTime; }
			set { lifeTime = value; }
		}

		[DefaultValue( 0.0f )]
		public float TargetPriority
		{
			get { return targetPriority; }
			set { targetPriority = value; }
		}
	}

	/// <summary>
	/// A map object with life, a lifetime and sounds.
	/// </summary>
	public class Dynamic : MapObjectExtended
	{
		[TypeField]
		DynamicType _type = null;
		public new DynamicType Type { get { return _type; } }

		[FieldSerialize]
		float life;

		protected float forceAnimationRemainingTime;

		[Browsable( false )]
		public float Life
		{
			get { return life; }
			set { life = value; }
		}

		/// <summary>
		/// Seconds since the object was created.
		/// </summary>
		[Browsable( false )]
		public float LifeTime
		{
			get { return Entities.Instance.TickTime - CreateTime; }
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );

			if( !loaded )
				life = Type.LifeMax;
			if( Type.LifeTime != 0 )
				AddTimer();
		}

		protected override void OnTick()
		{
			base.OnTick();

			if( forceAnimationRemainingTime > 0 )
			{
				forceAnimationRemainingTime -= TickDelta;
				if( forceAnimationRemainingTime < 0 )
					forceAnimationRemainingTime = 0;
			}
			else
				OnUpdateBaseAnimation();
			foreach( MeshObject.AnimationState state in baseAnimationStates )
			{
				if( !state.Enable )
					continue;
				state.AddTime( TickDelta * baseAnimationVelocity );
				if( state.HasEnded() )
					state.Enable = false;
			}

			if( Type.LifeTime != 0 && LifeTime >= Type.LifeTime )
				Die();
		}

		List<MeshObject.AnimationState> baseAnimationStates = new List<MeshObject.AnimationState>();
		float baseAnimationVelocity = 1;

		protected virtual void OnUpdateBaseAnimation()
		{
		}

		/// <summary>
		/// Plays the named animation on the attached meshes, from the start when asked or when it is not playing yet.
		/// A non-looping animation is switched off when it ends.
		/// </summary>
		protected void UpdateBaseAnimation( string animationName, bool restart, bool loop, float velocity )
		{
			baseAnimationVelocity = velocity;
			baseAnimationStates.Clear();
			foreach( MapObjectAttachedObject attachedObject in AttachedObjects )
			{
				MapObjectAttachedMesh mesh = attachedObject as MapObjectAttachedMesh;
				if( mesh == null || mesh.MeshObject == null )
					continue;
				foreach( MeshObject.AnimationState state in mesh.MeshObject.AnimationStates )
				{
					if( state.Name != animationName )
						state.Enable = false;
					else
					{
						state.Loop = loop;
						if( restart || !state.Enable )
							state.TimePosition = 0;
						state.Enable = true;
						baseAnimationStates.Add( state );
					}
				}
			}
		}

		/// <summary>
		/// Forces the animation once, played at the given speed.
		/// </summary>
		public void SetForceAnimation( string animationName, float velocityMultiplier )
		{
			SetForceAnimation( animationName, false );
			baseAnimationVelocity = velocityMultiplier;
			forceAnimationRemainingTime /= velocityMultiplier;
		}

		public string CurrentAnimation
		{
			get
			{
				MeshObject.AnimationState state = baseAnimationStates.Find( s => s.Enable );
				return state != null ? state.Name : null;
			}
		}

		public bool CurrentAnimationIsEnabled()
		{
			return baseAnimationStates.Exists( state => state.Enable );
		}

		public virtual void Die()
		{
			if( !IsSetDeleted )
				SetShouldDelete();
		}

		/// <summary>
		/// Plays the animation on the attached meshes from its start; for its length no other is forced.
		/// </summary>
		public void SetForceAnimation( string animationName, bool loop )
		{
			UpdateBaseAnimation( animationName, true, loop, 1 );
			forceAnimationRemainingTime = 0;
			foreach( MeshObject.AnimationState state in baseAnimationStates )
				forceAnimationRemainingTime = state.Length;
			if( forceAnimationRemainingTime > 0 )
				AddTimer();
		}

		/// <summary>
		/// Sends the positions of the physics bodies (only the moved ones if asked) to the clients.
		/// </summary>
		protected void Server_SendBodiesPositionsToAllClients( bool onlyMoved )
		{
			if( PhysicsModel == null )
				return;
			SendDataWriter writer = BeginNetworkMessage( typeof( Dynamic ), 0 );
			foreach( Body body in PhysicsModel.Bodies )
			{
				if( !onlyMoved || body.Position != body.OldPosition )
					writer.Write( body.Position );
			}
			EndNetworkMessage();
		}
	}
}
