using UnityEngine;

namespace Assets.Scripts.AI
{
    /// <summary>
    /// A chatbot opponent: the lines it says when a goal is scored.
    /// </summary>
    public class ChatBotSettings : ScriptableObject
    {
        public string[] PlayerGoalLines;
        public string[] OpponentGoalLines;
    }
}
