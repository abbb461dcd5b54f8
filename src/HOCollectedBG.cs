using System;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.FileSystem;
using Engine.Serialization;
using Engine.SoundSystem;
using Engine.UISystem;
using Engine.Utils;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="HOCollectedBG"/> entity type.
	/// </summary>
	public class HOCollectedBGType : HOCollectedType
	{
	}

	/// <summary>
	/// Defines logic of "HOCollectedBG" entity.
	/// </summary>
	public class HOCollectedBG : HOCollected
	{
		HOCollectedBGType _type = null;
		/// <summary>
		/// Gets the entity type.
		/// </summary>
		new public HOCollectedBGType Type { get { return _type; } }

		/// Background billboard
		MapObjectAttachedBillboard background;
		public MapObjectAttachedBillboard Background { get { return background; } set { background = value; } }

		/// <summary>
		/// Picks the billboard aliased "Background" from the attached objects once after creation;
		/// if several share the alias the last one wins, and if none does the property stays null.
		/// </summary>
		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );

			MapObjectAttachedBillboard mab;
			foreach( MapObjectAttachedObject ao in AttachedObjects )
			{
				mab = ao as MapObjectAttachedBillboard;
				if( mab != null && mab.Alias == "Background" )
				{
					background = mab;
				}
			}
		}
		

	}
}
