/*
 * Declares a map object that carries status, size, age and energy values with their limits, each
 * kept in a serialized field and shown as an editor property. Eat drains energy on request and
 * deletes the object through SetDead once the remaining energy cannot cover a request.
 * GenerateRandomCoord picks a random point inside a circle around the origin. The two type classes
 * add nothing to MapObjectType.
 */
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
	/// Defines a type of <see cref="eBaseType"/><see cref="eBase"/>.
	/// </summary>
	public class eBaseType : MapObjectType
	{
	}

	/// <summary>
	/// Defines a type of tree based on <see cref="eBaseType"/>.
	/// </summary>
	public class eTreeType : eBaseType
	{
	}

	/// <summary>
	/// Defines a <see cref="MapObject"/> type of eBase.
	/// </summary>
	public class eBase : MapObject
	{
		// Тип объекта
		private eBaseType _type = null; // type

		// Статус
		[DefaultValue(0)]
    [Engine.EntitySystem.Entity.FieldSerialize 
    ]
    protected int status = 0;
		[Category("aExtra"), Description("Статус объекта."), DefaultValue(0)]
		public int Status
		{
			get { return status; }
			set { status = value; }
		}

		// Размер
		[DefaultValue(0.0f)]
    [Engine.EntitySystem.Entity.FieldSerialize 
    ]
    protected float size = 0; 
		[Category("aExtra"), Description("Размер."), DefaultValue(0.0f)]
		public float Size
		{
			get { return size; }
			set { size = value; }
		}

		// Макс.Размер
		[DefaultValue(1.0f)]
    [Engine.EntitySystem.Entity.FieldSerialize 
    ]
    protected float maxSize = 1;
		[Category("aExtra"), Description("Максимальный размер."), DefaultValue(1.0f)]
		public float MaxSize
		{
			get { return maxSize; }
			set { maxSize = value; }
		}

		// Возраст
		[DefaultValue(0.0f)]
    [Engine.EntitySystem.Entity.FieldSerialize 
    ]
    protected float age = 0;
		[Category("aExtra"), Description("Возраст."), DefaultValue(0.0f)]
		public float Age
		{
			get { return age; }
			set { age = value; }
		}

		// Макс.возраст
		[DefaultValue(100.0f)]
    [Engine.EntitySystem.Entity.FieldSerialize 
    ]
    protected float maxAge = 100;
		[Category("aExtra"), Description("Максимальный возраст."), DefaultValue(100.0f)]
		public float MaxAge
		{
			get { return maxAge; }
			set { maxAge = value; }
		}

		// Энергия
		[DefaultValue(0.0f)]
    [Engine.EntitySystem.Entity.FieldSerialize 
    ]
    protected float energy = 0;
		[Category("aExtra"), Description("Энергия."), DefaultValue(0.0f)]
		public float Energy
		{
			get { return energy; }
			set { energy = value; }
		}

		// Макс.энергия
		[DefaultValue(100.0f)]
    [Engine.EntitySystem.Entity.FieldSerialize 
    ]
    protected float maxEnergy = 100;
		[Category("aExtra"), Description("Максимальная энергия."), DefaultValue(100.0f)]
		public float MaxEnergy
		{
			get { return maxEnergy; }
			set { maxEnergy = value; }
		}

		///////////////////////////////////////////////////

		public eBaseType Type
		{
			get { return _type; }
		}

		public virtual void SetDead()
		{
			SetDeleted();
		}

		/// <summary>
		/// Returns the amount of energy actually taken. A negative energy means the object is
		/// already used up, so 0 is returned. When energy is larger than the request, only the
		/// request is removed: energy 30 and a_hungry 10 leave 20 and return 10. In every other
		/// case, including an exact match such as 10 and 10, all remaining energy is returned.
		/// Energy is then set below zero so later calls give 0, and SetDead deletes the object.
		/// </summary>
		public virtual float Eat(float a_hungry)
		{
			float a_eated = 0.0f;
			if (energy < 0)
				return a_eated;

			if (energy > a_hungry)
			{
				energy -= a_hungry;
				a_eated = a_hungry;
			}
			else
			{
				a_eated = energy;
				energy = -0.1f;
				SetDead();
			}

			return a_eated;
		}

		/// <summary>
		/// generate random coord
		/// </summary>
		/// <param name="a_radius"></param>
		/// <returns></returns>
		public Vec3 GenerateRandomCoord(float a_radius)
		{
			// Draws X and Y again until X² + Y² is at most a_radius², so the point lies in the
			// disc of that radius around the origin, not around Position, and Z stays 0. With
			// a_radius 0 every draw is multiplied by zero, so the first pass returns the origin.
			Vec3 result = new Vec3(0, 0, 0);
			do
			{
				result.X = World.Instance.Random.NextFloatCenter() * a_radius * 2;
				result.Y = World.Instance.Random.NextFloatCenter() * a_radius * 2;
			} while (result.X * result.X + result.Y * result.Y > a_radius * a_radius);

			return result;
		}

	}
}
