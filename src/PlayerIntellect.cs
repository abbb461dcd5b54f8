using Engine.EntitySystem;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="PlayerIntellect"/> entity type.
	/// </summary>
	public class PlayerIntellectType : IntellectType
	{
	}

	/// <summary>
	/// The player's intellect; there is one at a time.
	/// </summary>
	public class PlayerIntellect : Intellect
	{
		static PlayerIntellect instance;

		public static PlayerIntellect Instance
		{
			get { return instance; }
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			instance = this;
		}

		protected override void OnDestroy()
		{
			if( instance == this )
				instance = null;
			base.OnDestroy();
		}
	}
}
