/*
 * Map region that subscribes to its own entry event and, when the object entering is the one the
 * player currently controls, asks the game world to determine an encounter. The subscription is
 * added after creation or load and removed on destroy.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using Engine;
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.MapSystem;

namespace GameEntities
{
	public class DetermineEncoutnerRegionType : RegionType
	{
	}

	/// <summary>
	/// Defines a <see cref="DetermineEncoutnerRegion"/> entity type.
	/// </summary>
	public class DetermineEncoutnerRegion : Engine.MapSystem.Region
	{
		/// <summary>
		/// Serialized with the map, so the editor setting survives save and load.
		/// </summary>
		[FieldSerialize]
		private bool _IsRandomEncounter; //boolean for simple dart or congretional one

		DetermineEncoutnerRegionType _type;

		[Description( "Gets or sets the property if encounter is normal (police,trader,pirate), or is it rare,special?" )]
		public bool IsRandomEncounter
		{
			get { return _IsRandomEncounter; }
			set { _IsRandomEncounter = value; }
		}

		public new DetermineEncoutnerRegionType Type
		{
			get { return _type; }
		}

		protected override void OnDestroy()
		{
			// Because the handler is static, a new delegate for the same method removes the
			// subscription added in OnPostCreate.
			ObjectIn -= new Engine.MapSystem.Region.ObjectInOutDelegate( DetermineEncoutnerRegion_ObjectIn );
			base.OnDestroy();
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			// Runs for both new and loaded regions, as the loaded argument is not checked.
			ObjectIn += new Engine.MapSystem.Region.ObjectInOutDelegate( DetermineEncoutnerRegion_ObjectIn );
		}

		private static void DetermineEncoutnerRegion_ObjectIn( Entity entity, MapObject obj )
		{
			// Other objects entering the region are ignored, and the request is raised only on
			// entry, never on exit.
			if( PlayerIntellect.Instance != null && PlayerIntellect.Instance.ControlledObject == obj )
				GameWorld.Instance.SetShouldDetermineEncounter( true );
		}
	}
}
