#pragma warning disable 109
using System;
using Engine;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;
using Engine.Utils;
using GameCommon;

namespace GameEntities
{
	/// <summary>
	/// Defines the <see cref="AttackAI"/> entity type.
	/// </summary>
	public class AttackAI : MoveAI
	{
		[TypeField]
		AttackAIType type = null;

		//current target of the automatic attack
		MapObject targetVisibleObjectValue;

		//

		readonly MoveOrder defaultOrder = new AggressiveMoveOrder( ( MapObject )null );

		///////////////////////////////////////////

		protected override MoveOrder DefaultOrder
		{
			get { return defaultOrder; }
		}

		/// <summary>
		/// Handling order idle state, called to update the current 'idle' (or defensive) state.
		/// </summary>
		protected override void TickOrderIdle( Vec2 controlledObjectPosition )
		{
			if( Order.GetType() == typeof( MoveOrder ) )
			{
				MapObject target = null;

				AggressiveMoveOrder.GetAttackTarget( this, controlledObjectPosition, ref target );

				AttackOrder.AttackAttackTarget( this, controlledObjectPosition, ref target );
			}
		}

		/// <summary>
		/// Defines the <see cref="AttackAI"/> type.
		/// </summary>
		public new AttackAIType Type
		{
			get { return type; }
		}

		/// <summary>
		/// Occurs when event is called when attack target is changed (auto attack).
		/// </summary>
		public event TargetChangeDelegate TargetChange;

		/// <summary>
		/// Invokes the TargetChange event.
		/// </summary>
		protected void InvokeTargetChangeEvent( MapObject target, Weapon weapon, WeaponType.WeaponMode mode,
			Unit orderPerformingUnit, OrderableAI orderPerformingAI )
		{
			if( TargetChange != null )
				TargetChange( target, weapon, mode, orderPerformingUnit, orderPerformingAI );

			GlobalAccess.InvokeGlobalTargetChangeEvent( target, weapon, mode, orderPerformingUnit, orderPerformingAI );
		}

		/// <summary>
		/// Gets or sets the current order.
		/// </summary>
		public override GeneralOrder Order
		{
			get { return base.Order; }
			set
			{
				if( value == null )
					base.Order = DefaultOrder;
				else
					base.Order = value;

				if( !( Order is AttackOrder ) )
				{
					//need to reset target value because it can be not calculated yet
					if( targetVisibleObjectValue != null )
					{
						InvokeTargetChangeEvent( null, null, null, ControlledObject, this );
						targetVisibleObjectValue = null;
					}
				}
			}
		}

		protected override bool OnShouldDelete()
		{
			if( targetVisibleObjectValue != null )
			{
				InvokeTargetChangeEvent( null, null, null, ControlledObject, this );
				targetVisibleObjectValue = null;
			}

			return base.OnShouldDelete();
		}

