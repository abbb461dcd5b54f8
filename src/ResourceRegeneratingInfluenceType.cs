using System.ComponentModel;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;


namespace GameEntities
{
	/// <summary>
	/// Defines the type of influence that increases value of some type playing the role of an object source.
	/// </summary>
	public class ResourceRegeneratingInfluenceType : InfluenceType
	{
		//gainPercentOfMaxValue
		[FieldSerialize( "gainPercentOfMaxValue" )]
		float gainPercentOfMaxValue;

		//resource
		[FieldSerialize( "resource" )]
		ResourceType resource;

		/////////////////////////////////////////

		//gainPercentOfMaxValue
		[DefaultValue( 0.0f )]
		public float GainPercentOfMaxValue
		{
			// Percent of the resource maximum gained over the influence's duration; negative
			// values drain.
			get { return gainPercentOfMaxValue; }
            set
            {
                gainPercentOfMaxValue = value;
            }
		}

		//resource
		public ResourceType Resource
		{
			// Resource to regenerate; when the parent has no regenerator for it, ticks do nothing.
			get { return resource; }
			set { resource = value; }
		}
	}
}
