/*
 * Runs a small ecosystem of creatures that grow, get hungry, eat trees or each other, mate and
 * die. Each tick OnTick updates age, size, hunger, libido and energy. It then carries out
 * currentTask, which is taken from the front of the tasks queue by DoNextTask. When no task is
 * left, Think picks a weighted random need and queues Move, Follow, Eat or Sex tasks. Tasks that
 * point at an entity hold a relationship with it, so OnRelatedEntityDelete can drop them when that
 * entity is deleted. The creature is removed through SetDead once age exceeds maxAge or energy
 * falls below zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="eFlex"/> entity type.
	/// </summary>
	public class eFlexType : eBaseType
	{
	}


	/// <summary>
	/// Defines logic of "Flex" entity.
	/// </summary>
	public class eFlex : eBase
	{
		eFlexType _type = null;
		new public eFlexType Type { get { return _type; } }

		public Vec3 destPoint;

		/// <summary>
		/// Shared by every eFlex: OnPostCreate increments it and SetDead decrements it.
		/// </summary>
		static int count = 0;
		static int meatEater = 0;
		static int grassEater = 0;

		public static int GetCount()
		{
			return count;
		}

		public static int GetMeateaterCount()
		{
			return meatEater;
		}

		public static int GetGrasseaterCount()
		{
			return grassEater;
		}

		[DefaultValue( false )]
		bool selected = false;
		[DefaultValue( false )]
		public bool Selected
		{
			get { return selected; }
			set { selected = value; }
		}

		/// <summary>
		/// Weight of the mating branch in Think. It grows after age 20 until it reaches 10, is
		/// reset to 0 after mating, and inviteToSex requires it to be above 5.
		/// </summary>
		[FieldSerialize]
		[DefaultValue( (float)0 )]
		protected float libido = 0;
		[Category( "aExtra" )]
		[Description( "Желание размножаться." )]
		[DefaultValue( (float)0 )]
		public float Libido
		{
			get { return libido; }
			set { libido = value; }
		}

		[FieldSerialize]
		[DefaultValue( true )]
		protected bool man = true;
		[Category( "aExtra" )]
		[Description( "Пол." )]
		[DefaultValue( true )]
		public bool Man
		{
			get { return man; }
			set { man = value; }
		}

		/// <summary>
		/// Rises by TickDelta every tick while alive, and above 10 it drains energy. It is lowered
		/// by what the creature eats, and it is the weight of the feeding branch in Think.
		/// </summary>
		[FieldSerialize]
		[DefaultValue( (float)0 )]
		protected float hungry = 0;
		[Category( "aExtra" )]
		[Description( "Хочет кушать." )]
		[DefaultValue( (float)0 )]
		public float Hungry
		{
			get { return hungry; }
			set { hungry = value; }
		}

		/// <summary>
		/// Distance moved per unit of TickDelta by Move and Follow.
		/// </summary>
		[FieldSerialize]
		[DefaultValue( (float)10 )]
		protected float speed = 10;
		[Category( "aExtra" )]
		[Description( "Скорость." )]
		[DefaultValue( (float)10 )]
		public float Speed
		{
			get { return speed; }
			set { speed = value; }
		}

		/// <summary>
		/// Grass and meat are the relative odds used in SearchFood, and FoodBalance shifts weight
		/// between them after each search.
		/// </summary>
		[FieldSerialize]
		[DefaultValue( 10.0f )]
		protected float grass = 10.0f;
		[Category( "aExtra" )]
		[Description( "Травоядный." )]
		[DefaultValue( 10.0f )]
		public float Grass
		{
			get { return grass; }
			set { grass = value; }
		}

		[FieldSerialize]
		[DefaultValue( 0.5f )]
		protected float meat = 0.5f;
		[Category( "aExtra" )]
		[Description( "Хищник." )]
		[DefaultValue( 0.5f )]
		public float Meat
		{
			get { return meat; }
			set { meat = value; }
		}

		/// <summary>
		/// Capped at the 20 newest entries by AddHistoryString.
		/// </summary>
		protected List<string> history = new List<string>();
		public List<string> History
		{
			get { return history; }
			set { history = value; }
		}

		/// <summary>
		/// Set to true on every AddHistoryString call; only outside code reads or clears it.
		/// </summary>
		protected bool isHistoryUpdated = false;
		public bool IsHistoryUpdated
		{
			get { return isHistoryUpdated; }
			set { isHistoryUpdated = value; }
		}

		/// <summary>
		/// The task being carried out. The tasks list below is a first-in, first-out queue that
		/// DoNextTask draws from.
		/// </summary>
		[FieldSerialize]
		eTask currentTask = new eTask( eTask.Types.None );
		public eTask CurrentTask
		{
			get { return currentTask; }
			set { currentTask = value; }
		}

		[FieldSerialize]
		List<eTask> tasks = new List<eTask>();

		/// <summary>
		/// A value type, so a task read from the list or from CurrentTask is a copy.
		/// </summary>
		public struct eTask
		{
			public enum Types
			{
				None,
				Idle,
				Move,
				Follow,
				Eat,
				Sex,
				Dead,
			}

			[FieldSerialize]
			Types type;

			[DefaultValue( typeof( Vec3 ), "0 0 0" )]
			[FieldSerialize]
			Vec3 position;

			[FieldSerialize]
			MapObject entity;

			public eTask( Types type )
			{
				this.type = type;
				// A NaN position means the task has no target point, and ToString tests X for
				// exactly this.
				position = new Vec3( float.NaN, float.NaN, float.NaN );
				entity = null;
			}

			public eTask( Types type, Vec3 position )
			{
				this.type = type;
				this.position = position;
				entity = null;
			}

			public eTask( Types type, MapObject entity )
			{
				this.type = type;
				position = new Vec3( float.NaN, float.NaN, float.NaN );
				this.entity = entity;
			}

			public Types Type
			{
				get { return type; }
			}

			public Vec3 Position
			{
				get { return position; }
			}

			public MapObject Entity
			{
				get { return entity; }
			}

			public override string ToString()
			{
				string s;
				s = type.ToString();
				if( !float.IsNaN( position.X ) )
					s += ", Pos: " + position.ToString( 2 );
				if( entity != null )
					s += ", Obj: " + entity.Name;
				return s;
			}

		}

		/// <summary>
		/// Set while following a target and cleared on arrival or after mating. inviteToSex refuses
		/// while it is set.
		/// </summary>
		bool buzy = false;
		/// <summary>
		/// Weight of the wander branch in Think.
		/// </summary>
		public float Walk = 5;
		/// <summary>
		/// Set by Eat when this creature is being eaten; the growth, hunger and libido updates in
		/// OnTick stop once it is set.
		/// </summary>
		bool dead = false;

		public bool Dead
		{
			get { return dead; }
			set { dead = value; }
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );

			// Registers the entity for ticks so that OnTick runs. The status billboards start
			// hidden until HideShowLevels(true) is called.
			AddTimer();

			count++;

			HideShowLevels( false );
		}

		protected void AddHistoryString( string a_string )
		{
			history.Add( a_string );

			// Drops the oldest entries so that at most 20 remain.
			while( history.Count > 20 )
				history.RemoveAt( 0 );

			isHistoryUpdated = true;
		}

		/// <summary>
		/// Also decrements the shared count, once per creature.
		/// </summary>
		public override void SetDead()
		{
			// OnTick can call SetDead twice in one tick, once for age and once for energy. This
			// guard keeps count from being decremented twice.
			if( IsSetDeleted )
				return;
			base.SetDead();
			count--;
		}

		/// <summary>
		/// Поразмыслим...
		/// </summary>
		private void Think()
		{
			// Weighted choice. With Walk 5, hungry 3 and libido 2, sum is 10: rand below 5
			// wanders, 5 to 8 looks for food, and 8 to 10 looks for a mate.
			float sum = Walk + hungry + libido;
			float rand = World.Instance.Random.NextFloat() * sum;
			if( rand < Walk )
			{
				AddRandomMoveTask();
			}
			else if( rand >= Walk && rand < Walk + hungry )
			{
				MapObject food = SearchFood();
				if( food != null )
				{
					AddFollowTask( food );
					AddTask( new eTask( eTask.Types.Eat, food ) );
				}
				else
				{
					AddRandomMoveTask();
				}
			}
			else if( rand >= Walk + hungry && rand <= Walk + hungry + libido )
			{
				// Both creatures queue a Follow toward each other, but only this one queues the
				// Sex task. If no partner is found, nothing is queued, so the task stays None and
				// Think runs again on the next tick.
				eFlex partner = SearchSex();
				if( partner != null )
				{
					AddFollowTask( partner );
					partner.AddFollowTask( this );
					AddTask( new eTask( eTask.Types.Sex, partner ) );
				}
			}
			else
			{
				GameMap.Instance.AddScreenMessage( "ERROR!!!" );
			}

		}

		/// <summary>
		/// Присадить новую задачу по бесцельному шатанию...
		/// </summary>
		public void AddRandomMoveTask()
		{
			// The target is clamped to the square from -50 to 50 on X and Y; Z is not clamped.
			Vec3 pos = Position + GenerateRandomCoord( 20 );
			if( pos.X > 50 ) pos.X = 50;
			if( pos.X < -50 ) pos.X = -50;
			if( pos.Y > 50 ) pos.Y = 50;
			if( pos.Y < -50 ) pos.Y = -50;

			AddTask( new eTask( eTask.Types.Move, pos ) );
			AddHistoryString( "пойду погуляю в точку " + pos.X.ToString( "#" ) + " , " + pos.Y.ToString( "#" ) );
		}

		/// <summary>
		/// Присадить задачу сходить, куде-нибудь...
		/// </summary>
		/// <param name="a_pos"></param>
		public void AddMoveTask( Vec3 a_pos )
		{
			AddTask( new eTask( eTask.Types.Move, a_pos ) );
			AddHistoryString( "пойду по делам в точку " + a_pos.X.ToString( "#" ) + " , " + a_pos.Y.ToString( "#" ) );
		}

		public void AddFollowTask( MapObject a_obj )
		{
			buzy = true;
			AddTask( new eTask( eTask.Types.Follow, a_obj ) );
			AddHistoryString( "преследуем " + a_obj.Name );
		}

		/// <summary>
		/// The relationship makes the engine call OnRelatedEntityDelete when the task's target is
		/// deleted.
		/// </summary>
		public void AddTask( eTask a_task )
		{
			if( a_task.Entity != null )
				AddRelationship( a_task.Entity );
			tasks.Add( a_task );
		}

		protected override void OnRelatedEntityDelete( Entity entity )
		{
			base.OnRelatedEntityDelete( entity );
			// i-- re-checks the index that the next task has shifted into after RemoveAt.
			for( int i = 0; i < tasks.Count; i++ )
			{
				if( tasks[ i ].Entity == entity )
				{
					tasks.RemoveAt( i );
					i--;
				}
			}

			// If the running task pointed at the deleted entity, the next task starts at once.
			if( currentTask.Entity == entity )
				DoNextTask();
		}

		/// <summary>
		/// Приступить к выполнению следующей задачи.
		/// </summary>
		protected void DoNextTask()
		{
			// Releases the relationship of the finished task, then takes the front of the queue,
			// or None if the queue is empty.
			if( currentTask.Entity != null )
				RemoveRelationship( currentTask.Entity );

			if( tasks.Count > 0 )
			{
				currentTask = tasks[ 0 ];
				tasks.RemoveAt( 0 );
			}
			else
			{
				currentTask = new eTask( eTask.Types.None );
			}

		}

		/// <summary>
		/// Выкинуть содержимое стека заданий.
		/// </summary>
		private void ClearTaskList()
		{
			// Releases every queued relationship. currentTask itself is not replaced here, so the
			// caller follows up with DoNextTask, as Eat does.
			foreach( eTask t in tasks )
				if( t.Entity != null )
					RemoveRelationship( t.Entity );
			tasks.Clear();

			if( currentTask.Entity != null )
				RemoveRelationship( currentTask.Entity );
		}

		protected string GetNewFlexName()
		{
			List<string> start = new List<string>( new string[] { 	"B", "Ber", "Br", "D", "Der", "Dr", "F", "Fr", "G",
																"H", "L", "Ler", "M", "Mer", "N", "P", "Pr", "Per",
																"R", "S", "T", "W",
															} );
			List<string> glase = new List<string>( new string[] { 	"a", "e", "i", "ia", "o", "oi", "u", } );
			List<string> end = new List<string>( new string[] { "bo", "ck", "decan", "degar", "do", "doc", "go",
																 "grin", "lba", "lbo", "lda", "ldo", "lla", "ll", "lo", "m",
																 "mwise", "nac", "noc", "nwise", "p", "ppin", "pper", "sha", "tho", "to", 
															   } );
			// The name is a random onset, vowel and ending, and GetUniqueName makes sure it is not
			// already in use.
			return Entities.Instance.GetUniqueName( start[ World.Instance.Random.Next( start.Count ) ] +
													glase[ World.Instance.Random.Next( glase.Count ) ] +
													end[ World.Instance.Random.Next( end.Count ) ] );
		}


		/// <summary>
		/// Called when another creature bites this one. The first bite turns it into a corpse: age
		/// restarts with maxAge set to 10, so the body lasts about 10 time units. The queue is
		/// replaced by a Dead task, which does nothing in OnTick.
		/// </summary>
		public override float Eat( float a_hungry )
		{
			float tmp = base.Eat( a_hungry );

			if( !dead )
			{
				maxAge = 10;
				age = 0;
				energy *= 0.5f;
			}
			dead = true;

			ClearTaskList();
			AddTask( new eTask( eTask.Types.Dead ) );
			DoNextTask();

			return tmp;
		}

		public float CalculateMiddleAndMutate( float a_mother, float a_father )
		{
			// Takes the parents' midpoint plus a random multiple of their difference. Mother 10
			// and father 6 give middle 8 plus NextFloatCenter() times 4.
			float dlt = a_mother - a_father;
			float middle = ( a_mother + a_father ) * 0.5f;
			float rand = middle + World.Instance.Random.NextFloatCenter() * dlt;
			// When NextFloat() exceeds 0.8, an extra NextFloatCenter() times 2 is added.
			if( World.Instance.Random.NextFloat() > 0.8 ) // muatation
			{
				rand += World.Instance.Random.NextFloatCenter() * 2;
			}
			return rand;
		}

		public void TransferGenes( eFlex a_mother, eFlex a_father )
		{
			// Only MaxAge, Speed, Grass and Meat are inherited.
			MaxAge = CalculateMiddleAndMutate( a_mother.MaxAge, a_father.MaxAge );
			Speed = CalculateMiddleAndMutate( a_mother.Speed, a_father.Speed );
			Grass = CalculateMiddleAndMutate( a_mother.Grass, a_father.Grass );
			Meat = CalculateMiddleAndMutate( a_mother.Meat, a_father.Meat );
		}

		public eBase CreateObject( string a_type, string a_name )
		{
			eBase tmpObj = (eBase)Entities.Instance.Create( a_type, Map.Instance );
			if( tmpObj != null )
			{
				// Position and name are set before PostCreate. A null name leaves the one the
				// engine assigned.
				tmpObj.Position = Position;
				if( a_name != null )
					tmpObj.Name = a_name;
				tmpObj.PostCreate();
			}
			return tmpObj;
		}

		protected override void OnTick()
		{
			base.OnTick();

			// Status bars are only refreshed for the selected creature.
			if( Selected )
			{
				UpdateLevels();
			}

			age += TickDelta;

			//rost
			if( !dead )
			{
				if( size < maxSize )
				{
					// Grows by 0.1 per unit of TickDelta until it reaches maxSize, with the scale
					// kept uniform.
					size += TickDelta * 0.1f;
					Vec3 sz = new Vec3( size, size, size );
					Scale = sz;
				}

				if( age > 20 && libido < 10 )
				{
					libido += TickDelta;
				}

				hungry += TickDelta;
				// Above 10 hunger, energy drains. Otherwise it recovers toward MaxEnergy.
				if( hungry > 10 )
				{
					energy -= TickDelta;
				}
				else
				{
					if( energy < MaxEnergy )
					{
						energy += TickDelta;
					}
				}
			}

			switch( currentTask.Type )
			{
				case eTask.Types.None:
					// Think queues tasks and DoNextTask starts the first one on the same tick.
					Think();
					DoNextTask();
					break;

				case eTask.Types.Move:
				{
					Vec3 dir = currentTask.Position - Position;
					float dst = dir.LengthFast();
					dir.NormalizeFast();

					// Snaps to the target once it is within one step, so it does not overshoot.
					// With speed 10 and TickDelta 0.1 the step is 1 unit. Rotation follows the
					// actual displacement since the last tick.
					if( dst > TickDelta * speed )
					{
						Position += TickDelta * dir * speed;
						Vec3 dirAngle = Position - OldPosition;
						Rotation = Quat.FromDirectionZAxisUp( dirAngle );
					}
					else
					{
						Position = currentTask.Position;
						DoNextTask();
					}
				} break;

				case eTask.Types.Follow:
				{
					// With no target entity, the task stays current and the creature does not
					// move.
					if( currentTask.Entity == null )
						break;
					Vec3 dir = currentTask.Entity.Position - Position;
					float dst = dir.LengthFast();
					dir.NormalizeFast();

					if( dst > TickDelta * speed )
					{
						Position += TickDelta * dir * speed;
						Vec3 dirAngle = Position - OldPosition;
						Rotation = Quat.FromDirectionZAxisUp( dirAngle );
					}
					else
					{
						Position = currentTask.Entity.Position;
						buzy = false;
						DoNextTask();
					}
				} break;

				case eTask.Types.Eat:
				{
					eBase food = currentTask.Entity as eBase;
					if( food == null )
					{
						DoNextTask();
						break;
					}
					float dst = ( food.Position - Position ).LengthFast();

					// Eating happens only within 1 unit and while the food still has energy.
					// Either way the task ends after this tick.
					if( dst < 1 && food.Energy > 0 )
					{
						AddHistoryString( "кушаем " + food.Name + " energy=" + food.Energy.ToString( "###" ) + " голоден на " + hungry.ToString( "###" ) );

						eFlex f = food as eFlex;
						if( f != null )
						{
							GameMap.Instance.AddScreenMessage( Name + " укусил " + f.Name );
							CreateObject( "eScull", null );
							f.AddHistoryString( "съеден " + Name );
						}

						// The amount returned by food.Eat is taken from hunger and added to
						// energy, capped at maxEnergy.
						float e = food.Eat( hungry );
						hungry -= e;
						energy += e;
						if( energy > maxEnergy )
						{
							energy = maxEnergy;
						}
					}
					else
					{
						AddHistoryString("облом с едой! сожрали до нас");
					}
					DoNextTask();
				} break;

				case eTask.Types.Sex:
				{
					eFlex partner = currentTask.Entity as eFlex;
					// The partner must still be alive and unexpired, or the mating attempt is
					// dropped.
					if( partner == null || partner.Energy < 0 || partner.Age > partner.MaxAge || partner.Dead )
					{
						AddHistoryString( "ERRor! " );
						DoNextTask();
						break;
					}

					float dst = ( partner.Position - Position ).LengthFast();
					// Within 1 unit both libidos reset, and an eLove marker and a child named by
					// GetNewFlexName appear at this position. The child inherits genes from both
					// parents.
					if( dst < 1 )
					{
						libido = 0;
						partner.Libido = 0;

						CreateObject( "eLove", null );

						eFlex child = CreateObject( "eFlex", GetNewFlexName() ) as eFlex;
						if( child != null )
						{
							child.TransferGenes( this, partner ); //transfer genes...
							child.AddHistoryString( Name + " and " + partner.Name + " born child " + child.Name );
							GameMap.Instance.AddScreenMessage( Name + " and " + partner.Name + " born child " + child.Name );
						}

						AddHistoryString( "sex with " + partner.Name );

						buzy = false;
					}
					else
					{
						AddHistoryString( "ОБЛОМ! с " + partner.Name );
					}
					DoNextTask();
				} break;
				// A corpse waits here until age passes the maxAge of 10 that Eat set.
				case eTask.Types.Dead:
				{
				} break;

			}

			// Both checks may fire in the same tick; the guard in SetDead absorbs the second call.
			if( age > maxAge )
			{
				SetDead();
			}

			if( energy < 0 )
			{
				SetDead();
			}

		}

		/// <summary>
		/// Ищем еду...
		/// </summary>
		/// <returns></returns>
		protected MapObject SearchFood()
		{
			// Picks trees with odds grass : meat, then reinforces the outcome. Grass 10 and meat
			// 0.5 send about 95% of searches to trees. Finding a tree raises grass and lowers
			// meat, and failing does the reverse.
			float sum = grass + meat;
			float rand = World.Instance.Random.NextFloat() * sum;
			if( rand <= grass )
			{
				eTree tree = SearchTree();
				if( tree != null )
				{
					FoodBalance( ref grass, ref meat );
				}
				else
				{
					FoodBalance( ref meat, ref grass );
				}
				return tree;
			}
			else
			{
				AddHistoryString( Name + " хочет МЯСА!!!" );

				eFlex food = SearchMeat();
				if( food != null )
				{
					FoodBalance( ref meat, ref grass );
				}
				else
				{
					FoodBalance( ref grass, ref meat );
				}
				return food;
			}
		}

		/// <summary>
		/// Ищем дерево...
		/// </summary>
		/// <returns></returns>
		protected eTree SearchTree()
		{
			// Keeps the nearest eTree within 20 units. While targetTree is still null, each object
			// goes through the first branch, so objects that are not trees are passed over.
			float radius = 20.0f;
			Sphere searchSph = new Sphere( Position, radius );
			eTree targetTree = null;
			float distToTree = 0;
			Map.Instance.GetObjects( searchSph, delegate ( MapObject obj )
							{
								if( targetTree == null )
								{
									targetTree = obj as eTree;
									distToTree = ( obj.Position - Position ).LengthFast();
								}
								else
								{
									eTree newTree = obj as eTree;
									if( newTree != null )
									{
										float newDist = ( obj.Position - Position ).LengthFast();
										if( newDist < distToTree )
										{
											targetTree = newTree;
											distToTree = newDist;
										}
									}
								}
							} );

			return targetTree;
		}

		/// <summary>
		/// Ищем мяско...
		/// </summary>
		/// <returns></returns>
		protected eFlex SearchMeat()
		{
			float radius = 20.0f;
			Sphere searchSph = new Sphere( Position, radius );
			eFlex targetFlex = null;
			float distToFlex = 0;
			// Excludes itself. It prefers dead creatures over live ones, and the nearest among
			// creatures in the same state.
			Map.Instance.GetObjects( searchSph, delegate ( MapObject obj )
							{
								if( obj == this ) return;

								if( targetFlex == null )
								{
									targetFlex = obj as eFlex;
									distToFlex = ( obj.Position - Position ).LengthFast();
								}
								else
								{
									eFlex newFlex = obj as eFlex;
									if( newFlex != null )
									{
										float newDist = ( obj.Position - Position ).LengthFast();
										// A dead candidate replaces a live target whatever the
										// distance; a live candidate never replaces a dead target.
										if( !targetFlex.Dead && newFlex.Dead )
										{
											targetFlex = newFlex;
											distToFlex = newDist;
										}
										else if( newDist < distToFlex && targetFlex.Dead == newFlex.Dead )
										{
											targetFlex = newFlex;
											distToFlex = newDist;
										}
									}
								}
							} );

			return targetFlex;
		}

		/// <summary>
		/// Ищем парнера для спаривания...
		/// </summary>
		/// <returns></returns>
		protected eFlex SearchSex()
		{
			float radius = 40;
			Sphere searchSph = new Sphere( Position, radius );
			eFlex partner = null;
			// Takes the first willing creature within 40 units in query order, not the nearest.
			Map.Instance.GetObjects( searchSph, delegate ( MapObject obj )
							{
								eFlex f = obj as eFlex;
								if( f != null && f != this )
								{
									if( partner == null && f.inviteToSex() )
									{
										partner = f;
									}
								}
							} );

			return partner;
		}

		private bool inviteToSex()
		{
			// Called on the candidate, so the candidate's own age, libido, busy and dead state
			// decide.
			if( age > 20 && libido > 5 && !buzy && !dead ) return true;
			else return false;
		}

		/// <summary>
		/// Обновить спрайты, показываюшие состояния.
		/// </summary>
		private void UpdateLevels()
		{
			// Bar heights: energy is scaled by 0.1, hungry and libido are used as they are, and
			// Walk is fixed at 5.
			MapObjectAttachedBillboard point;
			Vec2 Size;

			point = GetAttachedObjectByAlias( "Energy" ) as MapObjectAttachedBillboard;
			if( point != null )
			{
				Size = point.Size;
				Size.Y = energy * 0.1f;
				point.Size = Size;
			}

			point = GetAttachedObjectByAlias( "Hungry" ) as MapObjectAttachedBillboard;
			if( point != null )
			{
				Size = point.Size;
				Size.Y = hungry;
				point.Size = Size;
			}

			point = GetAttachedObjectByAlias( "Libido" ) as MapObjectAttachedBillboard;
			if( point != null )
			{
				Size = point.Size;
				Size.Y = libido;
				point.Size = Size;
			}

			point = GetAttachedObjectByAlias( "Walk" ) as MapObjectAttachedBillboard;
			if( point != null )
			{
				Size = point.Size;
				Size.Y = 5;
				point.Size = Size;
			}

		}

		public void HideShowLevels( bool a_value )
		{
			MapObjectAttachedBillboard mab;
			// Toggles every attached billboard, not only the four status bars.
			foreach( MapObjectAttachedObject ao in AttachedObjects )
			{
				mab = ao as MapObjectAttachedBillboard;
				if( mab != null )
				{
					mab.Visible = a_value;
				}
			}
		}

		/// <summary>
		/// Относительный баланс пищи за поедания еды.
		/// </summary>
		/// <param name="a_first"></param>
		/// <param name="a_second"></param>
		public void FoodBalance( ref float a_first, ref float a_second )
		{
			// Multiplies the first weight by 1.2, capped at 10, and divides the second by 1.2,
			// floored at 0.5. For example 9 and 1 become 10 and about 0.83.
			float rate = 1.2f;
			a_first = a_first * rate;
			if( a_first > 10 ) a_first = 10;
			a_second = a_second / rate;
			if( a_second < 0.5f ) a_second = 0.5f;
		}

	}
}