		/// <summary>
		/// Tests whether the control object can attack the specified object.
		/// </summary>
		/// <param name="target">The object to be attacked.</param>
		/// <returns><b>true</b> if attack possible; otherwise, <b>false</b>.</returns>
		public bool IsAbleToAttack( MapObject target )
		{
			//only Dynamic supports AttackAI

			var dynamic = target as Dynamic;
			if( dynamic == null )
				return false;

			//indestructible
			if( dynamic.Type.LifeMax <= 0 )
				return false;

			foreach( ArmedUnit.WeaponSlot weaponSlot in ControlledObject.Weapons )
			{
				if( weaponSlot.EntityType != null )
				{
					if( !( target is MapObjectExtended ) )
						return true;

					WeaponType weaponType = weaponSlot.EntityType;

					foreach( WeaponType.WeaponMode mode in weaponType.WeaponModes )
					{
						//check PropertyIDFilter
						foreach( CollectionEditorType.EffectCollectionItem effect in mode.Effects )
						{
							if( effect.GetPropertyIDFilteredMultiplier( ( ( MapObjectExtended )target ).Type.PropertyIDs ) > 0 )
								return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Gets a value representing the controlled object that is the target of this AI control.
		/// </summary>
		public new ArmedUnit ControlledObject
		{
			get { return ( ArmedUnit )base.ControlledObject; }
			set { base.ControlledObject = value; }
		}

		protected override void FillContextSensitiveActionDescriptor( ref ContextSensitiveActionDescriptor contextSensitiveActionDescriptor,
			ContextSensitiveActionDescriptor.ContextIDValue contextID, ref string result )
		{
			base.FillContextSensitiveActionDescriptor( ref contextSensitiveActionDescriptor, contextID, ref result );

			if( contextID == ContextSensitiveActionDescriptor.ContextIDValue.EnemyFaction )
			{
				if( IsAbleToAttack( contextSensitiveActionDescriptor.MapObject ) )
				{
					contextSensitiveActionDescriptor.ActionOnMapObject = AttackMapObject;
					contextSensitiveActionDescriptor.ActionOnPosition = null;
					result = "";
				}
			}
		}

		public static bool AttackMapObject( MapObject mapObject )
		{
			while( true ) 
			{
				if( !AggressiveMove )
				{
					ForceReceiver.Order = new AttackOrder( mapObject );
					break;
				}

				{
					ForceReceiver.Order = new AggressiveMoveOrder( mapObject );
					break;
				}
			}
			return true;
		}

		public static bool AttackPosition( Vec3 position )
		{
			while( true ) 
			{
				if( !AggressiveMove )
				{
					ForceReceiver.Order = new AttackOrder( position );
					break;
				}

				{
					ForceReceiver.Order = new AggressiveMoveOrder( position );
					break;
				}
			}
			return true;
		}

		/// <summary>
		/// Defines an attack by the unit on an {@link Engine.MapSystem.MapObject}.
		/// </summary>
		public new class AttackOrder : MoveOrder
		{
			protected MapObject AttackTarget;

			/// <summary>
			/// Initializes a new instance of the <see cref="AttackOrder"/> class.
			/// </summary>
			/// <param name="targetPosition">The target position.</param>
			public AttackOrder( Vec3 targetPosition )
				: base( targetPosition )
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="AttackOrder"/> class.
			/// </summary>
			/// <param name="Target">The target object.</param>
			public AttackOrder( MapObject Target )
				: base( Target )
			{
				AttackTarget = Target;
			}

			/// <summary>
			/// Gets a value representing the attack AI that is performing this order.
			/// </summary>
			public new AttackAI Parent
			{
				get { return ( AttackAI )base.Parent; }
			}

			/// <summary>
			/// Performs the processing for this order.
			/// </summary>
			protected override void TickOrder()
			{
				AttackAttackTarget( Parent, ControlledObjectPosition, ref AttackTarget );

				base.TickOrder();
			}

			public static void AttackAttackTarget( AttackAI parent, Vec2 controlledObjectPosition, ref MapObject attackTarget )
			{
				//forget deleted target
				if( attackTarget != null && attackTarget.IsSetDeleted )
					attackTarget = null;

				if( GameEntities.RemoteAccess.GetActivity( parent.ControlledObject ) > GameEntities.RemoteAccess.Activity.Inactive )
				{
					Vec3 fireTargetPosition = new Vec3( float.NaN, float.NaN, float.NaN );
					MapObject target = null;

					if( attackTarget != null && parent.IsAbleToAttack( attackTarget ) &&
						MoveOrder.IsInRange( attackTarget, controlledObjectPosition, parent.ControlledObject.ViewRadius, parent ) )
					{
						Gun gun = parent.ControlledObject.ActiveWeapon as Gun;
						if( gun != null &&
							gun.GetAdvanceAttackTargetPosition( ( ( GunType )gun.Type ).NormalMode,
								attackTarget, true, attackTarget.Position, out fireTargetPosition ) &&
							!float.IsNaN( fireTargetPosition.X ) )
						{
							target = attackTarget;

							if( !parent.ControlledObject.IsConditionsAllSet( MapObjectExtended.ConditionValue.Stunned ) &&
								gun.ReadyTimeRemaining == 0 )
							{
								gun.SetForceFireRotationLookTo( fireTargetPosition );

								if( parent.ControlledObject.WeaponTryFire( false, attackTarget ) )
								{
									//turn to the fire position
									Vec3 position = parent.ControlledObject.Position;
									parent.ControlledObject.SetTurnToPosition(
										new Vec3( fireTargetPosition.X, fireTargetPosition.Y, position.Z ) );
								}
							}
						}
					}

					if( parent.targetVisibleObjectValue != target )
					{
						Weapon weapon = null;
						WeaponType.WeaponMode weaponMode = null;

						if( target != null )
						{
							weapon = parent.ControlledObject.ActiveWeapon;
							if( weapon != null )
								weaponMode = weapon.Type.WeaponNormalMode;
						}

						parent.InvokeTargetChangeEvent( target, weapon, weaponMode, parent.ControlledObject, parent );
						parent.targetVisibleObjectValue = target;
					}
				}

				Weapon activeWeapon = parent.ControlledObject.ActiveWeapon;
				parent.stopUntilTickTime = activeWeapon != null &&
					activeWeapon.ReadyTimeRemaining > 0 ? Simulation.TickTime + activeWeapon.ReadyTimeRemaining : 0;
			}
		}

		/// <summary>
		/// Defines the aggressive move command for this <see cref="AttackAI"/>.
		/// </summary>
		public new class AggressiveMoveOrder : AttackOrder
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="AggressiveMoveOrder"/> class.
			/// </summary>
			/// <param name="targetPosition">The target position.</param>
			public AggressiveMoveOrder( Vec3 targetPosition )
				: base( targetPosition )
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="AggressiveMoveOrder"/> class.
			/// </summary>
			/// <param name="Target">The map system object to be moved towards.</param>
			public AggressiveMoveOrder( MapObject Target )
				: base( Target )
			{
			}

			/// <summary>
			/// Performs the processing for this order.
			/// </summary>
			protected override void TickOrder()
			{
				GetAttackTarget( Parent, ControlledObjectPosition, ref AttackTarget );

				base.TickOrder();
			}

			public static void GetAttackTarget( AttackAI parent, Vec2 controlledObjectPosition, ref MapObject attackTarget )
			{
				//throttle first
				if( MoveAI.EnterThrottleableSection( parent ) &&
					GameEntities.RemoteAccess.GetActivity( parent.ControlledObject ) > GameEntities.RemoteAccess.Activity.Inactive )
				{
					//Every sim tick we try to get new target to fight with.
					attackTarget = null;
					float bestVisibleObjectValue = 0.0f;

					foreach( MapObject mapObject in MoveOrder.GetObjects( controlledObjectPosition,
						parent.ControlledObject.ViewRadius, ( MoveOrder )parent.Order ) )
					{
						float value = MapObjectValueByFactors( mapObject, parent, controlledObjectPosition );

						//check better value
						if( bestVisibleObjectValue < value )
						{
							bestVisibleObjectValue = value;
							attackTarget = mapObject;
						}
					}
				}
				MoveAI.LeaveThrottleableSection();

				//use the target of the order
				if( attackTarget == null )
					attackTarget = ( ( MoveOrder )parent.Order ).Target;

				if( attackTarget == null )
					return;

				if( !parent.IsAbleToAttack( attackTarget ) || attackTarget.IsSetDeleted )
				{
					attackTarget = null;
					return;
				}

				Unit unit = attackTarget as Unit;
				if( unit == null || unit.Intellect == null ||
					parent.Faction == unit.Intellect.Faction ||
					!MoveOrder.IsInRange( attackTarget, controlledObjectPosition, parent.ControlledObject.ViewRadius, parent ) )
				{
					attackTarget = null;
				}
			}

			private float MapObjectValueByFactors( MapObject mapObject )
			{
				return MapObjectValueByFactors( mapObject, Parent, ControlledObjectPosition );
			}

			private static float MapObjectValueByFactors( MapObject mapObject, AttackAI parent, Vec2 controlledObjectPosition )
			{
				float value = 0.0f;

				if( !parent.IsAbleToAttack( mapObject ) || mapObject.IsSetDeleted )
					return value;

				Unit unit = mapObject as Unit;
				if( unit == null || unit.Intellect == null )
					return value;

				//not aggresive move for allies
				if( parent.Faction == unit.Intellect.Faction )
					return value;

				//priority of target
				float priority = ( ( Dynamic )mapObject ).Type.TargetPriority;
				if( priority == 0 )
				{
					//the target of the order or the default order
					if( mapObject == ( ( MoveOrder )parent.Order ).Target ||
						MoveOrder.IsDefaultOrder( parent, parent.Order ) )
					{
						priority = 1.0f;
					}
				}

				//divide by the distance to the target
				Vec3 controlledPosition = new Vec3( controlledObjectPosition.X, controlledObjectPosition.Y,
					parent.ControlledObject.Position.Z );
				value = priority / ( mapObject.Position - controlledPosition ).LengthFast();

				//supply bonus by PropertyIDFilterCollectionItem
				foreach( CollectionEditorType.EntityTypeCollectionItem<PropertyIDType> propertyID in
					( ( MapObjectExtended )mapObject ).Type.PropertyIDs )
				{
					foreach( CollectionEditorType.PropertyIDFilterCollectionItem filter in parent.Type.TargetPriorityPropertyIDFilters )
					{
						if( propertyID.EntityType == filter.EntityType )
						{
							value *= filter.Multiplier;
							break;
						}
					}
				}

				return value;
			}
		}

		/// <summary>
		/// Global callbacks for this entity type.
		/// </summary>
		public class Global : OrderableAI.Global
		{
			public new static event TargetChangeDelegate TargetChange;

			protected new static void InvokeTargetChangeEvent( MapObject target, Weapon weapon, WeaponType.WeaponMode mode,
				Unit orderPerformingUnit, OrderableAI orderPerformingAI )
			{
				if( TargetChange != null )
					TargetChange( target, weapon, mode, orderPerformingUnit, orderPerformingAI );
			}
		}

		/// <summary>
		/// Remote access to protected members.
		/// </summary>
		public new class RemoteAccess : MoveAI.RemoteAccess
		{
			public static void InvokeTargetChangeEvent( MapObject target, Weapon weapon, WeaponType.WeaponMode mode,
				Unit orderPerformingUnit, OrderableAI orderPerformingAI )
			{
				AttackAI ai = orderPerformingAI as AttackAI;
				if( ai != null )
					ai.InvokeTargetChangeEvent( target, weapon, mode, orderPerformingUnit, orderPerformingAI );
			}
		}

		/// <summary>
		/// Gives access to the protected global callbacks.
		/// </summary>
		class GlobalAccess : Global
		{
			public static void InvokeGlobalTargetChangeEvent( MapObject target, Weapon weapon, WeaponType.WeaponMode mode,
				Unit orderPerformingUnit, OrderableAI orderPerformingAI )
			{
				Global.InvokeTargetChangeEvent( target, weapon, mode, orderPerformingUnit, orderPerformingAI );
			}
		}
	}
}
