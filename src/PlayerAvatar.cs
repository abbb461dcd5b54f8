using System.Drawing.Design;

namespace GameEntities
{
	/// <summary>
	/// An auxiliary class that describes the information about player avatar.
	/// </summary>
	public static class PlayerAvatar
	{
		/// <summary>
		/// Static, so one faction and one unit are shared by the whole process until they are set
		/// again.
		/// </summary>
		static FactionType faction;
		static Unit associatedObject;

		public static FactionType Faction 
		{
			get { return faction; }
			set { faction = value; }
		}

		public static Unit AssociatedObject
		{
			get { return associatedObject; }
			set { associatedObject = value; }
		}
	}
}
