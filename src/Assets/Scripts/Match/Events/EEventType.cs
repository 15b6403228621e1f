namespace Assets.Scripts.Match.Events
{
    /// <summary>
    /// Codes of the Photon events of a match (sent as byte).
    /// </summary>
    public enum EEventType : byte
    {
        ShootBall = 1,
        Goal,
        ShowGoalDamage,
        HideGoalDamage,
        AfterGoal,
        ChangePalisadeState
    }
}
