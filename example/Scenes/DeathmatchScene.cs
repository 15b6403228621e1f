/*
 * Sets up a campaign deathmatch against the AI with MatchWorld's Services and Manager helpers,
 * then prints what the manager built. MultiplayerData, the formation ids and the opponent's 37
 * deathmatch points are set before the manager's object is activated. The opponent cards bar and
 * its hidden crowns text are wired before that activation too, so the printouts show what the
 * manager does with them. After one frame it lists the teams, heroes, crowns text, chatbot and the
 * Hard difficulty's modules, then calls SpawnBall and prints the last log message.
 */
using System;
using System.Linq;
using Assets.Scripts.AI;
using Assets.Scripts.Data;
using Assets.Scripts.Match;
using TMPro;
using UnityEngine;
using static MatchWorld;

/// <summary>Scene deathmatch: a campaign deathmatch against the AI - its settings, hero prefab, the opponent's crowns.</summary>
public static class DeathmatchScene
{
    public static void Run()
    {
        Services("DeathPlayerUnit-c#");
        MultiplayerData.PvP = false;
        MultiplayerData.MatchType = MatchType.Campaign;
        MultiplayerData.CurrentOpponent = new OpponentData { DMPoints = 37 };
        GlobalData.ApplicationData.FormationID = 2;
        MultiplayerData.OpponentFormationID = 0;
        DeathmatchGlobalGameManager m = Manager<DeathmatchGlobalGameManager>();
        // Wired before the SetActive(true) call below.
        m.OpponentCardsBar = new GameObject("OpponentCardsBar").AddComponent<OpponentCardsBarView>();
        GameObject crowns = new GameObject("CrownsText");
        crowns.transform.SetParent(m.OpponentCardsBar.transform);
        // Hidden at first, so the later printout shows whether the manager turned the crowns text
        // on.
        crowns.SetActive(false);
        m.OpponentCardsBar.CrownsText = crowns.AddComponent<TextMeshProUGUI>();
        Console.WriteLine($"opponent has {MultiplayerData.CurrentOpponent.DMPoints} deathmatch points; crowns text shown {crowns.activeSelf}");

        m.gameObject.SetActive(true);
        Console.WriteLine($"Awake: Instance is this manager {GlobalGameManager.Instance == m}, DeathmatchSettings UseFixedTurnOrder {PrototypeSettings.Instance.UseFixedTurnOrder}, NumOfPlayers {PrototypeSettings.Instance.NumOfPlayers}");
        Host.Step();

        Console.WriteLine($"teams: {m.PlayerTeamControllerMaster.GetType().Name} / {m.PlayerTeamControllerClient.GetType().Name}");
        Console.WriteLine($"my heroes ({m.HeroControllersMaster[0].name}, {m.HeroControllersMaster[0].tag}): {Team(m.HeroControllersMaster)}");
        Console.WriteLine($"AI heroes ({m.HeroControllersClient[0].name}, {m.HeroControllersClient[0].tag}): {Team(m.HeroControllersClient)}");
        Console.WriteLine($"opponent crowns shown: \"{m.OpponentCardsBar.CrownsText.text}\", active {crowns.activeSelf}; goal damage {m.MasterPlayerTeamDamage}/{m.ClientPlayerTeamDamage}");
        Console.WriteLine($"campaign chatbot: {m.GetComponentInChildren<ChatBot>().Settings.name} (AIManager's CampaignChatbot {AIManager.Instance.GetCampaignChatBot().name})");
        AIDifficulty hard = AIManager.Instance.GetDifficulty("Hard");
        Console.WriteLine($"AI {hard.name} under DeathmatchSettings: predetermined hero {hard.UsePredeterminedHero}, clear-path detection {hard.ClearPathDetectionModule}");
        m.SpawnBall();
        // The last log entry is read right after SpawnBall, so it is whatever that call logged
        // last.
        Console.WriteLine($"SpawnBall in a deathmatch: {Host.Logs.Last().message}");
    }
}
