using System;
using Engine.MapSystem;

namespace GameEntities
{
	/// <summary>
	/// The amount of a resource an object owns, kept between zero and its maximum. Resources bound to a
	/// property (<see cref="ResourceablePropertyType"/>) read and write the owner's property.
	/// </summary>
	public class ResourceRegenerator
	{
		public delegate Resource.Consumer ProvideConsumerDelegate();

		readonly MapObject owner;
		readonly ResourceablePropertyType resource;

		ResourceRegenerator( MapObject owner, ResourceablePropertyType resource )
		{
			this.owner = owner;
			this.resource = resource;
		}

		/// <summary>
		/// The regenerator of the owner's resource, or null when the owner has none of it.
		/// </summary>
		public static ResourceRegenerator Get( MapObject owner, ResourceType resource )
		{
			ResourceablePropertyType property = resource as ResourceablePropertyType;
			if( property == null || !( owner is Dynamic ) )
				return null;
			return new ResourceRegenerator( owner, property );
		}

		public float ResourceMax
		{
			get { return resource.GetResourceMax( owner ); }
		}

		public float Resource
		{
			get { return resource.GetResource( owner ); }
			set { resource.SetResource( owner, Math.Max( 0, Math.Min( value, ResourceMax ) ) ); }
		}

		/// <summary>
		/// Tells who spends the resource (the spell being cast).
		/// </summary>
		public ProvideConsumerDelegate ProvideConsumer { get; set; }
	}
}
