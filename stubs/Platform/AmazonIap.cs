// Stand-in for the Amazon In-App Purchasing component (com.amazon.device.iap.cpt): prices on file, no payment.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

// Namespace of the component's own wrapper, which the game imports.
namespace AmazonIapV2
{
    internal class Placeholder
    {
    }
}

namespace com.amazon.device.iap.cpt
{
    public delegate void GetProductDataResponseDelegate(GetProductDataResponse response);
    public delegate void PurchaseResponseDelegate(PurchaseResponse response);
    public delegate void GetPurchaseUpdatesResponseDelegate(GetPurchaseUpdatesResponse response);

    public class SkusInput
    {
        public List<string> Skus { get; set; }
    }

    public class SkuInput
    {
        public string Sku { get; set; }
    }

    public class ResetInput
    {
        public bool Reset { get; set; }
    }

    public class RequestOutput
    {
        public string RequestId { get; set; }
    }

    public class AmazonUserData
    {
        public string UserId { get; set; }
        public string Marketplace { get; set; }
    }

    public class ProductData
    {
        public string Sku { get; set; }
        public string ProductType { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Price { get; set; }
        public string PriceLocalized { get; set; }
        public string SmallIconUrl { get; set; }
    }

    public class PurchaseReceipt
    {
        public string ReceiptId { get; set; }
        public long CancelDate { get; set; }
        public long PurchaseDate { get; set; }
        public string Sku { get; set; }
        public string ProductType { get; set; }
    }

    public class GetProductDataResponse
    {
        public string RequestId { get; set; }
        public string Status { get; set; }
        public Dictionary<string, ProductData> ProductDataMap { get; set; }
    }

    public class PurchaseResponse
    {
        public string RequestId { get; set; }
        public string Status { get; set; }
        public AmazonUserData AmazonUserData { get; set; }
        public PurchaseReceipt PurchaseReceipt { get; set; }
    }

    public class GetPurchaseUpdatesResponse
    {
        public string RequestId { get; set; }
        public string Status { get; set; }
        public AmazonUserData AmazonUserData { get; set; }
        public List<PurchaseReceipt> Receipts { get; set; }
        public bool HasMore { get; set; }
    }

    public interface IAmazonIapV2
    {
        void AddGetProductDataResponseListener(GetProductDataResponseDelegate responseDelegate);
        void AddPurchaseResponseListener(PurchaseResponseDelegate responseDelegate);
        void AddGetPurchaseUpdatesResponseListener(GetPurchaseUpdatesResponseDelegate responseDelegate);
        RequestOutput GetProductData(SkusInput skusInput);
        RequestOutput Purchase(SkuInput skuInput);
        RequestOutput GetPurchaseUpdates(ResetInput resetInput);
    }

    public class AmazonIapV2Impl : IAmazonIapV2
    {
        static readonly AmazonUserData s_user = new AmazonUserData { UserId = "stand-in-user", Marketplace = "US" };

        // Only tests set this: the store then takes payment and keeps a receipt.
        public static bool PayPurchases { get; set; }

        public static IAmazonIapV2 Instance { get; } = new AmazonIapV2Impl();

        readonly List<GetProductDataResponseDelegate> m_productDataListeners = new List<GetProductDataResponseDelegate>();
        readonly List<PurchaseResponseDelegate> m_purchaseListeners = new List<PurchaseResponseDelegate>();
        readonly List<GetPurchaseUpdatesResponseDelegate> m_updatesListeners = new List<GetPurchaseUpdatesResponseDelegate>();
        readonly List<PurchaseReceipt> m_receipts = new List<PurchaseReceipt>();

        public void AddGetProductDataResponseListener(GetProductDataResponseDelegate responseDelegate)
        {
            lock (m_productDataListeners)
            {
                m_productDataListeners.Add(responseDelegate);
            }
        }

        public void AddPurchaseResponseListener(PurchaseResponseDelegate responseDelegate)
        {
            lock (m_purchaseListeners)
            {
                m_purchaseListeners.Add(responseDelegate);
            }
        }

        public void AddGetPurchaseUpdatesResponseListener(GetPurchaseUpdatesResponseDelegate responseDelegate)
        {
            lock (m_updatesListeners)
            {
                m_updatesListeners.Add(responseDelegate);
            }
        }

        public RequestOutput GetProductData(SkusInput skusInput)
        {
            string requestId = Guid.NewGuid().ToString();
            Dictionary<string, string> prices = Platform.StorePrices.Read();
            Dictionary<string, ProductData> map = new Dictionary<string, ProductData>();
            foreach (string sku in skusInput.Skus ?? new List<string>())
            {
                if (prices.TryGetValue(sku, out string price))
                {
                    // Title and Description are just the SKU, the icon URL is empty and every
                    // product is typed ENTITLED here, whereas the real store gives the details and
                    // type set up for each item in its catalog.
                    map[sku] = new ProductData { Sku = sku, ProductType = "ENTITLED", Title = sku, Description = sku, Price = price, PriceLocalized = price, SmallIconUrl = "" };
                }
            }
            GetProductDataResponse response = new GetProductDataResponse { RequestId = requestId, Status = "SUCCESSFUL", ProductDataMap = map };
            Answer(m_productDataListeners, listener => listener(response));
            return new RequestOutput { RequestId = requestId };
        }

        public RequestOutput Purchase(SkuInput skuInput)
        {
            string requestId = Guid.NewGuid().ToString();
            // No purchase screen and no payment here: unless PayPurchases is set, a SKU that has a
            // price still answers FAILED.
            PurchaseResponse response = new PurchaseResponse { RequestId = requestId, AmazonUserData = s_user, Status = "FAILED" };
            if (!Platform.StorePrices.Read().ContainsKey(skuInput.Sku ?? ""))
            {
                response.Status = "INVALID_SKU";
            }
            else if (PayPurchases)
            {
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                response.Status = "SUCCESSFUL";
                response.PurchaseReceipt = new PurchaseReceipt { ReceiptId = Guid.NewGuid().ToString(), PurchaseDate = now, Sku = skuInput.Sku, ProductType = "ENTITLED" };
                lock (m_receipts)
                {
                    m_receipts.Add(response.PurchaseReceipt);
                }
            }
            Answer(m_purchaseListeners, listener => listener(response));
            return new RequestOutput { RequestId = requestId };
        }

        public RequestOutput GetPurchaseUpdates(ResetInput resetInput)
        {
            string requestId = Guid.NewGuid().ToString();
            List<PurchaseReceipt> receipts;
            lock (m_receipts)
            {
                receipts = new List<PurchaseReceipt>(m_receipts);
            }
            // The Reset argument is ignored: every receipt kept in memory by this process comes
            // back in one page, whereas the real store, with Reset false, gives only the updates
            // since its last call.
            GetPurchaseUpdatesResponse response = new GetPurchaseUpdatesResponse { RequestId = requestId, Status = "SUCCESSFUL", AmazonUserData = s_user, Receipts = receipts, HasMore = false };
            Answer(m_updatesListeners, listener => listener(response));
            return new RequestOutput { RequestId = requestId };
        }

        // The store answers later, on another thread, through every listener that was added.
        static void Answer<T>(List<T> listeners, Action<T> call)
        {
            T[] copy;
            lock (listeners)
            {
                copy = listeners.ToArray();
            }
            Task.Run(() =>
            {
                foreach (T listener in copy)
                {
                    call(listener);
                }
            });
        }
    }
}
