namespace Assets.Scripts.Match.TeamController
{
    /// <summary>
    /// The computer's team in a football match; its target is the ball.
    /// </summary>
    public class FootballAITeamController : AITeamController
    {
    }
}
