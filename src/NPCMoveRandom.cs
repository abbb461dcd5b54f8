/*
 * Makes a game character wander between randomly chosen waypoints. After creation outside the
 * editor, OnPostCreate sets the AI faction and plans a first route. FindPath picks a random
 * waypoint through GetTarget and asks the waypoint navigation system for a smoothed list of 3D
 * points. OnTick feeds the front point of that list to the GameCharacterAI move task and drops
 * each point once it is reached. It plans a new route whenever the list is empty or missing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Engine;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Renderer;
using GameCommon;
using GameCommon.Utils;

namespace GameEntities
{
    public class NPCRandomType : GameCharacterType
    {
    }

    public class NPCRandom : GameCharacter
    {
        private NPCRandomType _type = null;
        public new NPCRandomType Type { get { return _type; } }

        private const bool isEvilDefault = false;

        [FieldSerialize]
        private bool isEvil = isEvilDefault;

        [DefaultValue(false), LogicSystemBrowsable(true)]
        public bool IsEvil { get { return this.isEvil; } set { this.isEvil = value; } }

        List<Vec3> vecpath;
        MapObject target;
        WayPointPath path;

        public void FindPath()
        {
            GetTarget();
            if (target != null)
            {
                this.path = null;
                // The point list is taken from the returned path whether or not it is valid;
                // isValid only chooses the console message.
                this.path = WayPointNavigationSystem.Instance.DoFind(Position, target.Position, true);
                SendConsoleMessage(this.path.isValid ? "Found a valid path" : "No valid paths found");
                this.vecpath = null;
                this.vecpath = this.path.GetShortestPathListSmoothed3D();
                if (this.vecpath != null)
                {
                    SendConsoleMessage("vecpath length = " + this.vecpath.Count);
                }
                else
                {
                    SendConsoleMessage("vecpath is null!");
                }
            }
        }

        public void GetTarget()
        {
            FindAllWaypoints();
            if (WaypointList.Count == 0)
            {
                target = null;
                return;
            }
            // Next(0, Count) excludes the upper bound, so with 3 waypoints the index is 0, 1 or 2.
            int target_index = World.Instance.Random.Next(0, WaypointList.Count);
            // The target is looked up by the waypoint's name. It is null when no entity carries
            // that name, and in that case the list is left untouched.
            target = (MapObject)Entities.Instance.GetByName(WaypointList[target_index].Name);
            if (target != null)
            {
                WaypointList.Clear();
                WaypointList = null;
                SendConsoleMessage("Finding path to " + target.Name);
            }
        }

        protected override void OnPostCreate(bool loaded)
        {
            base.OnPostCreate(loaded);
            if (!EntitySystemWorld.Instance.IsEditor())
            {
                if (!this.IsEvil)
                {
                    // Non-evil characters use the faction set on the type and fall back to the
                    // instance value when the type has none.
                    this.Intellect.Faction = Type.InitialFaction ?? this.InitialFaction;
                    this.Intellect.NeutralFaction = Type.InitialNeutralFaction ?? this.InitialNeutralFaction;
                }
                else
                {
                    // An evil NPC takes its faction types by type name.
                    this.Intellect.Faction = (FactionType)EntityTypes.Instance.GetByName("BadFaction");
                    this.Intellect.NeutralFaction = (FactionType)EntityTypes.Instance.GetByName("NeutralFaction");
                    if (this.Intellect.Faction == null)
                    {
                        // A missing BadFaction entity type is logged as fatal; a missing
                        // NeutralFaction is not checked.
                        Log.Fatal("PlayerIntellect: OnPostCreate: Faction == null.");
                    }
                }
                FindPath();
            }
        }

        protected override void OnTick()
        {
            base.OnTick();
            if (!EntitySystemWorld.Instance.IsEditor())
            {
                if (this.vecpath != null && this.vecpath.Count > 0)
                {
                    // Distance to the current route point. A NaN result makes the else branch
                    // below discard that point.
                    float distance = (this.vecpath[0] - this.Position).Length();
                    if (!float.IsNaN(distance))
                    {
                        ((GameCharacterAI)this.Intellect).TaskMove = new GameCharacterAI.TaskMoveValue(this.vecpath[0]);
                        // Within 1.5 units the point counts as reached: it is removed and the move
                        // task is retargeted to the next point in the same tick. For example, at
                        // distance 1.2 from point 0 the character heads for the former point 1 at
                        // once.
                        if (distance < 1.5)
                        {
                            if (this.vecpath.Count >= 1)
                                this.vecpath.RemoveAt(0);

                            if (this.vecpath.Count != 0)
                                ((GameCharacterAI)this.Intellect).TaskMove = new GameCharacterAI.TaskMoveValue(this.vecpath[0]);
                        }
                    }
                    else
                    {
                        this.vecpath.RemoveAt(0);
                    }
                }
                else
                {
                    FindPath(); // When vecpath.Count <= 0
                }
            }
        }

        private static void SendConsoleMessage(string theMSG)
        {
            if (String.IsNullOrEmpty(theMSG)) return;
        }
    }
}
