/*
 * Defines an AI-capable game character that carries two editor-expandable settings objects. The
 * way-movement settings hold a list of map curves with flags, plus a rule for choosing the next
 * curve. The enemy-finding settings hold a field of view in degrees and a view distance.
 * AdvancedAI reads both: it asks WayMovement for curves to walk and uses FindUnits to limit what
 * the character can see. While debug geometry is enabled, the character draws its view as a cone
 * in the editor and in game.
 */
using System;
using System.Collections.Generic;
using Engine.EntitySystem;
using Engine.Utils;
using Engine.MapSystem;
using Engine.MathEx;
using GameCommon;
using Engine.Renderer;
using System.ComponentModel;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="GameEntities.BaseNps"/> entity type.
	/// </summary>
	public class BaseNps : GameCharacter
	{
		public enum WayFlags
		{
			Defoult,
			Attack,
			Retreat,
		}

		public enum SelectWayType
		{
			Random,
			InAscending,
			Nearest
		}

		/// <summary>
		/// Gets the type object of the entity.
		/// </summary>
		public new BaseNpsType Type
		{
			get { return _type; }
		}
		BaseNpsType _type = null;

		[TypeConverter( typeof( ExpandableObjectConverter ) )]
		public class _WayMovement
		{
			public struct WayCurve
			{
				[FieldSerialize]
				MapCurve curve;
				public MapCurve Curve
				{
					get { return curve; }
					set { curve = value; }
				}

				[FieldSerialize]
				WayFlags wayFlag;
				public WayFlags WayFlag
				{
					get { return wayFlag; }
					set { wayFlag = value; }
				}

				public override string ToString()
				{
					if( curve != null )
						return string.Format( "{0} - {1}", curve, wayFlag );
					else
						return "Not Initialized";
				}
			}
			[FieldSerialize]
			List<WayCurve> curves = new List<WayCurve>();
			public List<WayCurve> WayCurves
			{
				get { return curves; }
				set { curves = value; }
			}

			[FieldSerialize]
			SelectWayType selectType = SelectWayType.InAscending;
			public SelectWayType SelectWayType
			{
				get { return selectType; }
				set { selectType = value; }
			}

			internal BaseNps owner;
			[FieldSerialize]
			int index = -1;

			/// <summary>
			/// Picks a curve according to selectType. An empty list gives null, and an unlisted
			/// selection value falls back to the first entry.
			/// </summary>
			public MapCurve GetMapCurve()
			{
				if( WayCurves.Count == 0 )
					return null;

				if( selectType == SelectWayType.Random )
					return GetRandom();

				if( selectType == SelectWayType.InAscending )
					return GetAcending();

				if( selectType == SelectWayType.Nearest )
					return GetNearest();

				return WayCurves[0].Curve;
			}

			/// <summary>
			/// Returns the first curve whose flag matches, or null when none does.
			/// </summary>
			public MapCurve GetMapCurve( WayFlags Flag )
			{
				if( WayCurves.Count == 0 )
					return null;

				foreach( WayCurve cur in curves )
				{
					if( cur.WayFlag == Flag )
						return cur.Curve;
				}
				return null;
			}

			MapCurve GetRandom()
			{
				// The upper bound of Next is exclusive, so every index in the list can be chosen.
				int ind = World.Instance.Random.Next( 0, curves.Count );

				return curves[ind].Curve;
			}

			MapCurve GetAcending()
			{
				// index starts at -1, so the first call returns entry 0. With 3 curves the
				// sequence is 0, 1, 2, 0. index is serialized, so the cycle continues after a
				// load.
				index++;
				if( !( index < curves.Count ) )
					index = 0;

				return curves[index].Curve;
			}

			MapCurve GetNearest()
			{
				float dist = float.NaN;
				MapCurve mapcur = null;
				foreach( WayCurve cur in curves )
				{
					// Distance goes to the curve's own position, not to its nearest point; an entry
					// whose Curve is not set yet is skipped.
					if( cur.Curve == null )
						continue;
					// Uses owner.Position, which the BaseNps constructor sets. Ties go to the
					// later entry because the comparison is >=. If every entry lacks a curve, the
					// result is null.
					float curDist = ( cur.Curve.Position - owner.Position ).LengthFast();
					if( !float.IsNaN( dist ) )
					{
						if( dist >= curDist )
						{
							dist = curDist;
							mapcur = cur.Curve;
						}
					}
					else
					{
						dist = curDist;
						mapcur = cur.Curve;
					}
				}

				return mapcur;
			}

			public override string ToString()
			{
				return string.Format( "{0} ({1})", selectType, WayCurves.Count );
			}

		}

		[TypeConverter( typeof( ExpandableObjectConverter ) )]
		public class _FindEnemyUnit
		{
			/// <summary>
			/// fov is read as degrees by the AI's field-of-view check, and viewDistance limits both
			/// its search sphere and its distance test.
			/// </summary>
			[FieldSerialize]
			float fov = 150;

			[FieldSerialize]
			float viewDistance = 120;

			[Description( "Угол обзора юнита." )]
			public float FoV
			{
				get { return fov; }
				set { fov = value; }
			}

			[Description( "Дистанция для обзора" )]
			public float ViewDistance
			{
				get { return viewDistance; }
				set { viewDistance = value; }
			}

			public override string ToString()
			{
				return string.Format( "FoV - {0}, View Radius - {1}", fov, viewDistance );
			}
		}

		[FieldSerialize]
		_WayMovement wm = new _WayMovement();
		public _WayMovement WayMovement
		{
			get { return wm; }
		}

		[FieldSerialize]
		_FindEnemyUnit feu = new _FindEnemyUnit();
		public _FindEnemyUnit FindUnits
		{
			get { return feu; }
		}

		public BaseNps()
		{
			wm.owner = this;
		}

		#region Rendering

		protected override void OnEditorSelectionDebugRender( Camera camera, bool bigBorder, bool simpleGeometry )
		{
			base.OnEditorSelectionDebugRender( camera, bigBorder, simpleGeometry );

			// The cone starts 1 unit above the character's position, and FoV/4 is passed as its
			// angle argument. The same cone is drawn for editor selection and, below, for in-game
			// debug rendering.
			Vec3 pos = Position + new Vec3( 0, 0, 1 );
			Quat rot = Rotation;

			float dist = feu.ViewDistance;
			float angle = FindUnits.FoV / 4;

			camera.DebugGeometry.Color = new ColorValue( 1, 1, 0 );
			camera.DebugGeometry.AddCone( pos, rot, dist, angle, 2, 2 );
		}

		protected override void OnRender( Camera camera )
		{
			base.OnRender( camera );

			// In game, the cone is drawn only for the default camera and only when game-specific
			// debug geometry is enabled.
			if( camera != RendererWorld.Instance.DefaultCamera )
				return;

			if( !EngineDebugSettings.DrawGameSpecificDebugGeometry )
				return;

			Vec3 pos = Position + new Vec3( 0, 0, 1 );
			Quat rot = Rotation;

			float dist = feu.ViewDistance;
			float angle = FindUnits.FoV / 4;

			camera.DebugGeometry.Color = new ColorValue( 1, 1, 0 );
			camera.DebugGeometry.AddCone( pos, rot, dist, angle, 2, 2 );
		}

		#endregion
	}
}
