using System.ComponentModel;
using Engine.MathEx;
using Engine.Renderer;
using Engine.SoundSystem;
using Engine.PhysicsSystem;
using Engine.EntitySystem;
using GameCommon;

namespace GameEntities
{
	/// <summary>
	/// Defines a double door type.
	/// </summary>
	public class DoubleDoorType : DynamicType
	{
		/// <summary>
		/// Each door half moves by its own offset when open; the defaults of one unit to either
		/// side slide the two halves apart.
		/// </summary>
		[FieldSerialize]
        private Vec3 openDoorBodyOffset1 = new Vec3(1, 0, 0);

        [FieldSerialize]
        private Vec3 openDoorBodyOffset2 = new Vec3(-1, 0, 0);

		[FieldSerialize]
		[DefaultValue(1.0f)]
		private float openTime = 1.0f;

		[FieldSerialize]
		private string soundOpen;

		[FieldSerialize]
		private string soundClose;

        /// <summary>
        /// Gets the displacement a position of a body "door" when the door is open.
        /// </summary>
        [DefaultValue(typeof(Vec3), "1 0 0")]
        [Description("The displacement a position of a body \"door\" when the door is open.")]
        public Vec3 OpenDoorBodyOffset1
        {
            get { return openDoorBodyOffset1; }
            set { openDoorBodyOffset1 = value; }
        }

		/// <summary>
		/// Gets the displacement a position of a body "door" when the door is open.
		/// </summary>
		[DefaultValue(typeof(Vec3), "-1 0 0")]
        [Description("The displacement a position of a body \"door\" when the door is open.")]
		public Vec3 OpenDoorBodyOffset2
		{
			get { return openDoorBodyOffset2; }
			set { openDoorBodyOffset2 = value; }
		}

		/// <summary>
		/// Gets the time of opening/closing of a door.
		/// </summary>
		[DefaultValue(1.0f)]
		[Description("The time of opening/closing of a door.")]
		public float OpenTime
		{
			get { return openTime; }
			set { openTime = value; }
		}

		/// <summary>
		/// Gets the sound at opening a door.
		/// </summary>
		[Editor(typeof(Engine.Utils.EditorSoundUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Description("The sound at opening a door.")]
		public string SoundOpen
		{
			get { return soundOpen; }
			set { soundOpen = value; }
		}

		/// <summary>
		/// Gets the sound at closing a door.
		/// </summary>
		[Editor(typeof(Engine.Utils.EditorSoundUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Description("The sound at closing a door.")]
		public string SoundClose
		{
			get { return soundClose; }
			set { soundClose = value; }
		}

		/// <summary>
		/// Called after entity type resources loading.
		/// </summary>
		protected override void OnPreloadResources()
		{
			base.OnPreloadResources();

			// Preloads both sounds in 3D mode so they are already loaded the first time the door
			// opens or closes; an empty path is skipped.
			if (!string.IsNullOrEmpty(SoundOpen))
				SoundWorld.Instance.SoundCreate(SoundOpen, SoundMode.Mode3D);
			if (!string.IsNullOrEmpty(SoundClose))
				SoundWorld.Instance.SoundCreate(SoundClose, SoundMode.Mode3D);
		}
	}
}
