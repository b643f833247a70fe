// Stand-in for Plugin.InAppBilling (v5 shapes): a store that knows prices but takes no payment.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription,
    }

    public enum PurchaseState
    {
        Purchased,
        Canceled,
        Failed,
        Pending,
        Unknown,
    }

    public enum PurchaseError
    {
        BillingUnavailable,
        DeveloperError,
        ItemUnavailable,
        GeneralError,
        UserCancelled,
        AppStoreUnavailable,
        PaymentNotAllowed,
        PaymentInvalid,
        InvalidProduct,
        ProductRequestFailed,
        RestoreFailed,
        ServiceUnavailable,
        AlreadyOwned,
        NotOwned,
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message = null)
            : base(message ?? error.ToString())
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null);
        Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier);
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        // Only tests touch these: products the store reports as bought, and whether it takes payment.
        public static HashSet<string> Owned { get; } = new HashSet<string>();
        public static bool PayPurchases { get; set; }

        public Task<bool> ConnectAsync(bool enablePendingPurchases = true)
        {
            return Task.Run(() => Plugin.Connectivity.CrossConnectivity.Current.IsConnected);
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            return Task.Run(() =>
            {
                Dictionary<string, string> prices = Platform.StorePrices.Read();
                List<InAppBillingProduct> products = new List<InAppBillingProduct>();
                foreach (string id in productIds)
                {
                    if (prices.TryGetValue(id, out string price))
                    {
                        products.Add(new InAppBillingProduct { ProductId = id, LocalizedPrice = price });
                    }
                }
                return (IEnumerable<InAppBillingProduct>)products;
            });
        }

        /// <summary>
        /// Ignores the item type and lists every owned id as purchased, with a token built from the
        /// id.
        /// </summary>
        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            return Task.Run(() =>
            {
                lock (Owned)
                {
                    return (IEnumerable<InAppBillingPurchase>)Owned
                        .Select(id => new InAppBillingPurchase { ProductId = id, PurchaseToken = "token-" + id, State = PurchaseState.Purchased })
                        .ToList();
                }
            });
        }

        /// <summary>
        /// No purchase dialog is shown here: an id with a price succeeds at once when PayPurchases
        /// is set and otherwise fails with PaymentNotAllowed, whereas the plugin asks the user to
        /// pay.
        /// </summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null)
        {
            return Task.Run(() =>
            {
                if (!Platform.StorePrices.Read().ContainsKey(productId))
                {
                    throw new InAppBillingPurchaseException(PurchaseError.ItemUnavailable);
                }
                if (!PayPurchases)
                {
                    throw new InAppBillingPurchaseException(PurchaseError.PaymentNotAllowed);
                }
                lock (Owned)
                {
                    Owned.Add(productId);
                }
                return new InAppBillingPurchase { ProductId = productId, PurchaseToken = "token-" + productId, State = PurchaseState.Purchased };
            });
        }

        /// <summary>
        /// Reports success for every id without checking that it was ever bought.
        /// </summary>
        public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier)
        {
            return Task.FromResult(transactionIdentifier.Select(id => (id, true)));
        }
    }
}
