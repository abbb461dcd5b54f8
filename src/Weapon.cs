using System;
using System.Collections.Generic;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;

namespace GameEntities
{
	/// <summary>
	/// Defines the <see cref="Weapon"/> entity type: its normal and alternative firing modes.
	/// </summary>
	public abstract class WeaponType : MapObjectType
	{
		public class WeaponMode
		{
			[FieldSerialize( "betweenFireTime" )]
			float betweenFireTime;

			[FieldSerialize( "effects" )]
			List<CollectionEditorType.EffectCollectionItem> effects = new List<CollectionEditorType.EffectCollectionItem>();

			public float BetweenFireTime
			{
				get { return betweenFireTime; }
				set { betweenFireTime = value; }
			}

			public List<CollectionEditorType.EffectCollectionItem> Effects
			{
				get { return effects; }
			}
		}

		public abstract WeaponMode WeaponNormalMode { get; }

		public abstract WeaponMode WeaponAlternativeMode { get; }

		public IEnumerable<WeaponMode> WeaponModes
		{
			get
			{
				yield return WeaponNormalMode;
				yield return WeaponAlternativeMode;
			}
		}
	}

	/// <summary>
	/// A weapon held by an <see cref="ArmedUnit"/>; after each shot it is ready again when the mode's BetweenFireTime has passed.
	/// </summary>
	public abstract class Weapon : MapObject
	{
		[TypeField]
		WeaponType _type = null;

		float readyTime;

		protected Vec3 forceFireRotationLookTo = new Vec3( float.NaN, float.NaN, float.NaN );

		public new WeaponType Type
		{
			get { return _type; }
		}

		public float ReadyTimeRemaining
		{
			get { return Math.Max( 0, readyTime - Entities.Instance.TickTime ); }
		}

		/// <summary>
		/// Makes the weapon fire toward the given point instead of straight ahead.
		/// </summary>
		public void SetForceFireRotationLookTo( Vec3 lookTo )
		{
			forceFireRotationLookTo = lookTo;
		}

		public void ResetForceFireRotationLookTo()
		{
			forceFireRotationLookTo = new Vec3( float.NaN, float.NaN, float.NaN );
		}

		public bool TryFire( bool alternative )
		{
			WeaponType.WeaponMode mode = alternative ? Type.WeaponAlternativeMode : Type.WeaponNormalMode;
			if( ReadyTimeRemaining > 0 || !OnFire( mode ) )
				return false;
			readyTime = Entities.Instance.TickTime + mode.BetweenFireTime;
			return true;
		}

		protected abstract bool OnFire( WeaponType.WeaponMode mode );
	}
}
