using System.Collections.Generic;
using Assets.Scripts.Objects.Formations;
using UnityEngine;
using Xunit;

public class FormationTests : EngineTest
{
    [Fact]
    public void PositionInFormationMirrorsTheOpponentAndFallsBackToTheFirstFormation()
    {
        FormationManager manager = new GameObject("FormationManager").AddComponent<FormationManager>();
        var first = new List<Vector3> { new Vector3(1f, -2f, 7f), new Vector3(3f, -4f, 7f) };
        manager.Formations = new List<Formation>
        {
            new Formation { ID = 0, Player2Positions = first },
            new Formation { ID = 3, Player2Positions = new List<Vector3> { new Vector3(5f, -6f, 0f), new Vector3(7f, -8f, 0f) } },
        };

        Assert.Equal(new Vector3(7f, -8f, FormationManager.fixedZ), manager.GetPositionInFormation(3, 1, true, 2));
        Assert.Equal(new Vector3(-7f, 8f, FormationManager.fixedZ), manager.GetPositionInFormation(3, 1, false, 2));
        Assert.Equal(new Vector3(3f, -4f, FormationManager.fixedZ), manager.GetPositionInFormation(42, 1, true, 2));
    }
}
