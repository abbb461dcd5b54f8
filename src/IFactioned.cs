namespace GameEntities
{
    /// <summary>
    /// Associate an entity with faction enum.
    /// </summary>
    public interface IFactioned
    {
        /// <summary>
        /// Faction this entity belongs to, exposed read-only.
        /// </summary>
        FactionType Faction { get; }
    }
}
