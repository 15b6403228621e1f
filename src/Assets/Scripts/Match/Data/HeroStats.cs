namespace Assets.Scripts.Match.Data
{
    /// <summary>
    /// A hero's match stats.
    /// </summary>
    public class HeroStats
    {
        public float Damage;
    }
}
