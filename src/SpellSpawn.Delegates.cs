namespace GameEntities
{
	public partial class SpellSpawn
	{
		public delegate void CreateUnitStartDelegate( UnitType unitType, float resourceExpense, ResourceType resource );

		public delegate void CreateUnitDelegate( Unit unit, float resourceExpense, ResourceType resource, MagicianUnit speller );

		/// <summary>
		/// Returns the amount of resource paid back when a spawned unit dies.
		/// </summary>
		public delegate float DeliverResourcePaybackDelegate( Unit unit, float resourceExpense, ResourceType resource );
	}
}
