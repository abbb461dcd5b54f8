/*
 * WaypointEnemyType holds per-type settings: a folder of taunt sounds and the names of two idle
 * animations. WaypointEnemy is a character that, while not evil, walks a list of points toward a
 * target. The target is a random waypoint, a waypoint near the player, or the player. Each tick it
 * measures the distance to the player. Using the view and chase radii and a line-of-sight ray, it
 * switches between a good faction and an evil one; the switch to evil plays a taunt once. It also
 * drops path points it has reached and asks for a new target and path when the list runs out.
 * DoFind fills tempVecpath and restores the workBegun/workComplete flags, and the next tick adopts
 * that list as vecpath. An anti-stuck check compares averaged player distances and moves the enemy
 * onto a waypoint when no progress shows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Utils;
using Engine.FileSystem;
using Engine.Renderer;
using Engine.PhysicsSystem;
using Engine.MapSystem;
using Engine.UISystem;
using GameCommon;

namespace GameEntities
{
	/// <summary>
	/// Defines the <see cref="WaypointEnemy"/> entity type.
	/// </summary>
	public class WaypointEnemyType : GameCharacterType
	{
		/////////////////////////////////////////
		//Editor vars

		[FieldSerialize]
		string attackQuoteSoundDirectory = String.Empty;

		/////////////////////////////////////////
		//Game vars

		[FieldSerialize]
		string angryUnitIdleAnimationname = String.Empty;

		/////////////////////////////////////////
		//Game vars

		[FieldSerialize]
		string happyUnitIdleAnimationName = String.Empty;
		/////////////////////////////////////////
		//Get/Sets

		public string AttackQuoteSoundDirectory
		{
			get { return attackQuoteSoundDirectory; }
			set { attackQuoteSoundDirectory = value; }
		}

		/////////////////////////////////////////

		public string AngryUnitIdleAnimationname
		{
			get { return angryUnitIdleAnimationname; }
			set { angryUnitIdleAnimationname = value; }
		}

		/////////////////////////////////////////

		public string HappyUnitIdleAnimationName
		{
			get { return happyUnitIdleAnimationName; }
			set { happyUnitIdleAnimationName = value; }
		}

		/////////////////////////////////////////

	}

	/// <summary>
	/// Movement is set through GameCharacterAI move tasks from OnTick, and only while isEvil is
	/// false.
	/// </summary>
	public class WaypointEnemy : GameCharacter
	{

		/////////////////////////////////////////
		//Editor vars

		WaypointEnemyType _type;

		/// <summary>
		/// Last navigation result; EraseCurrentPath sets it to null, which also stops its debug
		/// drawing.
		/// </summary>
		WayPointPath path = new WayPointPath();

		/// <summary>
		/// FindPath starts a search only when workBegun is false and workComplete is true; DoFind
		/// sets them back to true and false when it returns.
		/// </summary>
		bool workComplete = true;
		bool workBegun = false;

		/// <summary>
		/// After OnTick adopts this list, vecpath and tempVecpath are the same list object, so
		/// removing points from one also removes them from the other.
		/// </summary>
		List<Vec3> tempVecpath = new List<Vec3>();

		/// <summary>
		/// Null until the first search; a null value sends OnTick into its first-search branch.
		/// </summary>
		[FieldSerialize]
		List<Vec3> vecpath;

		/// <summary>
		/// First PlayerCharacter found on the map; while it is null, playerDist stays 0 and
		/// IsPlayerVisible returns false.
		/// </summary>
		PlayerCharacter tempGuy;

		string[] attackTauntingSounds;

		/// <summary>
		/// Holds up to three distance samples for CheckIfStuck, in whole units.
		/// </summary>
		List<float> playerDistAverage = new List<float>();

		//AntiStuckDetection
		float previousPlayerDist = 0.0f;

		/////////////////////////////////////////


		const bool clairvoyanceDefault = false;
		/// <summary>
		/// Determines if AI should always know player location or must discover it.
		/// </summary>
		[DefaultValue( clairvoyanceDefault )]
		[Description( "Determines if AI should always know player location or must discover it." )]
		[LogicSystemBrowsable(true)]
		[Browsable(false)]
		public bool Clairvoyance
		{
			get { return clairvoyance; }
			set { clairvoyance = value; }
		}
		/////////////////////////////////////////////

		[FieldSerialize]
		bool clairvoyance = clairvoyanceDefault;


		/// <summary>
		/// Determines if AI should load all waypoints or only those within view distance.
		/// </summary>
		[DefaultValue( false )]
		[Description( "Determines if AI should load all waypoints or only those within view distance." )]
		[LogicSystemBrowsable(true)]
		[Browsable(false)]
		public bool FindOnlyNearestWaypoints
		{
			get { return findOnlyNearestWaypoints; }
			set { findOnlyNearestWaypoints = value; }
		}
		/////////////////////////////////////////////

		[FieldSerialize]
		bool findOnlyNearestWaypoints = false;

		[FieldSerialize]
		bool hasSpotted = false;//to make sure this guy only play the quote once only

		/// <summary>
		/// Time on stuckTimer at or after which OnTick may call CheckIfStuck.
		/// </summary>
		[FieldSerialize]
		float lastStuckCheckTime = 0.0f;

		/// <summary>
		/// Determines if AI DoFind a path to player on post create. Good for use on large maps.
		/// </summary>
		[DefaultValue( true )]
		[Description( "Determines if AI DoFind a path to player on post create. Good for use on large maps." )]
		[LogicSystemBrowsable(true)]
		public bool ShouldLocatePlayerOnStart
		{
			get { return shouldLocatePlayerOnStart; }
			set { shouldLocatePlayerOnStart = value; }
		}

		[FieldSerialize]
		bool shouldLocatePlayerOnStart = true;


		const bool isEvilDefault = true;
		[DefaultValue( isEvilDefault )]
		[LogicSystemBrowsable(true)]
		public bool IsEvil
		{
			get { return isEvil; }
			set { isEvil = value; }
		}

		/// <summary>
		/// True if evil, false if good.  
		/// 
		/// Evil:
		///    Will attack any prejudicial entity.  
		/// 
		/// Good:
		///    Will not attack or deisplay anger to other characters.
		/// </summary>
		[FieldSerialize]
		bool isEvil = isEvilDefault;

		/// <summary>
		/// Determines if AI should check if he is moving but not making any progress, if stuck he will
		/// snap to nearest waypoint.
		/// </summary>
		[FieldSerialize]
		bool antiStuckMonitor = true;

		/// <summary>
		/// Determines if AI should check if he is moving but not making any progress, if stuck he will
		/// snap to nearest waypoint.
		/// </summary>
		[DefaultValue( true )]
		[Description( "Determines if AI should check if he is moving but not making any progress, if stuck he will snap to nearest waypoint." )]
		[LogicSystemBrowsable( true )]
		public bool AntiStuckMonitor
		{
			get { return antiStuckMonitor; }
			set { antiStuckMonitor = value; }
		}



		////////////////////////////////////////

		[FieldSerialize]
		MapObject target;
		[Browsable( false )]
		public MapObject Target
		{
			get { return target; }
			set { target = value; }
		}

		[FieldSerialize]
		MapObject previousTarget;
		[Browsable( false )]
		public MapObject PreviousTarget
		{
			get { return previousTarget; }
			set { previousTarget = value; }
		}

		/////////////////////////////////////////

		protected override void OnPreloadResources()
		{
			base.OnPreloadResources();

			if( !String.IsNullOrEmpty( Type.AttackQuoteSoundDirectory ) )
			{
				// Only top-level .ogg files are listed; with no directory set the array stays null
				// and AttackTauntSound plays nothing.
				attackTauntingSounds = VirtualDirectory.GetFiles( Type.AttackQuoteSoundDirectory, "*.ogg", SearchOption.TopDirectoryOnly );
			}

		}

		/////////////////////////////////////////

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );

			if( !EntitySystemWorld.Instance.IsEditor() )
			{
				// Used only as a clock through its Time and ResetTime.
				stuckTimer = new Control();

				// The type's faction wins; the entity's own value is the fallback.
				Intellect.Faction =  Type.InitialFaction ?? InitialFaction;
				Intellect.NeutralFaction =  Type.InitialNeutralFaction ?? InitialNeutralFaction;

				FindAllWaypoints();

				// This replaces any Clairvoyance value set on the entity with
				// ShouldLocatePlayerOnStart.
				clairvoyance = ShouldLocatePlayerOnStart;

				AllowTeamkills = true;

				if( AntiStuckMonitor )
				{
					// The first stuck check falls 10 to 20 time units after the rounded current
					// time.
					lastStuckCheckTime = MathFunctions.Round( stuckTimer.Time );

					lastStuckCheckTime += GameWorld.Instance.Random.Next( 10, 20 );
				}

				hasSpotted = false;

				LocatePlayer();

				stuckTimer.ResetTime();
				
			}
		}

		/////////////////////////////////////////

		protected override void OnTick()
		{
			base.OnTick();

			if( !EntitySystemWorld.Instance.IsEditor() )
			{
				// Stays 0 with no player, which CheckAttackDistance treats as in range and, with
				// no line of sight, answers with MakeNice.
				float playerDist = 0.0f;

				if( tempGuy != null )
				{
					Vec3 disp = tempGuy.Position - Position;
					playerDist = disp.Length();
				}

				// Waypoints and the player are only looked up again, and the stuck check only run,
				// when CurrentPosition differs from Position.
				if( CurrentPosition != Position )
				{
					FindAllWaypoints();

					LocatePlayer();

					// Set before CheckIfStuck runs, so inside that call previousPlayerDist equals
					// playerDist.
					previousPlayerDist = playerDist;

					if( AntiStuckMonitor && lastStuckCheckTime <= MathFunctions.Round( stuckTimer.Time ) )
					{
						CheckIfStuck( playerDist );
					}
				}

				if( workComplete == true )
				{
					// Compares references: a new list from DoFind replaces vecpath, and a null one
					// makes vecpath null so the first-search branch runs again.
					if( vecpath != tempVecpath )
					{
						vecpath = tempVecpath;

						SendConsoleMessage( "[VALID PATH FROM BACKGROUND PATHFINDING THREAD!]" );
					}
				}


				float movementVecDist = 0.0f;

				if( vecpath != null )
				{
					// The distance to the next point; it stays 0 when the list is empty.
					if( vecpath.Count >= 1 )
					{
						Vec3 movementVectorDisp = vecpath[ 0 ] - Position;

						movementVecDist = movementVectorDisp.Length();
					}
				}

				CheckAttackDistance( playerDist );
				CheckChaseDistance( playerDist );


				// below are functions that make the NPCs move around by updating paths. just take note 
				// that 'Waypoint_Enemy' type NPCs will NEVER attack players,
				// unless their 'isEvil' bool is TRUE (so they can turn 'Aggressive')

				if( vecpath != null && vecpath.Count >= 1 && tempGuy != null && isEvil != true )
				{
					// A NaN distance drops that point and ends the tick early, skipping the
					// branches below.
					if( !float.IsNaN( movementVecDist ) )
					{
						( (GameCharacterAI)Intellect ).TaskMove = new GameCharacterAI.TaskMoveValue( vecpath[ 0 ] );

						// A point closer than 1.5 units counts as reached, and the next one
						// becomes the move task; at 1.2 units the point is removed.
						if( movementVecDist < 1.5f )
						{
							if( vecpath.Count >= 1 )
							{
								vecpath.RemoveAt( 0 );
							}

							if( vecpath.Count != 0 )
							{
								( (GameCharacterAI)Intellect ).TaskMove = new GameCharacterAI.TaskMoveValue( vecpath[ 0 ] );
							}
						}
					}
					else
					{
						vecpath.RemoveAt( 0 );
						return;
					}
				}
				else if( !workBegun && workComplete && vecpath != null && vecpath.Count == 0 && !isEvil )
				{
					// Reached once the list is used up or erased; both branches pick a new target
					// and search again.
					if( PreviousTarget != Target )
					{
						GetTarget();

						FindPath();
					}
					else if( PreviousTarget == Target )
					{
						GetTarget();

						FindPath();
					}
				}
				//this is just to start off pathfinding the first time around
				else if( !workBegun && workComplete && vecpath == null )
				{
					GetTarget();

					FindPath();
				}
			}
		}

		/////////////////////////////////////////

		protected override void OnRender( Camera camera )
		{
			base.OnRender( camera );

			if( Map.Instance != null && !EntitySystemWorld.Instance.IsEditor() && EngineDebugSettings.DrawGameSpecificDebugGeometry )
			{
				// Skipped while a search is pending or after EraseCurrentPath has set path to
				// null.
				if( path != null && workComplete == true )
				{
					path.DebugRender( camera );
				}
			}

		}

		/////////////////////////////////////////

		/// <summary>
		/// Overridden from <see cref="GameCharacter.OnUpdateBaseAnimation"/>.
		/// </summary>
		protected override void OnUpdateBaseAnimation()
		{
			base.OnUpdateBaseAnimation();

			// Below a ground speed of 1 the idle animation depends on the mood: angry when evil,
			// happy otherwise.
			if( GroundRelativeVelocity.Length() < 1 )
			{
				if( isEvil )
				{
					UpdateBaseAnimation( Type.AngryUnitIdleAnimationname, false, true, 1 );
				}
				else
				{
					UpdateBaseAnimation( Type.HappyUnitIdleAnimationName, false, true, 1 );
				}
			}
		}

		/////////////////////////////////////////

		public void FindPath()
		{
			// No search starts while one is running, while evil, or with no target.
			if( workBegun == false && workComplete == true && Target != null && isEvil != true )
			{
				workComplete = false;
				workBegun = true;

				DoFind( Position, Target.Position );
			}
		}

		

		void GetRandomWaypoint()
		{
			int random = 0;

			// With 25 waypoints the index is drawn below 10, so only the first ten entries can be
			// picked; with 4 it ranges 0 to 3.
			if( WaypointList.Count > 10 )
			{
				random = World.Instance.Random.Next( 0, 10 );
			}
			else
			{
				random = World.Instance.Random.Next( 0, WaypointList.Count );
			}

			// GetTarget calls this only when the list has at least one entry.
			Target = (MapObject)Entities.Instance.GetByName( WaypointList[ random ].Name );
			
		}

		/////////////////////////////////////////

		internal void CheckIfStuck( float playerDist )
		{
			// The check is skipped when the player is within weapon range, an attack is under way,
			// the player is visible, or the enemy is evil.
			if( activeWeapon != null )
				if( playerDist <= activeWeapon.Type.WeaponNormalMode.UseDistanceRange.Maximum )
					return;

			if( ( (GameCharacterAI)Intellect ).ForceTaskAttack != null )
				return;
			if( ( (GameCharacterAI)Intellect ).TaskAttack != null && ( (GameCharacterAI)Intellect ).TaskMove.IsInitialized )
				return;

			if( IsPlayerVisible() == true )
				return;

			if( isEvil == true )
				return;

			// The first three due checks only collect samples. Because previousPlayerDist equals
			// playerDist here, each sample is just the rounded distance; the next check comes 1 to
			// 5 units later.
			if( playerDistAverage.Count < 3 )
			{
				playerDistAverage.Add( ( MathFunctions.Round( playerDist ) + MathFunctions.Round( previousPlayerDist ) ) / 2 );

				lastStuckCheckTime = MathFunctions.Round( stuckTimer.Time );

				lastStuckCheckTime += GameWorld.Instance.Random.Next( 1, 5 );

				return;
			}

			float totalStuckAvgP = 0.0f;

			// On the fourth due check the samples are averaged and cleared; samples 12, 12 and 13
			// give 37/3 = 12.33, rounded to 12.
			if( playerDistAverage.Count == 3 )
			{
				foreach( float i in playerDistAverage )//this is for tracking the NPC with path finding issues
				{
					totalStuckAvgP += i;
				}

				totalStuckAvgP = MathFunctions.Round( totalStuckAvgP / playerDistAverage.Count );

				playerDistAverage.Clear();
				playerDistAverage = new List<float>();
			}

			// If that average equals the current rounded distance (12 against 12), no progress is
			// assumed; an average of 0 never triggers.
			if( totalStuckAvgP != 0.0f && totalStuckAvgP == MathFunctions.Round( playerDist ) && WaypointList != null && WaypointList.Count >= 1 )
			{
				Position = WaypointList[ 0 ].Position;

				// Emptying the list lets OnTick's empty-list branch pick a target and search
				// again.
				EraseCurrentPath();

				SendConsoleMessage( "[CORRECTING STUCK WAYPOINT ENEMIES!]" );

				previousPlayerDist = 0;
				totalStuckAvgP = 0;

				lastStuckCheckTime = MathFunctions.Round( stuckTimer.Time );

				lastStuckCheckTime += GameWorld.Instance.Random.Next( 10, 20 );
			}
		}

		/////////////////////////////////////////

		void EraseCurrentPath()
		{
			// With vecpath null nothing is cleared and path is kept.
			if( vecpath != null )
			{
				// Clears the shared list object, so tempVecpath empties too.
				vecpath.Clear();

				path = null;

				playerDistAverage.Clear();
				playerDistAverage = new List<float>();
			}
		}

		/////////////////////////////////////////

		private static void SendConsoleMessage( string theMSG )
		{
			if( String.IsNullOrEmpty( theMSG ) != true )
			{
				EngineConsole temp = EngineConsole.Instance;
			}
		}

		/////////////////////////////////////////

		bool IsPlayerVisible()
		{
			if( tempGuy != null )
			{
				Vec3 from = Position;

				Ray ray = new Ray( from, tempGuy.Position - from );

				if( ray.Direction != Vec3.Zero )//check for ray pointDirection, if zero then crash (for future error checking)
				{
					RayCastResult[] result = PhysicsWorld.Instance.RayCastPiercing( ray, 6 );

					// Hits are taken in the order returned: the enemy's own body is skipped, the
					// player as the first other object counts as visible, and any other object or
					// a body with no map object ends the search.
					foreach( MapObject it in result.Select( result2 => MapSystemWorld.GetMapObjectByBody( result2.Shape.Body ) ) )
					{
						if( it == null )
						{
							break;
						}

						if( it == this )
						{
							continue;
						}

						if( it == tempGuy )
						{
							return true;
						}

						break;
					}
				}
			}

			return false;
		}

		/////////////////////////////////////////


		void LocatePlayer()
		{
			// Takes the first PlayerCharacter child and returns at once; with none on the map,
			// tempGuy keeps its old value.
			foreach( PlayerCharacter player in Map.Instance.Children.OfType<PlayerCharacter>() )
			{
				tempGuy = (PlayerCharacter)Entities.Instance.GetByName( player.Name );
				return;
			}
		}

		/////////////////////////////////////////

		Control stuckTimer;

		/////////////////////////////////////////

		void CheckAttackDistance( float playerDist )
		{
			// Inside both radii a non-evil enemy turns evil on line of sight and stays good
			// without it; an evil one is left alone here.
			if( playerDist <= Type.ViewRadius && playerDist <= Type.ChaseRadius )
			{
				if( !isEvil )
				{
					if( IsPlayerVisible() != true )
					{
						MakeNice();
					}
					else
					{
						MakeNaughty();
					}
				}
			}
		}

		/////////////////////////////////////////

		void CheckChaseDistance( float playerDist )
		{
			//to set to normal movement when player is away
			if( playerDist <= Type.ChaseRadius && playerDist >= Type.ViewRadius )
			{
				// For example, with ViewRadius 20 and ChaseRadius 40, a player at 30 units calms
				// the enemy; this is the only path by which an evil enemy becomes good again.
				MakeNice();
			}
		}

		/////////////////////////////////////////

		protected override void OnDamage( MapObject prejudicial, Vec3 pos, Shape shape, float damage, bool allowMoveDamageToParent )
		{
			base.OnDamage( prejudicial, pos, shape, damage, allowMoveDamageToParent );

			// Damage drops the current path and turns on clairvoyance, so the next GetTarget heads
			// toward waypoints near the player.
			if( clairvoyance == false || isEvil == false )
			{
				EraseCurrentPath();
				clairvoyance = true;
			}
		}

		/////////////////////////////////////////

		void AttackTauntSound()
		{
			int rand = 0;
			if( !String.IsNullOrEmpty( Type.AttackQuoteSoundDirectory ) && attackTauntingSounds != null )
			{
				// The range runs from 0 to Length, so any listed file can be picked.
				rand = GameWorld.Instance.Random.Next( attackTauntingSounds.GetLowerBound( 0 ), attackTauntingSounds.GetUpperBound( 0 ) + 1 );
			}

			if( EngineConsole.Instance != null && attackTauntingSounds != null && attackTauntingSounds.Length != 0 )
			{
				SoundPlay3D( attackTauntingSounds[ rand ], 1.0f, true );
			}
		}

		/////////////////////////////////////////

		void MakeNaughty()
		{
			if( !isEvil )
			{
				// hasSpotted is reset only in OnPostCreate, so the taunt plays once per creation
				// even across later mood swings.
				if( !hasSpotted )
				{
					hasSpotted = true;
					AttackTauntSound();
				}

				if( NotifyAllies != true )
				{
					NotifyAllies = true;
				}

				// Once evil, OnTick stops following the path, and GetTarget and FindPath do
				// nothing until MakeNice runs.
				isEvil = true;

				AllowTeamkills = true;

				if( !clairvoyance )
				{
					clairvoyance = true;
				}

				// The faction is the BadFaction type; if it is missing, the result is Log.Fatal.
				Intellect.Faction = EntityTypes.Instance.GetByName( "BadFaction" ) as FactionType;
				if( Intellect.Faction == null )
				{
					Log.Fatal( "PlayerIntellect: OnPostCreate: Faction == null." );
				}

				// Clearing the path means that, when the enemy turns good again, it starts a fresh
				// search instead of resuming old points.
				EraseCurrentPath();
			}

		}

		/////////////////////////////////////////

		void MakeNice()
		{
			if( isEvil )
			{
				// hasSpotted is left set, so a later switch to evil plays no second taunt.
				isEvil = false;

				AllowTeamkills = true;

				Intellect.Faction = EntityTypes.Instance.GetByName( "GoodFaction" ) as FactionType;
				if( Intellect.Faction == null )
				{
					Log.Fatal( "PlayerIntellect: OnPostCreate: Faction == null." );
				}
			}
		}

		/////////////////////////////////////////

		public WaypointEnemyType Type
		{
			get { return _type; }
		}

		/////////////////////////////////////////

		public void GetTarget()
		{
			//to keep track of whcih waypoint was last targeted so we don't have next waypoint == last targeted
			PreviousTarget = Target;

			// A target is chosen only when no search is running and the enemy is not evil.
			if( workBegun == false )
			{
				if( isEvil != true )
				{
					if( clairvoyance != true )
					{
						// Without clairvoyance the enemy roams to a random waypoint.
						if( WaypointList != null && WaypointList.Count >= 1 )
						{
							GetRandomWaypoint();

							if( Target != null )
							{
								if( PreviousTarget != Target )
								{
									SendConsoleMessage( "Going To Random Point " + Target.Name );
								}
							}
						}
					}
					else if( clairvoyance == true )
					{
						
						if( WaypointList != null )
						{
							if( tempGuy != null && tempGuy.WaypointList != null && tempGuy.WaypointList.Count >= 1 )
							{
								// A waypoint is picked from the player's list and used only if it
								// is also in the enemy's list; it is then removed from the
								// player's list, so repeated picks use that list up.
								int random = GameWorld.Instance.Random.Next( 0, tempGuy.WaypointList.Count );

								if( WaypointList.Contains( tempGuy.WaypointList[ random ] ) )
								{
									Target = (MapObject)Entities.Instance.GetByName( tempGuy.WaypointList[ random ].Name );

									tempGuy.WaypointList.Remove( tempGuy.WaypointList [ random ] );
								}

								if( Target != null && PreviousTarget != Target )
								{
									SendConsoleMessage( "Going To Waypoint Near Player " + Target.Name );
								}
								else if( tempGuy.WaypointList.Count == 0 && clairvoyance == true )
								{
									clairvoyance = false;
									SendConsoleMessage( "Cannot Find The Player! I Give Up! Starting to Roam!" );
								}
							}
							else if( tempGuy != null && tempGuy.WaypointList != null && tempGuy.WaypointList.Count == 0 )
							{
								// When the player has no nearby waypoints, the player itself
								// becomes the target.
								Target = (MapObject)Entities.Instance.GetByName( tempGuy.Name );

								if( Target != null )
								{
									if( PreviousTarget != Target )
									{
										SendConsoleMessage( "Going To Player Entity Type (No Waypoints Near!) " + Target.Name );
									}
								}
							}
						}
					}
				}
			}
		}

		/////////////////////////////////////////

		void DoFind( Vec3 pointA, Vec3 pointB )
		{
			path = WayPointNavigationSystem.Instance.DoFind( pointA, pointB, true );

			// A null result leaves tempVecpath as it was, but the flags below are still restored.
			if( path != null )
			{
				if( path.isValid )
				{
					// An invalid path sets tempVecpath to null, so the next tick sets vecpath to
					// null and the first-search branch runs again.
					tempVecpath = null;
					tempVecpath = path.GetShortestPathListSmoothed3D();
				}
				else
				{
					tempVecpath = null;
					EraseCurrentPath();
				}
			}

			workComplete = true;
			workBegun = false;
		}

		/////////////////////////////////////////
	}
}
