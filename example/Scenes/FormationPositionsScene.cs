/*
 * Builds a FormationManager with formations 0 and 3 (spreads 1 and 2). For IDs 0, 3 and 7 (no
 * formation has ID 7), it prints GetPositionInFormation for both sides and for each unit of 1 to 4
 * players. It then prints once for 5 players, beyond the lists built here.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Objects.Formations;
using UnityEngine;

/// <summary>Scene formation-positions: FormationManager.GetPositionInFormation for both sides and the fallbacks.</summary>
public static class FormationPositionsScene
{
    public static void Run()
    {
        FormationManager manager = new GameObject("FormationManager").AddComponent<FormationManager>();
        manager.Formations = new List<Formation> { MakeFormation(0, 1f), MakeFormation(3, 2f) };

        foreach (int id in new[] { 0, 3, 7 })
        {
            for (int players = 1; players <= 4; players++)
            {
                for (int unit = 0; unit < players; unit++)
                {
                    Vector3 own = manager.GetPositionInFormation(id, unit, true, players);
                    Vector3 opponent = manager.GetPositionInFormation(id, unit, false, players);
                    Console.WriteLine($"formation {id}{(id == 7 ? " (unknown: first formation)" : "")}, {players} players, unit {unit}: own {Show(own)}  opponent {Show(opponent)}");
                }
            }
        }
        Console.WriteLine($"formation 3, 5 players (outside 1-4): {Show(manager.GetPositionInFormation(3, 0, true, 5))}");
    }

    private static Formation MakeFormation(int id, float spread)
    {
        List<Vector3> Positions(int players)
        {
            var list = new List<Vector3>();
            // Units are centred on x = 0, spread apart, and y drops by spread per unit starting
            // from -spread*players: spread 1 with 3 players gives x -1, 0, 1 and y -3, -4, -5.
            for (int i = 0; i < players; i++) list.Add(new Vector3(spread * (i - (players - 1) / 2f), -spread * (players + i), 0f));
            return list;
        }
        return new Formation { ID = id, Player1Positions = Positions(1), Player2Positions = Positions(2), Player3Positions = Positions(3), Player4Positions = Positions(4) };
    }

    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator, whatever the machine's culture; at
    /// most two decimals are shown.
    /// </summary>
    private static string Show(Vector3 v) => FormattableString.Invariant($"({v.x:0.##}, {v.y:0.##}, {v.z:0.##})");
}
