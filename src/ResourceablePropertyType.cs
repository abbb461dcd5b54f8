/*
 * Maps a resource onto the Life or LifeTime property of a Dynamic map object, reading and writing
 * its current value and its maximum through the object and its type; each method casts the owner
 * to Dynamic, so any other owner throws InvalidCastException.
 */
using System;
using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;


namespace GameEntities
{
	 public class ResourceablePropertyType : ResourceType
	{
		//property
		[FieldSerialize( "property" )]
		PropertyValue property;

		[DefaultValue( PropertyValue.Life )]
		public PropertyValue Property
		{
			get { return property; }
			set { property = value; }
		}

		public ResourceablePropertyType( )
		{
		}

		public float GetResourceMax( MapObject resourceOwner )
		{
			switch( Property )
			{
			case PropertyValue.Life:
				return ( (Dynamic)resourceOwner ).Type.LifeMax;

			case PropertyValue.LifeTime:
				return ( (Dynamic)resourceOwner ).Type.LifeTime;
			}
			// Any other property value yields a maximum of 0.
			return 0;
		}

		public void SetResourceMax( MapObject resourceOwner, float resourceMax )
		{
			switch( Property )
			{
			case PropertyValue.Life:
				( (Dynamic)resourceOwner ).Type.LifeMax = resourceMax;
				break;
			case PropertyValue.LifeTime:
				( (Dynamic)resourceOwner ).Type.LifeTime = resourceMax;
				break;
			}
		}

		public float GetResource( MapObject resourceOwner )
		{
			switch( Property )
			{
			case PropertyValue.Life:
				return ( (Dynamic)resourceOwner ).Life;

			case PropertyValue.LifeTime:
				Dynamic owner = (Dynamic)resourceOwner;
				// LifeTime reports what remains: the type's LifeTime minus the object's, e.g. 10 −
				// 3 = 7.
				return owner.Type.LifeTime - owner.LifeTime;
			}

			return 0;
		}
		public void SetResource( MapObject resourceOwner, float resource )
		{
			switch( Property )
			{
			case PropertyValue.Life:
				( (Dynamic)resourceOwner ).Life = resource;
				break;
			}
		}

		public enum PropertyValue
		{
			Life,
			LifeTime
		}
	}
}
