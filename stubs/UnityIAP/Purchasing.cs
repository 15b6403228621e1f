// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers every purchase unpaid (payment declined) unless a test's own call makes the next one pay.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Imitates Unity IAP's store flow: Initialize answers a frame later through the listener, and
    /// a purchase of a listed product is declined with PaymentDeclined unless
    /// PayNextPurchaseForTest came first, which pays only that one purchase through
    /// ProcessPurchase; an id not in the builder fails with ProductUnavailable.
    /// </summary>
    public enum ProductType { Consumable }

    public enum PurchaseProcessingResult { Complete }

    public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }

    public enum InitializationFailureReason { NoProductsAvailable }

    /// <summary>
    /// Product is empty here, unlike Unity IAP's Product, which carries its definition, metadata
    /// and receipt.
    /// </summary>
    public class Product
    {
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) => purchasedProduct = product;

        public Product purchasedProduct { get; }
    }

    public interface IStoreController
    {
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() => _instance;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<string> products = new List<string>();

        public static ConfigurationBuilder Instance(IPurchasingModule first) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(id);
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>On a later frame: OnInitialized with a store of the builder's products, or OnInitializeFailed when it has none.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, builder.products);
            var none = builder.products.Count == 0;
            Host.NextFrame(() =>
            {
                if (none)
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else
                    listener.OnInitialized(store, store);
            });
        }
    }

    public static class PurchasingStandIn
    {
        internal static bool payNext;

        /// <summary>Test hook: the next purchase is paid.</summary>
        public static void PayNextPurchaseForTest() => payNext = true;

        internal static void Reset() => payNext = false;
    }

    /// <summary>The store: a purchase answers on a later frame through the listener.</summary>
    internal sealed class Store : IStoreController, IExtensionProvider
    {
        private readonly IStoreListener _listener;
        private readonly Dictionary<string, Product> _products;

        internal Store(IStoreListener listener, List<string> productIds)
        {
            _listener = listener;
            _products = productIds.Distinct().ToDictionary(id => id, id => new Product());
        }

        /// <summary>A product of this store: paid (ProcessPurchase) only after PayNextPurchaseForTest, else PaymentDeclined; any other id: ProductUnavailable.</summary>
        public void InitiatePurchase(string productId)
        {
            if (!_products.TryGetValue(productId ?? "", out var product))
            {
                Host.NextFrame(() => _listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable));
                return;
            }
            var paid = PurchasingStandIn.payNext;
            PurchasingStandIn.payNext = false;
            Host.NextFrame(() =>
            {
                if (paid)
                    _listener.ProcessPurchase(new PurchaseEventArgs(product));
                else
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            });
        }
    }
}
