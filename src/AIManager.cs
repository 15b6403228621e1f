/*
 * Singleton that returns AI difficulty assets by name, and chatbot settings either picked at
 * random from a list or as the fixed campaign entry.
 */
using Assets.Scripts.AI;
using DorlaVia.Utils;
using System.Collections.Generic;
using UnityEngine;

public class AIManager : Singleton<AIManager>
{
    public AIDifficulty Easy;
    public AIDifficulty Medium;
    public AIDifficulty Hard;

    [Space(5)]
    public List<ChatBotSettings> ListOfChatbots;
    public ChatBotSettings CampaignChatbot;

    public AIDifficulty GetDifficulty(string difficulty)
    {
        // Any unknown or null name falls to the default branch and yields Easy.
        switch (difficulty)
        {
            default:
                return Easy;
            case "Easy":
                return Easy;
            case "Medium":
                return Medium;
            case "Hard":
                return Hard;
        }
    }

    public ChatBotSettings GetRandomChatBot()
    {
        // The integer overload of Random.Range excludes its max, so any index from 0 to Count-1
        // can be picked; an empty list makes the indexer throw.
        return ListOfChatbots[Random.Range(0, ListOfChatbots.Count)];
    }

    public ChatBotSettings GetCampaignChatBot()
    {
        return CampaignChatbot;
    }
}
