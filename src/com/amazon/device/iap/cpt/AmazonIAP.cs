/*
 * Turns the Amazon IAP v2 plugin's listener-based requests into awaitable calls. The constructor
 * registers three listeners on the plugin's shared instance. Each public method clears its result
 * field, sends its request, then sleep-polls every 100 ms on a thread-pool task until the matching
 * listener stores an answer in that field. Answers are matched by kind of request, not by the
 * returned request id. GetProducts stops waiting after k_timeout and returns null if nothing
 * arrived, while Purchase and GetPurchaseUpdates keep polling until their listener answers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace com.amazon.device.iap.cpt
{
    public class AmazonIAP
    {
        /// <summary>
        /// 30 seconds in milliseconds; GetProducts turns it into ticks: 30,000 ms × 10,000 ticks
        /// per ms = 300,000,000 ticks.
        /// </summary>
        static readonly int k_timeout = 30 * 1000;

        /// <summary>
        /// Filled by getPurchaseResponseCallback from a PurchaseResponse; the receipt fields stay
        /// null when the response carries no receipt.
        /// </summary>
        public class PurchaseData
        {
            string status;
            public string Status
            {
                get { return status; }
                set { status = value; }
            }

            string requestId;
            public string RequestId
            {
                get { return requestId; }
                set { requestId = value; }
            }

            string userId;
            public string UserId
            {
                get { return userId; }
                set { userId = value; }
            }

            string marketplace;
            public string Marketplace
            {
                get { return marketplace; }
                set { marketplace = value; }
            }

            string receiptId;
            public string ReceiptId
            {
                get { return receiptId; }
                set { receiptId = value; }
            }

            long cancelDate;
            public long CancelDate
            {
                get { return cancelDate; }
                set { cancelDate = value; }
            }

            long purchaseDate;
            public long PurchaseDate
            {
                get { return purchaseDate; }
                set { purchaseDate = value; }
            }

            string productType;
            public string ProductType
            {
                get { return productType; }
                set { productType = value; }
            }

            string sku;
            public string Sku
            {
                get { return sku; }
                set { sku = value; }
            }
        }

        /// <summary>
        /// Filled by getPurchaseUpdatesResponseCallback with the request id, user data, receipts,
        /// status and HasMore of one GetPurchaseUpdatesResponse.
        /// </summary>
        public class PurchaseUpdatesData
        {
            string requestId;
            public string RequestId
            {
                get { return requestId; }
                set { requestId = value; }
            }

            string userId;
            public string UserId
            {
                get { return userId; }
                set { userId = value; }
            }

            string marketplace;
            public string Marketplace
            {
                get { return marketplace; }
                set { marketplace = value; }
            }

            List<PurchaseReceipt> receipts;
            public List<PurchaseReceipt> Receipts
            {
                get { return receipts; }
                set { receipts = value; }
            }

            string status;
            public string Status
            {
                get { return status; }
                set { status = value; }
            }

            bool hasMore;
            public bool HasMore
            {
                get { return hasMore; }
                set { hasMore = value; }
            }
        }

        /// <summary>
        /// Results reach this object only through the three listeners registered here on
        /// AmazonIapV2Impl.Instance, so the await methods depend on this constructor having run.
        /// </summary>
        public AmazonIAP()
        {
            this.amazonIapV2 = AmazonIapV2Impl.Instance;

            amazonIapV2.AddGetProductDataResponseListener(this.getProductDataResponseCallback);
            amazonIapV2.AddPurchaseResponseListener(this.getPurchaseResponseCallback);
            amazonIapV2.AddGetPurchaseUpdatesResponseListener(this.getPurchaseUpdatesResponseCallback);
        }

        public async Task<Dictionary<string, ProductData> > GetProducts(List<string> skus)
        {
            IAmazonIapV2 iap = AmazonIapV2Impl.Instance;

            // Cleared before the request so the wait below ends on this call's answer, not on a
            // previous one.
            this.m_productData = null;

            SkusInput skusInput = new SkusInput();
            skusInput.Skus = skus;
            RequestOutput requestOutput = iap.GetProductData(skusInput);

            string requestId = requestOutput.RequestId;

            // The polling runs on a thread-pool task so the awaiting caller's thread stays free
            // while the listener is awaited.
            Task myTask = Task.Run(() =>
            {
                long expire = DateTime.Now.Ticks + AmazonIAP.k_timeout * TimeSpan.TicksPerMillisecond;
                // Stops when the listener has stored the product map or the deadline passes; on
                // timeout the field is still null and null is returned.
                while ((this.m_productData == null) && (DateTime.Now.Ticks < expire))
                {
                    System.Threading.Thread.Sleep(100);
                }
            });

            await myTask;

            return this.m_productData;
        }

        void getProductDataResponseCallback(GetProductDataResponse args)
        {
            Dictionary<string, ProductData> productData = args.ProductDataMap;
            // Storing the map ends GetProducts' polling loop.
            this.m_productData = productData;
        }

        public async Task<PurchaseData> Purchase(string sku)
        {
            // Cleared first, like m_productData in GetProducts, so only this purchase's response
            // ends the wait.
            this.m_purchaseData = null;

            IAmazonIapV2 iap = AmazonIapV2Impl.Instance;

            SkuInput skuInput = new SkuInput();
            skuInput.Sku = sku;

            RequestOutput requestOutput = iap.Purchase(skuInput);

            string requestId = requestOutput.RequestId;

            Task myTask = Task.Run(() =>
            {
                long expire = DateTime.Now.Ticks + AmazonIAP.k_timeout;
                // Polls every 100 ms until getPurchaseResponseCallback publishes a PurchaseData.
                while (this.m_purchaseData == null)
                {
                    System.Threading.Thread.Sleep(100);
                }
            });

            await myTask;

            return this.m_purchaseData;
        }

        void getPurchaseResponseCallback(PurchaseResponse args)
        {
            // The object is filled completely before it is stored in m_purchaseData at the end,
            // because Purchase returns it as soon as that field is non-null.
            PurchaseData purchaseData = new PurchaseData();

            purchaseData.Status = args.Status;
            purchaseData.RequestId = args.RequestId;

            purchaseData.UserId = args.AmazonUserData.UserId;
            purchaseData.Marketplace = args.AmazonUserData.Marketplace;

            // Without a receipt, ReceiptId, Sku and ProductType keep their null defaults.
            if (args.PurchaseReceipt != null)
            {
                purchaseData.ReceiptId = args.PurchaseReceipt.ReceiptId;
                long cancelDate = args.PurchaseReceipt.CancelDate;
                long purchaseDate = args.PurchaseReceipt.PurchaseDate;
                purchaseData.Sku = args.PurchaseReceipt.Sku;
                purchaseData.ProductType = args.PurchaseReceipt.ProductType;
            }

            this.m_purchaseData = purchaseData;
        }

        public async Task<PurchaseUpdatesData> GetPurchaseUpdates(bool reset)
        {
            // Cleared first so the loop below waits for the answer to this request.
            this.m_purchaseUpdatesData = null;

            IAmazonIapV2 iap = AmazonIapV2Impl.Instance;

            ResetInput resetInput = new ResetInput();
            // The caller's reset flag goes to the plugin unchanged.
            resetInput.Reset = reset;

            RequestOutput requestOutput = iap.GetPurchaseUpdates(resetInput);

            string requestId = requestOutput.RequestId;

            Task myTask = Task.Run(() =>
            {
                long expire = DateTime.Now.Ticks + AmazonIAP.k_timeout;
                while (this.m_purchaseUpdatesData == null)
                {
                    System.Threading.Thread.Sleep(100);
                }
            });

            await myTask;

            return this.m_purchaseUpdatesData; ;
        }

        void getPurchaseUpdatesResponseCallback(GetPurchaseUpdatesResponse args)
        {
            PurchaseUpdatesData purchaseUpdatesData = new PurchaseUpdatesData();

            purchaseUpdatesData.RequestId = args.RequestId;

            purchaseUpdatesData.UserId = args.AmazonUserData.UserId;
            purchaseUpdatesData.Marketplace = args.AmazonUserData.Marketplace;

            purchaseUpdatesData.Receipts = args.Receipts;
            purchaseUpdatesData.Status = args.Status;
            purchaseUpdatesData.HasMore = args.HasMore;

            // Set last, after every field is copied, since GetPurchaseUpdates returns the object
            // once this field is non-null.
            this.m_purchaseUpdatesData = purchaseUpdatesData;
        }

        /// <summary>
        /// amazonIapV2 holds the singleton the listeners were added to; the other three fields are
        /// one result slot per request kind, each cleared by its request method and set by its
        /// listener.
        /// </summary>
        IAmazonIapV2 amazonIapV2;
        Dictionary<string, ProductData> m_productData;
        PurchaseData m_purchaseData;
        PurchaseUpdatesData m_purchaseUpdatesData;
    }
}
