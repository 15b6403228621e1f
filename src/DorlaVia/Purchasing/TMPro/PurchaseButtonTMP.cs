/*
 * OnEnable adds the click handler and starts store initialisation for this one consumable product.
 * OnInitialized stores the controller that Purchase needs, so clicks before it arrives, or after
 * initialisation fails, do nothing. The store's success and failure callbacks both end in
 * OnValidationResult, which passes them on to the parent window.
 */
using Assets.Scripts.WindowsV2;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace DorlaVia.Purchasing.TMPro
{
    /// <summary>
    /// While enabled, its Button buys ProductID from the store (initialised with ProductID when the
    /// component is enabled) and reports the store's answer to the SpecialOfferWindowController above it.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class PurchaseButtonTMP : MonoBehaviour, IStoreListener
    {
        public string ProductID;

        private IStoreController _store;

        private void OnEnable()
        {
            GetComponent<Button>().onClick.AddListener(Purchase);
            // Cleared on every enable, so clicks wait for the new initialisation and do not use a
            // controller from an earlier one.
            _store = null;
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            builder.AddProduct(ProductID, ProductType.Consumable);
            UnityPurchasing.Initialize(this, builder);
        }

        private void OnDisable()
        {
            GetComponent<Button>().onClick.RemoveListener(Purchase);
        }

        private void Purchase()
        {
            if (_store != null)
            {
                _store.InitiatePurchase(ProductID);
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _store = controller;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogError("Store initialisation failed: " + error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            // Every processed purchase is reported to the window as successful and is completed at
            // once. Unity IAP then treats the purchase as finished.
            OnValidationResult(e.purchasedProduct, true, null);
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            OnValidationResult(product, false, reason.ToString());
        }

        private void OnValidationResult(Product product, bool successful, string errorMessage)
        {
            // Looked up when each result arrives. With no such window above the button, the result
            // is dropped.
            SpecialOfferWindowController window = GetComponentInParent<SpecialOfferWindowController>();
            if (window != null)
            {
                window.OnValidationResult(product, successful, errorMessage);
            }
        }
    }
}
