namespace Assets.Scripts.Match.Data
{
    /// <summary>
    /// A hero of a match (the UI's list entry for it).
    /// </summary>
    public class UniqueUnitID
    {
    }
}
