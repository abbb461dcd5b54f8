/*
 * Keeps the movement-module settings of a unit type as one object whose concrete class is chosen
 * by a mode enum, with one serialized field per concrete class and at most one of them non-null at
 * a time. Setting the mode builds a fresh settings object and points both the untyped field and
 * the matching typed field at it. After loading, OnLoad takes whichever typed field was read back,
 * or rebuilds defaults from the mode. OnLoaded then lets the chosen settings derive values such as
 * floor height. GetNewBodyMovementModule turns the settings into a runtime module for a unit.
 */
using System.ComponentModel;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Utils;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="UnitWithBodyMovement"/> type. It's a base type for all units that need physical body, for example: characters, cars, ...
	/// </summary>
	public class UnitWithBodyMovementType : UnitType
	{
		/// <summary>
		/// The active settings object, shared with exactly one of the three typed fields below; it
		/// is not serialized itself.
		/// </summary>
		object bodyMovementModuleProperties;
		[FieldSerialize( "bodyMovementModuleProperties_Aircraft" )]
		AircraftModuleType bodyMovementModuleProperties_Aircraft;
		[FieldSerialize( "bodyMovementModuleProperties_Building" )]
		BuildingModuleType bodyMovementModuleProperties_Building;
		[FieldSerialize( "bodyMovementModuleProperties_Character" )]
		CharacterModuleType bodyMovementModuleProperties_Character;

		[FieldSerialize( "bodyMovementModule" )]
		BodyMovementModuleMode bodyMovementModule = BodyMovementModuleMode.Character;

		public UnitBodyMovementModuleType BodyMovementModuleProperties { get { return (UnitBodyMovementModuleType)bodyMovementModuleProperties; } }

		[DefaultValue( BodyMovementModuleMode.Character )]
		public BodyMovementModuleMode BodyMovementModule
		{
			get { return bodyMovementModule; }
			// Each assignment, even of the current mode, replaces the settings with a new default
			// instance, so earlier radius, height or velocity values are lost. A value outside the
			// three cases leaves the settings unchanged.
			set
			{
				bodyMovementModule = value;

				//syncronize bodyMovementModuleProperties
				switch( bodyMovementModule )
				{
				case BodyMovementModuleMode.Aircraft:
					bodyMovementModuleProperties = new AircraftModuleType();
					bodyMovementModuleProperties_Aircraft = (AircraftModuleType)bodyMovementModuleProperties;
					bodyMovementModuleProperties_Building = null;
					bodyMovementModuleProperties_Character = null;
					break;
				case BodyMovementModuleMode.Building:
					bodyMovementModuleProperties = new BuildingModuleType();
					bodyMovementModuleProperties_Aircraft = null;
					bodyMovementModuleProperties_Building = (BuildingModuleType)bodyMovementModuleProperties;
					bodyMovementModuleProperties_Character = null;
					break;
				case BodyMovementModuleMode.Character:
					bodyMovementModuleProperties = new CharacterModuleType();
					bodyMovementModuleProperties_Aircraft = null;
					bodyMovementModuleProperties_Building = null;
					bodyMovementModuleProperties_Character = (CharacterModuleType)bodyMovementModuleProperties;
					break;
				}
			}
		}

		/// <summary>
		/// Field deserialization fills the typed fields and the mode without running the setter, so
		/// the untyped field is rebuilt here. Character is tried first, then Aircraft, then
		/// Building.
		/// </summary>
		protected override bool OnLoad( TextBlock block )
		{
			//load _properties_ values
			bodyMovementModuleProperties = bodyMovementModuleProperties_Character;
			if( bodyMovementModuleProperties == null )
				bodyMovementModuleProperties = bodyMovementModuleProperties_Aircraft;
			if( bodyMovementModuleProperties == null )
				bodyMovementModuleProperties = bodyMovementModuleProperties_Building;

			// If no typed field was stored, the setter builds defaults for the loaded mode, for
			// example a new AircraftModuleType when the mode is Aircraft.
			if( bodyMovementModuleProperties == null )
				BodyMovementModule = bodyMovementModule;

			return base.OnLoad( block );
		}

		[FieldSerialize( "_motionMap_BlockadePosition" )]
		bool _motionMap_BlockadePosition;
		protected override bool GetMotionMap_BlockadePosition() { return _motionMap_BlockadePosition; }
		protected override void SetMotionMap_BlockadePosition( bool value ) { _motionMap_BlockadePosition = value; }

		protected override void OnLoaded()
		{
			base.OnLoaded();

			// Runs after the base has loaded, so sizes like Height are final when derived values
			// are computed.
			BodyMovementModuleProperties.OnLoaded();
		}

		[TypeConverter( typeof( ExpandableObjectConverter ) )]
		abstract public class UnitBodyMovementModuleType
		{
			/// <summary>
			/// Parsed into a Vec3 at field initialisation, giving 360 on each axis.
			/// </summary>
			protected const string angularMaxVelocityDefaultString = "360 360 360";
			protected const float maxVelocityDefault = 20;

			[FieldSerialize( "angularMaxVelocity" )]
			protected Vec3 angularMaxVelocity = Vec3.Parse( angularMaxVelocityDefaultString );
			[FieldSerialize( "maxVelocity" )]
			protected float maxVelocity = maxVelocityDefault;

			const float radiusDefault = .4f;
			[FieldSerialize( "radius" )]
			float radius = radiusDefault;

			const float heightDefault = 1.8f;
			[FieldSerialize( "height" )]
			float height = heightDefault;

			/// <summary>
			/// Stays 0 unless a subclass sets it in OnLoaded; BuildingModuleType never does.
			/// </summary>
			protected float floorHeight;


			public abstract UnitWithBodyMovement.UnitBodyMovementModule GetNewBodyMovementModule( UnitWithBodyMovement owner );

			public Angles AngularMaxVelocity
			{
				// Stored as a Vec3 and copied component by component, so the serialized form is
				// the same three numbers in the same order.
				get { return new Angles(angularMaxVelocity[ 0 ], angularMaxVelocity[ 1 ], angularMaxVelocity[ 2 ]); }
				set { angularMaxVelocity = new Vec3(value[ 0 ], value[ 1 ], value[ 2 ]); }
			}

			[DefaultValue( maxVelocityDefault )]
			public float MaxVelocity
			{
				get { return maxVelocity; }
				set { maxVelocity = value; }
			}

			[Browsable( false )]
			public virtual float FloorHeight
			{
				get { return floorHeight; }
			}

			[DefaultValue( radiusDefault )]
			public float Radius
			{
				get { return radius; }
				set { radius = value; }
			}
			[DefaultValue( heightDefault )]
			public float Height
			{
				get { return height; }
				set { height = value; }
			}

			public override string ToString()
			{
				return "";
			}

			public virtual void OnLoaded()
			{
			}
		}

		/// <summary>
		/// Derives from CharacterModuleType, so it also gets floorHeight set to half of Height on
		/// load.
		/// </summary>
		public class AircraftModuleType : CharacterModuleType
		{
			[FieldSerialize( "flyHeight" )]
			float flyHeight = 10;

			[DefaultValue( 10f )]
			public float FlyHeight
			{
				get { return flyHeight; }
				set { flyHeight = value; }
			}

			public override UnitWithBodyMovement.UnitBodyMovementModule GetNewBodyMovementModule( UnitWithBodyMovement owner )
			{
				return new UnitWithBodyMovement.AircraftModule( owner );
			}
		}

		public class CharacterModuleType : UnitBodyMovementModuleType
		{
			public override void OnLoaded()
			{
				base.OnLoaded();
				// With the default Height of 1.8, floorHeight becomes 0.9.
				floorHeight = .5f * Height;
			}

			public override UnitWithBodyMovement.UnitBodyMovementModule GetNewBodyMovementModule( UnitWithBodyMovement owner )
			{
				return new UnitWithBodyMovement.CharacterModule( owner );
			}
		}

		public class BuildingModuleType : UnitBodyMovementModuleType
		{
			/// <summary>
			/// These members only hide the base ones: code that reads through a
			/// UnitBodyMovementModuleType reference still gets the stored fields, and only a
			/// BuildingModuleType reference sees zero.
			/// </summary>
			[Browsable( false )]
			public new Angles AngularMaxVelocity { get { return Angles.Zero; } }

			[Browsable( false )]
			public new float MaxVelocity { get { return 0; } }

			public override UnitWithBodyMovement.UnitBodyMovementModule GetNewBodyMovementModule( UnitWithBodyMovement owner )
			{
				return new UnitWithBodyMovement.BuildingModule( owner );
			}
		}

		public enum BodyMovementModuleMode
		{
			Aircraft,
			Building,
			Character,
		}
	}
}
