using System.ComponentModel;
using Engine.EntitySystem;
using Engine.MapSystem;

namespace GameEntities
{
	/// <summary>
	/// Defines an additional entity to share the parent lifetime.
	/// </summary>
	public class ParentLifeTimeType : MapObjectType
	{
		[FieldSerialize( "lifeTime" )]
		private float lifeTime;

		public ParentLifeTimeType()
		{
		}

		/// <summary>
		/// With the default of zero, the parent is marked for deletion on its first tick.
		/// </summary>
		[DefaultValue( (float)0 )]
		public float LifeTime
		{
			get { return lifeTime; }
			set { lifeTime = value; }
		}
	}
}
