using TMPro;
using UnityEngine;

namespace Assets.Scripts.AI
{
    /// <summary>
    /// The AI opponent's chat: reacts to goals with a random line of its settings.
    /// </summary>
    public class ChatBot : MonoBehaviour
    {
        public ChatBotSettings Settings;
        public TMP_Text Bubble;

        public void PlayerGoalReaction()
        {
            Say(Settings.PlayerGoalLines);
        }

        public void OpponentGoalReaction()
        {
            Say(Settings.OpponentGoalLines);
        }

        private void Say(string[] lines)
        {
            if (lines == null || lines.Length == 0)
            {
                return;
            }

            Bubble.text = lines[Random.Range(0, lines.Length)];
        }
    }
}
