/*
 * Slides two halves of a door model between a closed rest pose and an open pose. The Opened setter
 * only records the wanted state in needOpen and plays the open or close sound. OnTick moves
 * openDoorOffsetCoefficient toward 1 or 0 and sets opened once an end is reached. UpdateDoorBody
 * then places the bodies named "door1" and "door2" from the entity transform. The server sends the
 * reached end state to clients when it changes and to each client as it connects; sound events go
 * as separate empty messages. In the editor the setter jumps straight to the end state with no
 * animation.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.PhysicsSystem;
using Engine.UISystem;
using Engine.MathEx;
using Engine.Utils;

namespace GameEntities
{
	/// <summary>
	/// Defines the <see cref="DoubleDoor"/> entity type.
	/// </summary>
	public class DoubleDoor : Dynamic
	{
		/// <summary>
		/// Network messages of entity.
		/// </summary>
		enum NetworkMessages
		{
			/// <summary>
			/// The values become ushort message ids (0, 1, 2) shared by sender and receiver, so
			/// reordering them changes what each id means.
			/// </summary>
			OpenedToClient,
			SoundOpenToClient,
			SoundCloseToClient,
		}

		/////////////////////////////////////////
		////Editor Vars
		/////////////////////////////////////////

		DoubleDoorType _type;

		/////////////////////////////////////////
		/////Game vars

		Body doorBody1 = null;
		/// <summary>
		/// Rest positions are read from the model declaration in OnPostCreate; UpdateDoorBody
		/// rotates them with the entity and adds its position.
		/// </summary>
		Vec3 doorBody1InitPosition;
		Body doorBody2 = null;
		Vec3 doorBody2InitPosition;

		/////////////////////////////////////////

		[FieldSerialize]
		private bool needOpen;
		/// <summary>
		/// 0 means closed and 1 means fully open; OnTick clamps it to that range.
		/// </summary>
		[FieldSerialize]
		private float openDoorOffsetCoefficient;

		/// <summary>
		/// The reached end state; needOpen is the requested one, and the two differ while the door
		/// is moving.
		/// </summary>
		[FieldSerialize]
		private bool opened;
		[LogicSystemBrowsable(true)]
		[DefaultValue( false )]
		public virtual bool Opened
		{
			get { return opened; }
			set
			{
				// Compares against needOpen, not opened, so asking again for the current target is
				// ignored even mid-motion, while a reversal mid-way is accepted.
				if( needOpen == value )
					return;
				needOpen = value;

				if( EntitySystemWorld.Instance.IsEditor() )
				{
					opened = value;
					openDoorOffsetCoefficient = opened ? 1 : 0;
					UpdateDoorBody();
				}
				else
				{
					// Outside the editor only sounds happen here; the motion itself is done over
					// later ticks in OnTick.
					if( needOpen )
					{
						SoundPlay3D( Type.SoundOpen, 0.5f, false );
						if( EntitySystemWorld.Instance.IsServer() && Type.NetworkType == EntityNetworkTypes.Synchronized )
							Server_SendSoundOpenToAllClients();
					}
					else
					{
						SoundPlay3D( Type.SoundClose, 0.5f, false );
						if( EntitySystemWorld.Instance.IsServer() && Type.NetworkType == EntityNetworkTypes.Synchronized )
							Server_SendSoundCloseToAllClients();
					}
				}
			}
		}

		///////////////////////////////////////////
		////Entity Type get access
		///////////////////////////////////////////

		public DoubleDoorType Type
		{
			get { return _type; }
		}

		/////////////////////////////////////////

		[NetworkReceive( NetworkDirections.ToClient, (ushort)NetworkMessages.OpenedToClient )]
		internal void Client_ReceiveOpened( RemoteEntityWorld sender, ReceiveDataReader reader )
		{
			// Only the end state travels; with needOpen set to it, the client's own OnTick slides
			// the coefficient there.
			bool opened_ = reader.ReadBoolean();
			// An incomplete message is dropped without changing any state.
			if( !reader.Complete() )
				return;
			opened = opened_;
			// The received end state is also the target, so the client's tick keeps the door there.
			needOpen = opened_;
		}

		/////////////////////////////////////////

		[NetworkReceive( NetworkDirections.ToClient, (ushort)NetworkMessages.SoundCloseToClient )]
		internal void Client_ReceiveSoundClose( RemoteEntityWorld sender, ReceiveDataReader reader )
		{
			if( !reader.Complete() )
				return;
			SoundPlay3D( Type.SoundClose, 0.5f, false );
		}

		/////////////////////////////////////////

		[NetworkReceive( NetworkDirections.ToClient, (ushort)NetworkMessages.SoundOpenToClient )]
		internal void Client_ReceiveSoundOpen( RemoteEntityWorld sender, ReceiveDataReader reader )
		{
			if( !reader.Complete() )
				return;
			SoundPlay3D( Type.SoundOpen, 0.5f, false );
		}

		/////////////////////////////////////////

		internal void Server_SendOpenedToClients( IList<RemoteEntityWorld> remoteEntityWorlds )
		{
			// One boolean, read back in the same order by Client_ReceiveOpened.
			SendDataWriter writer = BeginNetworkMessage( remoteEntityWorlds, typeof( DoubleDoor ), (ushort)NetworkMessages.OpenedToClient );
			writer.Write( opened );
			EndNetworkMessage();
		}

		/////////////////////////////////////////

		internal void Server_SendSoundCloseToAllClients()
		{
			// No payload: the message id alone tells clients which sound to play.
			BeginNetworkMessage( typeof( DoubleDoor ), (ushort)NetworkMessages.SoundCloseToClient );
			EndNetworkMessage();
		}

		/////////////////////////////////////////

		internal void Server_SendSoundOpenToAllClients()
		{
			BeginNetworkMessage( typeof( DoubleDoor ), (ushort)NetworkMessages.SoundOpenToClient );
			EndNetworkMessage();
		}

		/////////////////////////////////////////

		protected override void OnCreate()
		{
			base.OnCreate();

			// Starting the target equal to the current state means the first tick has no
			// transition to animate.
			needOpen = opened;
		}

		/////////////////////////////////////////

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );

			// Registers the door for ticks, which drive the OnTick animation.
			AddTimer();

			if( PhysicsModel != null )
			{
				//for particular bodies
				for( int i = 0; i < PhysicsModel.Bodies.Length; i++ )
				{
					// If the model lacks either named body, that field stays null and
					// UpdateDoorBody does nothing.
					if( PhysicsModel.Bodies[ i ].Name == "door1" )
					{
						// The declared transform at the same index i gives the rest position of
						// the body being matched.
						Mat4 init = PhysicsModel.ModelDeclaration.Bodies[ i ].GetTransform();
						doorBody1InitPosition = init.Item3.ToVec3();
						doorBody1 = PhysicsModel.GetBody( "door1" );
					}
					else if( PhysicsModel.Bodies[ i ].Name == "door2" )
					{
						Mat4 init = PhysicsModel.ModelDeclaration.Bodies[ i ].GetTransform();
						doorBody2InitPosition = init.Item3.ToVec3();
						doorBody2 = PhysicsModel.GetBody( "door2" );
					}
				}
			}

			// Places the halves for the current coefficient right away, before any tick.
			UpdateDoorBody();
		}

		/////////////////////////////////////////

		protected override void OnSetTransform( ref Vec3 pos, ref Quat rot, ref Vec3 scl )
		{
			base.OnSetTransform( ref pos, ref rot, ref scl );

			// Keeps the halves attached when the door itself is moved or turned.
			UpdateDoorBody();
		}

		/////////////////////////////////////////

		protected override void OnTick()
		{
			base.OnTick();

			// An open door keeps entering this block because its coefficient is 1, but stays
			// clamped there.
			bool move = needOpen != opened || openDoorOffsetCoefficient != 0;
			if( move )
			{
				//update open offset
				float speed = Entity.TickDelta / Type.OpenTime;
				bool oldOpened = opened;

				if( needOpen )
				{
					openDoorOffsetCoefficient += speed;
					if( openDoorOffsetCoefficient >= 1 )
					{
						openDoorOffsetCoefficient = 1;
						opened = needOpen;
					}
				}
				else
				{
					openDoorOffsetCoefficient -= speed;
					if( openDoorOffsetCoefficient <= 0 )
					{
						openDoorOffsetCoefficient = 0;
						opened = needOpen;
					}
				}

				// Clients hear about the end state only on the tick it actually flips.
				if( oldOpened != opened )
				{
					if( EntitySystemWorld.Instance.IsServer() && Type.NetworkType == EntityNetworkTypes.Synchronized )
						Server_SendOpenedToClients( EntitySystemWorld.Instance.RemoteEntityWorlds );
				}
			}
			// Runs every tick, moving or not, so the halves always track the coefficient.
			UpdateDoorBody();
		}

		/////////////////////////////////////////

		protected override void Server_OnClientConnectedBeforePostCreate( RemoteEntityWorld remoteEntityWorld )
		{
			base.Server_OnClientConnectedBeforePostCreate( remoteEntityWorld );

			// A joining client gets the end state before its own post-create.
			Server_SendOpenedToClients( new RemoteEntityWorld[] { remoteEntityWorld } );
		}

		/////////////////////////////////////////

		void UpdateDoorBody()
		{
			// Both halves are needed; with either missing, nothing is moved or sent.
			if( doorBody1 == null )
				return;
			if( doorBody2 == null )
				return;

			// The offset is scaled by the 0..1 coefficient. For example, offset (0,1.2,0) at 0.5
			// puts the half 0.6 above its rest point, both turned with the door.
			Vec3 pos1 = Position + (doorBody1InitPosition + Type.OpenDoorBodyOffset1 * openDoorOffsetCoefficient) * Rotation;
			Vec3 pos2 = Position + (doorBody2InitPosition + Type.OpenDoorBodyOffset2 * openDoorOffsetCoefficient) * Rotation;
			// Old positions are read before either assignment, so OldPosition holds where each
			// half was before this update.
			Vec3 oldPos1 = doorBody1.Position;
			Vec3 oldPos2 = doorBody2.Position;
			doorBody1.Position = pos1;
			doorBody2.Position = pos2;
			doorBody1.OldPosition = oldPos1;
			doorBody2.OldPosition = oldPos2;

			// On a synchronized server this sends body positions on every call, including each
			// tick.
			if( EntitySystemWorld.Instance.IsServer() && Type.NetworkType == EntityNetworkTypes.Synchronized )
				Server_SendBodiesPositionsToAllClients( false );
		}
	}
}
