/*
 * Defines a one-shot explosion effect. On creation the entity is rotated to identity and
 * registered for timer ticks. Its first base-animation update starts the configured animation
 * once, and a later update hides and destroys the entity once that animation is no longer enabled.
 */
using System;
using System.ComponentModel;
using Engine;
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.FileSystem;

namespace GameEntities
{
	/// <summary>
	/// Defines a type of the <see cref="HOExplose"/> entity type.
	/// </summary> 
	public class HOExploseType : DynamicType
	{
        [FieldSerialize]
        private string exploseAnimationName = "Explose";
        [DefaultValue("Explose")]
        [Description("Explose animation name.")]
        public string ExploseAnimationName
        {
            get { return exploseAnimationName; }
            set { exploseAnimationName = value; }
        }
	}

	/// <summary>
	/// Defines an entity that represents a specific object type.
	/// </summary>
    public class HOExplose : Dynamic
    {
        /// <summary>
        /// Set once the animation has been started, so later updates switch from starting the
        /// animation to watching it.
        /// </summary>
        bool anim = false;
        HOExploseType _type = null;
        public new HOExploseType Type { get { return _type; } }
				
		protected override void OnPostCreate(bool loaded)
		{
			base.OnPostCreate(loaded);
            
            // Any rotation set when the object was placed is discarded; the explosion always
            // starts with zero angles.
            this.Rotation = new Angles(0, 0, 0).ToQuat();
            AddTimer();
		}

        protected override void OnUpdateBaseAnimation()
        {
            base.OnUpdateBaseAnimation();
            if (!anim)
            {
                string animName = Type.ExploseAnimationName;
                UpdateBaseAnimation(animName, false, false, 1);
                anim = true;
            }
            else
            {
                if (!CurrentAnimationIsEnabled())
                {
                    Visible = false;
                    Die();
                }
            }
        }
    }
}
