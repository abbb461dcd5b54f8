using System;
using System.ComponentModel;
using Engine;
using Engine.FileSystem;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;

namespace GameEntities
{
	/// <summary>
	/// Defines a type of <see cref="eSimpleType"/><see cref="eSimple"/>.
	/// </summary>
	public class eSimpleType : eBaseType
	{
		// Макс.возраст
		[DefaultValue(100.0f)]
    [Engine.EntitySystem.EntityType.FieldSerialize 
    ]
    protected float maxAge = 100;
		[Category("aExtra"), Description("Максимальный возраст."), DefaultValue(100.0f)]
		public float MaxAge
		{
			get { return maxAge; }
			set { maxAge = value; }
		}
	}

	/// <summary>
	/// Defines a <see cref="MapObject"/> type of eSimple.
	/// </summary>
	public class eSimple : eBase
	{
		// Тип объекта
		private eSimpleType _type = null; // type

		///////////////////////////////////////////////////

		public new eSimpleType Type
		{
			get { return _type; }
		}

		protected override void OnPostCreate(bool loaded)
		{
			base.OnPostCreate(loaded);
			AddTimer();
		}

		/// <summary>
		/// Called when attach to a attached.
		/// </summary>
		protected override void OnAttach(MapObjectAttachedObject attachedObject)
		{
			base.OnAttach(attachedObject);
			// Copies the per-type maximum age over the instance value each time the object is
			// attached, so a value set on the instance is replaced by the type's.
			maxAge = Type.MaxAge;
		}

		protected override void OnTick()
		{
			base.OnTick();

			// Age grows by real tick time, so MaxAge is measured in seconds of simulation.
			age += TickDelta;
			if (age > maxAge)
				SetDead();
		}

	}
}
