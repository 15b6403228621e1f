namespace Assets.Scripts.Match.Data
{
    /// <summary>
    /// A hero of a match: its team and its place in that team.
    /// </summary>
    public class UniqueUnitID
    {
        public OwnerEnum Owner;
        public int Index;
    }
}
