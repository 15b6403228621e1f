using UnityEngine;

namespace Assets.Scripts.AI
{
    /// <summary>
    /// A chatbot opponent: its name and the lines it says when a goal is scored.
    /// </summary>
    public class ChatBotSettings : ScriptableObject
    {
        public string BotName;
        public string[] PlayerGoalLines;
        public string[] OpponentGoalLines;
    }
}
