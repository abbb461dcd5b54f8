/*
 * Models a boat that is repaired by gears dropped onto its two axles. Its collision handler asks
 * the crane named Krane to release an HOGear touching shape Axis1 or Axis2, then snaps the gear
 * onto that axle and records the axle as a bit. Once both bits are set it runs doAction and posts
 * a screen message.
 */
using System;
using Engine;
using Engine.MathEx;
using Engine.Renderer;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.SoundSystem;
using Engine.PhysicsSystem;
using Engine.UISystem;
using Engine.FileSystem;
using Engine.Utils;

namespace GameEntities
{
	/// <summary>
	/// Defines a type of the <see cref="HOFlyBoat"/> entity.
	/// </summary>
	public class HOFlyBoatType : HOCollectedType
	{
	}

	/// <summary>
	/// Defines an instance of the HOFlyBoat entity.
	/// </summary>
	public class HOFlyBoat : HOCollected
	{
		HOFlyBoatType _type = null; public new HOFlyBoatType Type { get { return _type; } }
        
		MapObjectAttachedMesh _boatMesh = null;
		Body.CollisionDelegate _collisionDelegate = null;

		/// <summary>
		/// Bit 1 marks Axis1 and bit 2 marks Axis2; 3 means both gears are placed and further
		/// collisions are ignored.
		/// </summary>
		int _attachedGearsMask = 0;

		protected override void OnAttach(MapObjectAttachedObject attachedObject)
		{
			base.OnAttach(attachedObject);

			MapObjectAttachedMesh am = attachedObject as MapObjectAttachedMesh;
			if (am != null)
			{
				if (String.Compare(am.Alias, "FlyBoat", true) == 0)
				{
					_boatMesh = am;
                    _collisionDelegate = new Engine.PhysicsSystem.Body.CollisionDelegate(HOBoat_Collision);
                    _boatMesh.Body.Collision += _collisionDelegate;
				}
			}
		}

		protected override void OnPostCreate(bool loaded)
		{
			base.OnPostCreate(loaded);
		}

		public override float SetHorizontalValue(float a_value)
		{
			return base.SetHorizontalValue(a_value);
		}

		public override float SetVerticalValue(float a_value)
		{
			return base.SetVerticalValue(a_value);
		}

        private void HOBoat_Collision(ref Engine.PhysicsSystem.CollisionEvent collisionEvent)
        {
			if (!String.IsNullOrEmpty(collisionEvent.OtherShape.Body.Name))
			if ( _attachedGearsMask != 3)
			{
				{
					// A shape named neither Axis1 nor Axis2 gives type 0, for which the mask test
					// below is false, so it is skipped.
					int gearType = string.Compare(collisionEvent.ThisShape.Name, "Axis1", true) == 0 ? 1 : 0;
					gearType = string.Compare(collisionEvent.ThisShape.Name, "Axis2", true) == 0 ? 2 : gearType;
					if ((_attachedGearsMask & gearType) != gearType)
					{
						MapObjectAttachedMesh otherBodyAttach = collisionEvent.OtherShape.Body.UserData as MapObjectAttachedMesh;
						if (otherBodyAttach != null)
						{
							HOGear ownerGear = otherBodyAttach.Owner as HOGear;
							if (ownerGear != null)
							{
								BoxShape otherBodyShape = collisionEvent.OtherShape as BoxShape;
								HOCrane cran = Entities.Instance.GetByName("Krane") as HOCrane;
								if (cran != null && otherBodyShape != null)
								{
									if (cran.Unmagnet(collisionEvent.OtherShape.Body))
									{
										// The gear is set upright and placed with its box resting
										// on the axle: axle centre plus half the axle height plus
										// half the gear height.
										collisionEvent.OtherShape.Body.Rotation = new Quat(0, 0, 0, 1);
										Bounds axleBounds = collisionEvent.ThisShape.GetGlobalBounds();
										collisionEvent.OtherShape.Body.Position = axleBounds.GetCenter() + new Vec3(0, 0, axleBounds.GetSize().Z * 0.5f + otherBodyShape.Dimensions.Z * 0.5f);

										ownerGear.SetAttached(true);

                                        _attachedGearsMask |= gearType;

										// Only the collision that sets the second bit runs the
										// action.
										if (IsRepaired)
										{
											doAction();
											GameMap.Instance.AddScreenMessage("CloseKranWindow");
										}
									}
								}
							}
						}
					}
				}
			}
        }

		public bool IsRepaired
		{
			get 
			{
				return ((_attachedGearsMask & 1) == 1) && ((_attachedGearsMask & 2) == 2);
			}
		}
	}
}
