// Stand-in for Unity IAP with receipt validation: a purchase answers unpaid unless a test's own call makes the next one pay.
using System;
using UnityEngine;

namespace UnityEngine.Purchasing
{
    public class Product
    {
    }

    public static class PurchasingStandIn
    {
        private static bool _payNext;

        /// <summary>Buys the product; on a later frame reports (product, paid, error message).</summary>
        public static void InitiatePurchase(string productId, Action<Product, bool, string> onValidationResult)
        {
            var paid = _payNext;
            _payNext = false;
            var product = new Product();
            Host.NextFrame(() => onValidationResult(product, paid, paid ? null : "PaymentDeclined"));
        }

        /// <summary>Test hook: the next purchase is paid.</summary>
        public static void PayNextPurchaseForTest() => _payNext = true;
    }
}
