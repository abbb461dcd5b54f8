/*
 * Makes a marker bob and squash while the game runs. OnTick advances a phase, and OnRender,
 * outside the editor, derives position and scale from the pose captured in OnPostCreate.
 */
using System;
using Engine;
using Engine.MathEx;
using Engine.Renderer;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.SoundSystem;
using Engine.PhysicsSystem;
using Engine.UISystem;
using Engine.FileSystem;
using Engine.Utils;

namespace GameEntities
{
	/// <summary>
	/// Defines a type of the <see cref="HOQuestion"/> entity.
	/// </summary>
	public class HOQuestionType : HOCollectedType
	{
	}

	/// <summary>
	/// Defines an instance of the HOQuestion entity.
	/// </summary>
	public class HOQuestion : HOCollected
	{
		HOQuestionType _type = null; public new HOQuestionType Type { get { return _type; } }

		[FieldSerializeAttribute]
		public float offset = 0; 

		protected override void OnPostCreate(bool loaded)
		{
			base.OnPostCreate( loaded );

			AddTimer();

			if (!EntitySystemWorld.Instance.IsEditor())
			{
				origPos = this.Position;
				origScale = this.Scale;
			}
		}

		[FieldSerializeAttribute]
		public Vec3 origPos;
		[FieldSerializeAttribute]
		public Vec3 origScale;

		protected override void OnTick()
		{
			base.OnTick();
			// The phase grows by 3.5 radians per second, one cycle about every 1.8 seconds.
			offset += TickDelta * 3.5f;
		 }

		protected override void OnRender(Camera camera)
		{
			base.OnRender(camera);
			if (!EntitySystemWorld.Instance.IsEditor())
			{
				Vec3 firstPos = new Vec3(0, 0, 0);
				Vec3 secondPos = new Vec3(0, 0, 0.4f);
				// t runs from 0 to 1; at t 1 the X and Y scale shrink by a quarter, Z grows by a
				// quarter and the marker rises 0.4.
				float t = ((float)Math.Cos(offset) + 1) / 2.0f;
				Vec3 currScale = Scale;
				currScale.X = origScale.X - origScale.X * 0.25f * t;
				currScale.Y = origScale.Y - origScale.Y * 0.25f * t;
				currScale.Z = origScale.Z + origScale.Z * 0.25f * t;
				Scale = currScale;

				Position = origPos + Vec3.Lerp(firstPos, secondPos, t);
			}
		}

	}
}
