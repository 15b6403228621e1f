// The start: a console host that does the engine's part for each scene - it builds the GameObjects the Unity scene
// and prefabs would hold, puts the player's saved data and the server's data in place, steps frames, clicks as a
// player would, and prints what the game's scripts did.
// Usage: dotnet run --project example -- <scene>   (no argument: every scene in turn)
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Program
{
    private static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>
    {
        ["formation-positions"] = FormationPositionsScene.Run,
        ["football"] = FootballScene.Run,
        ["football-shot"] = FootballShotScene.Run,
        ["deathmatch"] = DeathmatchScene.Run,
        ["album"] = AlbumScene.Run,
        ["formations"] = FormationsScene.Run,
        ["notifications"] = NotificationsScene.Run,
        ["chest"] = ChestScene.Run,
        ["windows"] = WindowsScene.Run,
        ["trade"] = TradeScene.Run,
        ["matchmaking"] = MatchmakingScene.Run,
        ["special-offer"] = SpecialOfferScene.Run,
        ["leaderboard"] = LeaderboardScene.Run,
    };

    public static int Main(string[] args)
    {
        string[] names = args.Length > 0 ? args : Scenes.Keys.ToArray();
        foreach (string name in names)
        {
            if (!Scenes.TryGetValue(name, out Action run))
            {
                Console.Error.WriteLine($"unknown scene '{name}'; scenes: {string.Join(", ", Scenes.Keys)}");
                return 1;
            }
            Console.WriteLine($"== scene {name}");
            Host.Reset();
            run();
            foreach (var (type, message) in Host.Logs)
            {
                if (type != LogType.Exception) continue;
                Console.Error.WriteLine($"exception in scene {name}: {message}");
                return 1;
            }
            Console.WriteLine();
        }
        return 0;
    }
}
