using Assets.Scripts.WindowsV2;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace DorlaVia.Purchasing.TMPro
{
    /// <summary>
    /// While enabled, its Button buys ProductID from the store and reports the validation result
    /// to the SpecialOfferWindowController above it.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class PurchaseButtonTMP : MonoBehaviour
    {
        public string ProductID;

        private void OnEnable()
        {
            GetComponent<Button>().onClick.AddListener(Purchase);
        }

        private void OnDisable()
        {
            GetComponent<Button>().onClick.RemoveListener(Purchase);
        }

        private void Purchase()
        {
            PurchasingStandIn.InitiatePurchase(ProductID, OnValidationResult);
        }

        private void OnValidationResult(Product product, bool successful, string errorMessage)
        {
            SpecialOfferWindowController window = GetComponentInParent<SpecialOfferWindowController>();
            if (window != null)
            {
                window.OnValidationResult(product, successful, errorMessage);
            }
        }
    }
}
