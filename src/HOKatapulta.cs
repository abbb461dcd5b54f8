/*
 * Implements an aimable catapult built from two physics bodies: a rotor that turns horizontally
 * and an arm that also tilts vertically. OnPostCreate looks the bodies up by name and, in the
 * editor, records their rest rotations. Every change of the horizontal or vertical value, and
 * every attach, reruns RecalcRotation, which composes the aim with those rest rotations and
 * carries attached sheep and "Yadro" objects along. OnAttach and OnDetach maintain _basePositions,
 * the offsets that sheep are rotated from. Fire hides the hint, plays a sound and triggers the
 * carried objects.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.UISystem;
using Engine.PhysicsSystem;
using Engine.SoundSystem;
using Engine.Utils;
using ProjectCommon;

namespace GameEntities
{
    public class HOKatapultaType : HOCollectedType
    {

	}

    public class HOKatapulta : HOCollected
    {

        [FieldSerialize]
        protected Range _horizontalLimits = new Range(-30, 30);

        [FieldSerialize]
        protected Range _verticalLimits = new Range(-30, 20);

        /// <summary>
        /// Rest rotation of the arm body. It is serialized so that, outside the editor, the value
        /// saved from the editor is used; RecalcRotation always applies the aim on top of it.
        /// </summary>
        [FieldSerialize]
        Quat katapultaRotation;

        [FieldSerialize]
        Quat katapultaRotorRotation;

        /// <summary>
        /// These stay null when the object has no physics model, and RecalcRotation then leaves the
        /// bodies untouched.
        /// </summary>
        Body katapulta = null;
        Body katapultaRotor = null;
        
        /// <summary>
        /// Holds each attached object's PositionOffset as it was when registered, so repositioning
        /// always rotates that original offset instead of compounding earlier rotations.
        /// </summary>
        Dictionary<MapObjectAttachedMapObject, Vec3> _basePositions = new Dictionary<MapObjectAttachedMapObject, Vec3>();
		HOKatapultaType _type = null;
		public new HOKatapultaType Type { get { return _type; } }
        
        [EditorBrowsable(EditorBrowsableState.Always)]
        public Range HorizontalLimits
        {
            get { return _horizontalLimits; }
            set { _horizontalLimits = value; }
        }

        [EditorBrowsable(EditorBrowsableState.Always)]
        public Range VerticalLimits
        {
            get { return _verticalLimits; }
            set { _verticalLimits = value; }
        }


        protected override void OnPostCreate(bool loaded)
        {
            base.OnPostCreate(loaded);
            AddTimer();

            if (PhysicsModel != null)
            {
                katapulta = this.PhysicsModel.GetBody("Katapulta");
                katapultaRotor = this.PhysicsModel.GetBody("Katapulta-Rotor");
                // Only in editor mode are the current body rotations taken as rest rotations; in
                // any other mode the serialized values are kept.
                if (EntitySystemWorld.Instance.SerializationMode == SerializationModes.Editor)
                {
                    katapultaRotation = katapulta.Rotation;
                    katapultaRotorRotation = katapultaRotor.Rotation;
                }

            }

            RecalcRotation();
            
        }

        public override float SetHorizontalValue(float a_value)
        {
            // Re-aims after the base call and passes the base result through unchanged.
            float result= base.SetHorizontalValue(a_value);
            RecalcRotation();

            return result;
        }

        public override float SetVerticalValue(float a_value)
        {
            float result = base.SetVerticalValue(a_value);
            RecalcRotation();

            return result;
        }

        /// <summary>
        /// Sheep get Fire and then doAction. Other attached objects act only when aliased "Yadro",
        /// and everything else is skipped.
        /// </summary>
        public override void Fire()
        {
            if (Help != null) Help.HideHelp();

            PlaySound("HO/Sounds/main_catapult.ogg");

            foreach (MapObjectAttachedObject attachObj in AttachedObjects)
            {
                MapObjectAttachedMapObject attachMapObj = attachObj as MapObjectAttachedMapObject;
                if (attachMapObj != null)
                {
                    HOSheep sheep = attachMapObj.MapObject as HOSheep;
                    if (sheep != null)
                    {
                        sheep.Fire();
                        sheep.doAction();
                    }
                    else
                    {
                        if (attachMapObj.Alias == "Yadro")
                        {
                            HOCollected yadro = attachMapObj.MapObject as HOCollected;
                            yadro.doAction();
                        }
                    }
                }
            }
        }

        public void RecalcRotation()
        {
            Quat meshRotation =this.Rotation;
            Quat invMeshRotation = meshRotation.GetInverse();
            Angles meshAngles = Rotation.ToAngles();

            // Stays identity when the rotor body is missing, so attached objects then get only the
            // arm's rest rotation.
            Quat katapultaRotationQuat = Quat.Identity;
            Quat rotationQuat = new Angles(0, 0, this.horizontalValue).ToQuat();

            if (katapultaRotor != null)
            {
                // The rotor only yaws: the object rotation is applied, then the horizontal aim,
                // then its rest rotation.
                katapultaRotor.Rotation = meshRotation * rotationQuat * katapultaRotorRotation;

                Quat verticalQuat = new Angles(this.verticalValue, 0, 0).ToQuat();
                katapultaRotationQuat = rotationQuat * verticalQuat;

                // With zero angles the object rotation is identity, so the inverse factor changes
                // nothing and both formulas agree in that case.
                if(meshAngles.Pitch != 0 || meshAngles.Roll != 0 || meshAngles.Yaw != 0)
                    katapulta.Rotation = invMeshRotation * katapultaRotationQuat * katapultaRotation * meshRotation;
                else
                    katapulta.Rotation = katapultaRotationQuat * katapultaRotation * meshRotation;
            }


            foreach (MapObjectAttachedObject attachObj in AttachedObjects)
            {
                MapObjectAttachedMapObject attachMapObj = attachObj as MapObjectAttachedMapObject;
                if (attachMapObj != null)
                {
                    HOSheep sheep = attachMapObj.MapObject as HOSheep;
                    if (sheep != null)
                    {
                        // Both the offset rotation and the sheep's own rotation are set to the aim
                        // times the rest rotation, keeping the sheep aligned with the arm.
                        attachObj.RotationOffset = katapultaRotationQuat * katapultaRotation;
                        sheep.Rotation = katapultaRotationQuat * katapultaRotation;
                        if (_basePositions.ContainsKey(attachMapObj) && katapulta != null)
                        {
                            // The registered base offset is rotated by the arm's current rotation,
                            // so the sheep swings about the catapult's origin; unregistered sheep
                            // keep their offset.
                            attachObj.PositionOffset = _basePositions[attachMapObj] * katapulta.Rotation;
                        }
                    }
                    else 
                    {
                        if (attachMapObj.Alias == "Yadro")
                        {
                            // Yadro turns with the arm, but its position offset is never rotated.
                            attachObj.RotationOffset = katapultaRotationQuat * katapultaRotation;
                            attachMapObj.MapObject.Rotation = katapultaRotationQuat * katapultaRotation;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registering an already known object keeps its first offset, unregistering an unknown one
        /// does nothing, and null is ignored.
        /// </summary>
        public void Register(MapObjectAttachedMapObject attachedMapObject, bool doRegister)
        {
            if (attachedMapObject != null)
            {
                if (doRegister && !_basePositions.ContainsKey(attachedMapObject))
                {
                    _basePositions[attachedMapObject] = attachedMapObject.PositionOffset;
                }
                else if (!doRegister && _basePositions.ContainsKey(attachedMapObject))
                {
                    _basePositions.Remove(attachedMapObject);
                }
            }
        }

        protected override void OnAttach(MapObjectAttachedObject attachedObject)
        {
            MapObjectAttachedMapObject attachedMapObj = attachedObject as MapObjectAttachedMapObject;
            if (attachedMapObj != null)
            {
                // Registration and re-aiming run before base.OnAttach, so a newly attached object
                // is aligned as soon as it is added.
                Register(attachedMapObj, true);
                RecalcRotation();
            }

            base.OnAttach(attachedObject);
        }

        protected override void OnDetach(MapObjectAttachedObject attachedObject)
        {
            MapObjectAttachedMapObject attachedMapObj = attachedObject as MapObjectAttachedMapObject;
            if (attachedMapObj != null)
                Register(attachedMapObj, false);

            base.OnDetach(attachedObject);
        }
	}
}
