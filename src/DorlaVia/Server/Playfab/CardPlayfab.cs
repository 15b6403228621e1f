/*
 * Sends card trade-ins to the server's cloud script, for one card or for ten, through TradeIn.
 * Both paths give the caller's callback a script result. An API error is turned into a result of
 * the same shape, so the callback is the one place that handles both success and failure.
 */
using System;
using Assets.Scripts.Objects.LeveledCards;
using PlayFab;
using PlayFab.ClientModels;

namespace DorlaVia.Server.Playfab
{
    /// <summary>
    /// Card calls to the server's cloud script "TradeInCard" (parameters cardID, amount).
    /// </summary>
    public class CardPlayfab
    {
        public static readonly CardPlayfab Instance = new CardPlayfab();

        public void TradeInCardOnServer(Card card, Action<ExecuteCloudScriptResult> callback)
        {
            TradeIn(card, 1, callback);
        }

        public void TradeIn10CardOnServer(Card card, Action<ExecuteCloudScriptResult> callback)
        {
            TradeIn(card, 10, callback);
        }

        /// <summary>
        /// A failed call reaches the callback as a result with Error set.
        /// </summary>
        void TradeIn(Card card, int amount, Action<ExecuteCloudScriptResult> callback)
        {
            var request = new ExecuteCloudScriptRequest
            {
                FunctionName = "TradeInCard",
                FunctionParameter = new { cardID = card.CardID.ToString(), amount },
                RevisionSelection = PlayfabManager.Instance.CloudScriptRevision,
                GeneratePlayStreamEvent = true,
            };
            // The API error's code and message are copied into ScriptExecutionError, so callers
            // must check Error before they read the rest of the result.
            PlayFabClientAPI.ExecuteCloudScript(request, callback, error => callback(new ExecuteCloudScriptResult
            {
                FunctionName = request.FunctionName,
                Error = new ScriptExecutionError { Error = error.Error.ToString(), Message = error.ErrorMessage },
            }));
        }
    }
}
