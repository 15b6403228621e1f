/*
 * Deathmatch game manager: it swaps the shared prototype settings to the deathmatch asset before
 * base setup, supplies its own player prefab name, and adds opponent crown points to the cards
 * bar.
 */
using System.Collections.Generic;
using Assets.Scripts.Match.Data;
using Assets.Scripts.DorlaVia.Utils;
using Assets.Scripts.Data;

public class DeathmatchGlobalGameManager : GlobalGameManager
{
    const string playerPrefabType = "DeathPlayerUnit-c#";

    protected override void Awake()
    {
        // This must precede base.Awake so anything base setup reads from the settings already
        // comes from the deathmatch instance.
        DataObject<PrototypeSettings>.SetInstance("DeathmatchSettings");
        base.Awake();
    }

    protected override string SetPlayerPrefab()
    {
        return playerPrefabType;
    }

    protected override void FillTheUI(List<UniqueUnitID> masterIds, List<UniqueUnitID> clientIds, List<HeroStats> masterStats, List<HeroStats> clientStats)
    {
        base.FillTheUI(masterIds, clientIds, masterStats, clientStats);

        OpponentCardsBar.SetCrowns(MultiplayerData.CurrentOpponent.DMPoints, true);
    }
}
