namespace GameEntities
{
    /// <summary>
    /// Repair state of a puzzle object, kept in HOCollected.Status.
    /// </summary>
    public enum HealthStatuses
    {
        Fixed = 0,
        Broken,
        Fixing
    }
}
