/*
 * Keeps a list of purchasable products and keeps it in step with a web service, the platform
 * in-app billing store and a local XML file. UpdateProducts starts a chain of steps. The product
 * list arrives through the GInet callbacks and DownloadEnd routes it by request id: the list is
 * merged, saved and priced from the store, then promotions are fetched and missing icons are
 * downloaded one at a time until UpdateProductsComplete is raised. Load must run first, because it
 * creates the config that Save writes to. Purchases, product archive downloads and extraction
 * report back through the IGInAppProductsAdvise object given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;


using Plugin.InAppBilling;
using GApp;

namespace GSystem
{
    public partial class GInAppProducts : List<GInAppProduct>, IGInetAdvise
    {
        private string m_pProductFolder;
        private GInAppProduct m_pDownloadProduct;
        private GInAppProduct m_pDownloadIcon;
        /// <summary>
        /// Index into this list of the product whose icon is downloading; -1 after a reset means
        /// the next scan starts at index 0.
        /// </summary>
        private int m_downloadIconIdx;
        private IGInAppProductsAdvise m_pAdvise;
        /// <summary>
        /// Local file that receives a downloaded product archive; ExtractFiles reads it and Cleanup
        /// deletes it.
        /// </summary>
        private string m_zipPath;
        /// <summary>
        /// Where the current icon is being written, kept so that a failed icon download can delete
        /// its partial file.
        /// </summary>
        private string m_iconPath;
        /// <summary>
        /// Config opened by Load from InAppProducts.xml; while it is null, Save does nothing.
        /// </summary>
        private GConfig m_pConfig;
        private string m_pBaseUrl;
        private string m_pMarket;
        private string m_pType;
        private string m_pMarketLocation;
        private string m_pEmail;
        /// <summary>
        /// Set by UpdateProducts so that the later GetInAppProducts call also marks products the
        /// store reports as bought as owned.
        /// </summary>
        private bool m_updatePurchases;
        /// <summary>
        /// Version sent with the last archive request; ExtractFiles changes how its running key
        /// advances when this is above zero.
        /// </summary>
        private int m_downloadVersion;

        /// <summary>
        /// Slots for long-lived GInet connections; Count only sizes m_pConnections, so requests on
        /// different slots can run at the same time.
        /// </summary>
        private enum InAppConnection
        {
            Product = 0,
            Icon,
            Log,
            Promotions,
            Count
        }
        /// <summary>
        /// One lazily created GInet per InAppConnection slot, reused by SendRequest.
        /// </summary>
        GInet[] m_pConnections = new GInet[(int)GInAppProducts.InAppConnection.Count];

        /// <summary>
        /// Id given to each request and handed back to DownloadEnd and DownloadQueryAbort, which
        /// pick the handler from it; Log has no handler there, so its replies are ignored.
        /// </summary>
        private enum InAppDownloadId
        {
            Product = 1,
            Products,
            Icon,
            Promotions,
            Log

        }
        public enum CompareType
        {
            NewestFirst,
            OldestFirst,
            Alphabetical

        }

        /// <summary>
        /// Only stores the market settings and the advise target; Load must be called before
        /// products exist or can be saved.
        /// </summary>
        public GInAppProducts(string pMarket, string pMarketLocation, string pType, IGInAppProductsAdvise pAdvise)
        {
            m_downloadIconIdx = 0;

            m_pProductFolder = null;
            m_pDownloadProduct = null;
            m_pDownloadIcon = null;

            m_pAdvise = pAdvise;

            m_pBaseUrl = GSystem.szBaseUrl;

            m_pMarket = pMarket;
            m_pMarketLocation = pMarketLocation;
            m_pType = pType;


            m_pConfig = null;

            m_zipPath = null;
            m_iconPath = null;
        }

        /// <summary>
        /// Empties the list, drops the config and tears down every open connection, while the
        /// advise target is kept.
        /// </summary>
        void ClearData()
        {
            Clear();
            m_pProductFolder = null;
            m_pDownloadProduct = null;
            m_pDownloadIcon = null;

            m_pConfig = null;
            
            // Each live connection is detached from this object, aborted and disposed, and its
            // slot set to null so that SendRequest builds a new one.
            for (int i = 0; i < m_pConnections.Length; i++)
            {
                GInet pInet = m_pConnections[i];

                if (pInet != null)
                {
                    pInet.SetAdvise(null);
                    pInet.Abort();
                    pInet.Dispose();

                    m_pConnections[i] = null;
                }
            }

            m_zipPath = null;
        }

        ~GInAppProducts()
        {
            ClearData();
        }


        public static readonly int ProductVersion = 4;

        /// <summary>
        /// Sort settings are static, so every instance and every call to Compare shares them.
        /// </summary>
        static CompareType m_compareType = CompareType.NewestFirst;
        static string m_currentVersion = "";

        public static void SetCompareType(CompareType type, string currentVersion)
        {
            m_compareType = type;
            m_currentVersion = currentVersion;
        }

        /// <summary>
        /// Sorts owned products by recency and all others by publish date. If either product is
        /// owned, the one whose id equals m_currentVersion goes first, and otherwise the one with
        /// the larger m_lastUsed goes first. If neither is owned, the larger m_datePublished goes
        /// first: dates 100 and 200 give 200 - 100 = 100, so prod1 sorts after prod2.
        /// </summary>
        static int CompareDates(GInAppProduct prod1, GInAppProduct prod2)
        {
            int compare = 0;

            if (prod1.IsOwned() || prod2.IsOwned())
            {
                if (prod2.m_pProductId == m_currentVersion)
                {
                    compare = 1;
                }
                else if (prod1.m_pProductId == m_currentVersion)
                {
                    compare = -1;
                }
                else
                {
                    long diff = prod2.m_lastUsed - prod1.m_lastUsed;

                    if (diff < 0)
                    {
                        compare = -1;
                    }
                    else if (diff > 0)
                    {
                        compare = 1;
                    }
                    else
                    {
                        compare = 0;
                    }
                }
            }
            else
            {
                compare = (int)(prod2.m_datePublished - prod1.m_datePublished);
            }

            GSystem.GDebug(String.Format("{2}:{0},{1}", prod1.m_pName, prod2.m_pName, compare));

            return compare;
        }

        /// <summary>
        /// Comparison delegate for List.Sort; OldestFirst reuses CompareDates with the arguments
        /// swapped, which reverses every case.
        /// </summary>
        public static int Compare(GInAppProduct prod1, GInAppProduct prod2)
        {
            switch(m_compareType)
            {
                case CompareType.NewestFirst:
                    {
                        return CompareDates(prod1, prod2);
                    }

                case CompareType.OldestFirst:
                    {
                        return CompareDates(prod2, prod1);
                    }

                case CompareType.Alphabetical:
                    {
                        // Alphabetical order compares only the text after the last '-', so
                        // "Pack-Zebra" sorts by "Zebra"; a name without '-' is compared whole.
                        string[] parts1 = prod1.m_pName.Split('-');
                        string[] parts2 = prod2.m_pName.Split('-');

                        return GSystem.CompareStrings(parts1[parts1.Length - 1], parts2[parts2.Length - 1]);
                    }
            }

            return 0;
        }

        /// <summary>
        /// Builds the store ids worth asking the store for. Only products with a store id and a
        /// nonzero cost are listed. A free product is not queried and gets the label "FREE" when
        /// its store id is non-empty, or an empty label otherwise.
        /// </summary>
        List<string> GetProductList()
        {
            List<string> pList = new List<string>();

            foreach (GInAppProduct prod in this)
            {
                if (prod.m_pStoreId != null)
                {
                    if (prod.m_cost != 0)
                    {
                        pList.Add(prod.m_pStoreId);
                    }
                    else
                    {
                        if (prod.m_pStoreId.Length != 0)
                        {
                            prod.m_localizedPrice = "FREE";
                        }
                        else
                        {
                            prod.m_localizedPrice = "";
                        }
                    }
                }
            }

            return pList;
        }

        /// <summary>
        /// Fills in localized prices from the store and, when m_updatePurchases is set, marks
        /// bought products as owned and saves them. It returns false only when the billing service
        /// cannot be reached. Any exception is swallowed, so true is returned even after a failure
        /// midway, and the finally block disconnects on every path, including the early return.
        /// </summary>
        public async Task<bool> GetInAppProducts()
        {
            List<string> pList = GetProductList();


            // With no priced products, the store is never contacted and the method reports
            // success.
            if (pList.Count > 0)
            {

                var billing = CrossInAppBilling.Current;
                try
                {
                    IEnumerable<InAppBillingProduct> pProducts;
                    IEnumerable<InAppBillingPurchase> pPurchases;

                    //
                    // connect to the in app billing service and wait for a response
                    var connected = await billing.ConnectAsync(true);

                    if (!connected)
                    {
                        //we are offline or can't connect, don't try to purchase
                        return false;
                    }

                    pProducts = await billing.GetProductInfoAsync(Plugin.InAppBilling.ItemType.InAppPurchase, pList.ToArray());

                    if (pProducts != null)
                    {
                        foreach (InAppBillingProduct product in pProducts)
                        {
                            GInAppProduct p;

                            // Store results are matched back to local products by store id;
                            // unknown ids are skipped.
                            if ((p = FindProductByStoreId(product.ProductId)) != null) 
                            {
                                p.m_localizedPrice = product.LocalizedPrice;
                            }
                        }

                        if (m_updatePurchases)
                        {
                            pPurchases = await billing.GetPurchasesAsync(Plugin.InAppBilling.ItemType.InAppPurchase);

                            if(pPurchases != null)
                            {
                                foreach (InAppBillingPurchase purchase in pPurchases)
                                {
                                    GInAppProduct pProduct = FindProductByStoreId(purchase.ProductId);

                                    if(pProduct != null)
                                    {
                                        // Adds the owned bit without clearing other status bits,
                                        // and keeps the purchase token for this product.
                                        pProduct.m_status |= GInAppProduct.STATUS_OWNED;
                                        pProduct.m_storeToken = purchase.PurchaseToken;
                                    }
                                }
                                Save();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    await billing.DisconnectAsync();
                }
            }

            return true;
        }

        /// <summary>
        /// Runs one store purchase and converts the outcome to a GInAppErrors code. A state other
        /// than Purchased or Pending leaves the code as Unknown. Ownership is saved before
        /// FinalizePurchaseAsync runs, so if finalizing throws, the product stays owned on disk
        /// while the result becomes an exception code.
        /// </summary>
        public async Task<GInAppErrors> PurchaseItem(GInAppProduct product, string payload)
        {
            var billing = CrossInAppBilling.Current;
            GInAppErrors result = GInAppErrors.Unknown;

            try
            {
                var connected = await billing.ConnectAsync(true);

                if (!connected)
                {
                    return GInAppErrors.ServiceUnavailable;
                }

                //try to purchase an item
                var purchase = await billing.PurchaseAsync(product.m_pStoreId, Plugin.InAppBilling.ItemType.InAppPurchase, null, null);

                //possibility that a null came through.
                if (purchase == null)
                {
                    //did not purchase
                    result = GInAppErrors.NullReturned;
                }
                else if (purchase.State == Plugin.InAppBilling.PurchaseState.Purchased)
                {
                    //purchased!
                    product.m_status |= GInAppProduct.STATUS_OWNED;
                    product.m_storeToken = purchase.PurchaseToken;
                    product.SetLastUsed();

                    result = GInAppErrors.None;

                    Save();
                    await billing.FinalizePurchaseAsync(purchase.PurchaseToken);                    
                }
                else if(purchase.State == Plugin.InAppBilling.PurchaseState.Pending) 
                {
                    result = GInAppErrors.PaymentPending;
                }
            }
            catch(InAppBillingPurchaseException ex)
            {
                // Relies on the plugin's PurchaseError values matching GInAppErrors values one for
                // one.
                result = (GInAppErrors)ex.PurchaseError;
            }
            catch(Exception)
            {
                result = GInAppErrors.UnknownException;
            }

            //
            // Disconnect, it is okay if we never connected
            finally
            {
                await billing.DisconnectAsync();
            }

            return result;
        }

        /// <summary>
        /// The .data path is used as a folder: DownloadProduct deletes it and places the raw
        /// archive inside it as "data". For example, folder "/p" and id "a1" give "/p/a1.data" and
        /// "/p/a1.data/data".
        /// </summary>
        public string GetDataPath(GInAppProduct pProduct)
        {
            return (String.Format("{0}/{1}.data", m_pProductFolder, pProduct.m_pProductId));
        }

        public string GetIconPath(GInAppProduct pProduct)
        {
            return (String.Format("{0}/{1}.png", m_pProductFolder, pProduct.m_pProductId));
        }


        /// <summary>
        /// Reads every "products/product" section into a new GInAppProduct. A product whose own
        /// load fails is skipped silently, and the result only reflects whether the section was
        /// found.
        /// </summary>
        GResult LoadFromConfig(GConfig pConfig, string pRootFolder)
        {
            GConfig pConfigProduct;

            GResult result = pConfig.GetSection("products/product", out pConfigProduct, null, false, true);

            if (result == GResult.Ok)
            {
                do
                {
                    GInAppProduct pProduct = new GInAppProduct();

                    if (pProduct.LoadFromConfig(pConfigProduct, pRootFolder) == GResult.Ok)
                    {
                        Add(pProduct);
                    }
                }
                while (pConfigProduct.NextSection() == GResult.Ok);
            }

            return result;
        }

        /// <summary>
        /// Rewrites the "products" section from scratch, so removed products vanish from the file.
        /// Products with an empty store id are not written, and the file is saved even if the
        /// section could not be created.
        /// </summary>
        void SaveToConfig(GConfig pConfig)
        {
            pConfig.DeleteSection("products");

            GConfig pConfigProduct;

            if (pConfig.GetSection("products", out pConfigProduct, null, true, true) == GResult.Ok)
            {
                for (int i = 0; i < Count; i++)
                {
                    GInAppProduct pProduct = this[i];
                    GConfig pConfigUri;

                    if ((pProduct.m_pStoreId.Length > 0) && (pConfigProduct.CreateSection("product", out pConfigUri) == GResult.Ok))
                    {
                        pProduct.SaveToConfig(pConfigUri);
                    }
                }
            }
            pConfig.Save(null, false);
        }

        public void Save()
        {
            if (m_pConfig != null)
            {
                SaveToConfig(m_pConfig);
            }
        }


        /// <summary>
        /// Empties all state and aborts transfers before reading
        /// "&lt;pFolder&gt;/InAppProducts.xml". The opened config is kept in m_pConfig for later
        /// Save calls, and pFolder becomes the base for data and icon paths.
        /// </summary>
        public GResult Load(string pFolder)
        {
            GResult result = GResult.Fail;

            ClearData();

            m_pProductFolder = pFolder;

            string path;

            path = String.Format("{0}/InAppProducts.xml", pFolder);

            if ((result = GConfig.CreateConfig(path, out m_pConfig, false, false)) == GResult.Ok)
            {
                result = LoadFromConfig(m_pConfig, pFolder);
            }

            return result;
        }

        void SetDownloadProduct(GInAppProduct pProduct)
        {
            m_pDownloadProduct = pProduct;
        }

        /// <summary>
        /// Returns the list position of the first product with this id, or -1 when none matches.
        /// </summary>
        public int GetProductIndex(string pProductId, bool all)
        {
            int i;
            int index = 0;
            for (i = 0; i < Count; i++)
            {
                GInAppProduct pProduct = this[i];

                if (pProduct.m_pProductId == pProductId)
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        public GInAppProduct GetProduct(int idx)
        {
            if ((idx >= 0) && (idx < Count))
            {
                return this[idx];
            }
            return null;
        }

        /// <summary>
        /// Returns the idx-th product counted over all products, or over owned ones only. For
        /// example, with owned flags [no, yes, yes], all=false and idx=1 give the third product.
        /// </summary>
        public GInAppProduct GetProductFromIndex(int idx, bool all)
        {
            int i;
            int index = 0;
            for (i = 0; i < Count; i++)
            {
                GInAppProduct pProduct = this[i];

                if (all || pProduct.IsOwned())
                {
                    if (index == idx)
                    {
                        return pProduct;
                    }
                    index++;
                }
            }
            return null;
        }
        /// <summary>
        /// Every successful match also becomes m_pDownloadProduct, the product that product
        /// download progress and completion callbacks report.
        /// </summary>
        public GInAppProduct FindProduct(string pProductId)
        {
            for (int i = 0; i < Count; i++)
            {
                GInAppProduct pProduct = this[i];

                if (pProduct.m_pProductId == pProductId)
                {
                    SetDownloadProduct(pProduct);

                    return pProduct;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches with GSystem.CompareStrings returning 0, unlike FindProduct, which uses plain
        /// string equality on product ids.
        /// </summary>
        GInAppProduct FindProductByStoreId(string pStoreId)
        {
            for (int i = 0; i < Count; i++)
            {
                GInAppProduct pProduct = this[i];

                if (GSystem.CompareStrings(pProduct.m_pStoreId, pStoreId) == 0)
                {
                    return pProduct;
                }
            }
            return null;
        }
             


        /// <summary>
        /// Reuses the connection in the given slot and aborts whatever it was doing, so a new
        /// request cancels the one before it on the same slot. Product is shared by UpdateProducts
        /// and DownloadProduct, so these two cancel each other. The id decides which DownloadEnd
        /// branch handles the reply, and pDst is passed through as the destination for file
        /// downloads.
        /// </summary>
        GResult SendRequest(InAppConnection connection, int id, string pRequest, string pDst)
        {
            GInet pInet;
            GResult result;

            if ((pInet = m_pConnections[(int)connection]) != null)
            {
                pInet.Abort();
            }
            else
            {
                pInet = new GInet(this);
                m_pConnections[(int)connection] = pInet;
            }
            pInet.SetId(id);
            result = pInet.HttpCommand(pRequest, null, 0, pDst, null, null);

            return result;
        }

        /// <summary>
        /// Null or empty input is returned unchanged; for example, "abcdef" with 3 gives "abc".
        /// </summary>
        public static string Truncate(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// Reports a purchase to the service without waiting for the answer. Nothing is sent when
        /// no device id is available. A missing user id or email is sent as "*unknown*", and the
        /// user id is cut to 79 characters.
        /// </summary>
        public void LogProduct(string pProductId, string pUserId, string pEmail)
        {
            String deviceId;
            string market;

            market = m_pMarket;

            if ((deviceId = GApplication.GetDeviceId()) != null)
            {
                string request;

                request = String.Format("{0}/iap/iapcmd.aspx?command=updatePurchase&market={1}&productId={2}&deviceId={3}&userId={4}&email={5}", m_pBaseUrl, market, pProductId, deviceId, pUserId != null ? Truncate(pUserId,79) : "*unknown*", pEmail != null ? pEmail : "*unknown*");

                SendRequest(InAppConnection.Log, (int)InAppDownloadId.Log, request, null);
            }
        }

        /// <summary>
        /// Asks for this device's promotions; DownloadEndPromotions applies the reply. The email is
        /// the one last given to UpdateProducts.
        /// </summary>
        public void CheckPromotions()
        {
            String deviceId;

            if ((deviceId = GApplication.GetDeviceId()) != null)
            {
                string request;

                request = String.Format("{0}/iap/iapcmd.aspx?command=getPromotions&market={1}&deviceId={2}&email={3}", m_pBaseUrl, m_pMarket, deviceId, m_pEmail == null ? "*unknown*" : m_pEmail);

                SendRequest(GInAppProducts.InAppConnection.Promotions, (int)GInAppProducts.InAppDownloadId.Promotions, request, null);
            }
        }

        void SetAdvise(IGInAppProductsAdvise pAdvise)
        {
            m_pAdvise = pAdvise;
        }

        /// <summary>
        /// Aborts the Product slot, which also stops a product list refresh if one is running.
        /// </summary>
        public void CancelDownload()
        {
            GInet pInet;

            if ((pInet = m_pConnections[(int)InAppConnection.Product]) != null)
            {
                pInet.Abort();
            }
        }


        /// <summary>
        /// Starts downloading a product's archive into "&lt;data folder&gt;/data". Any old data
        /// folder is deleted first. It returns InvalidArg for an unknown id, and otherwise the
        /// result of starting the request, with completion arriving later in DownloadEndProduct.
        /// </summary>
        public GResult DownloadProduct(string product)
        {
            GResult result;
            GInAppProduct pProduct;

            if ((pProduct = FindProduct(product)) != null)
            {
                // Requests the lower of ProductVersion and the product's minVersion. For example,
                // minVersion 2 sends 2, and minVersion 9 sends 4.
                m_downloadVersion = GInAppProducts.ProductVersion < pProduct.m_minVersion ? GInAppProducts.ProductVersion : pProduct.m_minVersion;

                string request;

                
                request = String.Format("{0}/iap/iapcmd.aspx?command=downloadProductx&market={2}&productId={1}&version={3}", m_pBaseUrl, pProduct.m_pProductId, m_pMarketLocation, m_downloadVersion);

                string folder;

                 folder = GetDataPath(pProduct);

                GSystem.DeleteFolder(folder);

                m_zipPath = String.Format("{0}/data", folder);

                result = SendRequest(InAppConnection.Product, (int)InAppDownloadId.Product, request, m_zipPath);
            }
            else
            {
                result = GResult.InvalidArg;
            }
            return result;
        }

        /// <summary>
        /// Starts a full refresh. The flag and email are kept because the steps that use them run
        /// later, in DownloadEndProducts, GetInAppProducts and CheckPromotions. A null email keeps
        /// the previous one.
        /// </summary>
        public GResult UpdateProducts(bool updatePurchases, int test, string pEmail = null)
        {
            GResult result = GResult.Fail;

            m_updatePurchases = updatePurchases;

            if (pEmail != null)
            {
                m_pEmail = pEmail;
            }

            string request;

            request = String.Format("{0}/iap/iapcmd.aspx?command=getProducts&market=%{1}%&test={2}&type={3}", m_pBaseUrl, m_pMarket, test, m_pType);

            result = SendRequest(InAppConnection.Product, (int)InAppDownloadId.Products, request, null);

            return result;
        }

        /// <summary>
        /// async void, so callers cannot await it; the outcome arrives only through
        /// PurchaseComplete. Free products are marked owned locally without contacting the store.
        /// When the id is unknown, PurchaseComplete receives a null product with InvalidProduct.
        /// </summary>
        public async void Purchase(string pProductId)
        {
            GInAppProduct product;
            GInAppErrors result;

            if ((product = FindProduct(pProductId)) != null)
            {
                // The last-used time is updated before the purchase attempt, so it changes even if
                // the purchase fails.
                product.SetLastUsed();

                if(product.m_cost == 0)
                {
                    product.m_status |= GInAppProduct.STATUS_OWNED;
                    Save();

                    result = GInAppErrors.None;
                }
                else
                {
                    GInAppErrors rv;

                    rv = await PurchaseItem(product, "payload");
                    result = rv;
                }
            }
            else
            {
                result = GInAppErrors.InvalidProduct;
                GSystem.GDebug(String.Format("GInAppProducts::Purchase: '{0}' not found", pProductId));
            }

            if(m_pAdvise != null)
            {
                m_pAdvise.PurchaseComplete(product, result);
            }
        }

        /// <summary>
        /// Marks a product as owned by its store id, not its product id, saves, and returns it, or
        /// returns null when no product matches.
        /// </summary>
        public GInAppProduct PurchaseSucceeded(string pId)
        {
            for (int i = 0; i < Count; i++)
            {
                GInAppProduct pProduct = this[i];

                if (GSystem.CompareStrings(pId, pProduct.m_pStoreId) == 0)
                {
                    pProduct.m_status |= GInAppProduct.STATUS_OWNED;
                    Save();

                    return pProduct;
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes any leftover raw archive and forgets the download product; it runs after every
        /// product download ends, whether it succeeded or failed.
        /// </summary>
        void Cleanup()
        {
            if (m_zipPath != null)
            {
                GSystem.DeleteFile(m_zipPath);
                m_zipPath = null;
            }
            SetDownloadProduct(null);
        }

        const uint productKey = 0x55;
        /// <summary>
        /// Rewrites the raw archive to "&lt;m_zipPath&gt;.zip" one byte at a time, then extracts it
        /// into path, deleting the raw file and then the .zip. It returns false if a path cannot be
        /// resolved or the rewrite throws, and in that case the raw file is left for Cleanup.
        /// </summary>
        bool ExtractFiles(uint key, string path)
        {
            string decr = m_zipPath + ".zip";
            string localPath;

            if (GSystem.GetAbsolutePath(m_zipPath, out localPath, false) != GResult.Ok)
            {
                return false;
            }

            string localDecr;
            if (GSystem.GetAbsolutePath(decr, out localDecr, true) != GResult.Ok)
            {
                return false;
            }
            try
            {
                using (FileStream fileStrm = File.OpenRead(localPath))
                {
                    using (FileStream outStrm = File.OpenWrite(localDecr))
                    {
                        int data;
                        while ((data = fileStrm.ReadByte()) != -1)
                        {
                            // Each byte is XORed with the running key, and then the key advances
                            // as key * (key >> 4) in wrapping uint arithmetic. For example, key 32
                            // becomes 32 * 2 = 64, plus productKey (85) when the download version
                            // is above zero, giving 149.
                            data = (int)(data ^ key);
                            key = (key * (key >> 4));

                            if (m_downloadVersion > 0)
                            {
                                key += productKey;
                            }

                            outStrm.WriteByte((byte)(data & 0xFF));
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            File.Delete(localPath);

            bool ok = GSystem.ExtractFiles(decr, path);

            File.Delete(localDecr);

            return ok;
        }


        /// <summary>
        /// Seed for ExtractFiles: the product's m_key plus the char code of each store id
        /// character. For example, m_key 10 and store id "ab" give 10 + 97 + 98 = 205.
        /// </summary>
        uint GetKey(GInAppProduct pProduct)
        {
            uint key = (uint)pProduct.m_key;

            for (int i = 0; i < pProduct.m_pStoreId.Length; i++)
            {
                key += (char)(pProduct.m_pStoreId[i]);
            }
            return key;
        }
        /// <summary>
        /// Handles the end of an archive download. On success, it signals progress with the done
        /// flag, runs the byte rewrite and extraction on a pool thread, and reports Ok or Fail.
        /// Otherwise it reports the transfer result. Cleanup runs only after the awaited
        /// extraction, so m_zipPath stays valid while ExtractFiles uses it.
        /// </summary>
        async void DownloadEndProduct(GInet pInet, GResult result)
        {
            if ((result == GResult.Ok) && (m_zipPath != null))
            {
                string path;
                path = GetDataPath(m_pDownloadProduct);

                if (m_pAdvise != null)
                {
                    m_pAdvise.ProductDownloadProgress(this, m_pDownloadProduct, 0, 0, true);
                }

                bool ok = await Task.Run(() => { return (ExtractFiles(GetKey(m_pDownloadProduct), path)); });

                if (m_pAdvise != null)
                {
                    m_pAdvise.ProductDownloadComplete(this, m_pDownloadProduct, ok ? GResult.Ok : GResult.Fail);
                }
            }
            else
            {
                if (m_pAdvise != null)
                {
                    m_pAdvise.ProductDownloadComplete(this, m_pDownloadProduct, result);
                }
            }
            Cleanup();
        }

        /// <summary>
        /// Writes the product's icon to its icon path on the Icon slot; DownloadEndIcon continues
        /// the chain.
        /// </summary>
        void DownloadIcon(GInAppProduct pProduct)
        {
            string request;

            request = String.Format("{0}/iap/iapcmd.aspx?command=downloadIcon&market={2}&productId={1}", m_pBaseUrl, pProduct.m_pProductId, m_pMarketLocation);

            m_iconPath = GetIconPath(pProduct);
            
            SendRequest(InAppConnection.Icon, (int)InAppDownloadId.Icon, request, m_iconPath);
        }

        /// <summary>
        /// An icon counts as present only if it loads as an image. A file that exists but cannot be
        /// loaded is deleted, so the product's icon is fetched again.
        /// </summary>
        bool IsIconValid(string path)
        {
            if (GSystem.FileExists(path))
            {
                GImage img;

                if (GImage.CreateFromFile(path, out img) == GResult.Ok)
                {
                    img.Dispose();

                    return true;
                }
                GSystem.DeleteFile(path);
            }
            return false;
        }

        /// <summary>
        /// Downloads missing icons one after another: each call starts at most one download and
        /// returns, and DownloadEndIcon calls back with reset false to go on from the next index.
        /// For example, with three products where only index 1 lacks an icon, the reset scan starts
        /// index 1 and breaks; the follow-up call checks index 2, reaches the end and raises
        /// UpdateProductsComplete.
        /// </summary>
        void DownloadIcons(bool reset)
        {
            int i;

            if (reset)
            {
                m_downloadIconIdx = -1;
            }
            m_iconPath = null;

            for (i = m_downloadIconIdx + 1; i < Count; i++)
            {
                GInAppProduct pProduct = this[i];

                // Products without a product id or store id never get an icon request.
                if ((pProduct.m_pProductId != null) &&
                    (pProduct.m_pProductId.Length > 0) &&
                    (pProduct.m_pStoreId != null) &&
                    (pProduct.m_pStoreId.Length > 0) &&
                    !IsIconValid(GetIconPath(pProduct)))
                {
                    m_downloadIconIdx = i;                    
                    
                    DownloadIcon(pProduct);

                    break;
                }
            }

            // Reaching the end of the list means no download is pending, so the refresh is
            // reported complete.
            if ((i >= Count) && (m_pAdvise != null))
            {
                m_pAdvise.UpdateProductsComplete(this);
            }
        }

        /// <summary>
        /// A failed transfer deletes the partial file, but the chain continues either way, so one
        /// bad icon does not stop completion.
        /// </summary>
        void DownloadEndIcon(GInet pInet, GResult result)
        {
            if (result != GResult.Ok)
            {
                GSystem.DeleteFile(m_iconPath);
            }
            m_iconPath = null;

            DownloadIcons(false);
        }

        /// <summary>
        /// Status 1 queues the product and updates its last-used time, and status 2 marks a trial.
        /// Other values, a missing status (read as -1) or a missing product or device id leave the
        /// product unchanged.
        /// </summary>
        void ProcessPromotion(GConfig pPromotion)
        {
            String pProductId = null;
            String pDeviceId = null;
            int status;


            pPromotion.GetString("productId", out pProductId, null);
            pPromotion.GetString("deviceId", out pDeviceId, null);
            pPromotion.GetInt("status", out status, -1);

            if ((pProductId != null) && (pDeviceId != null) && (status >= 0))
            {
                GInAppProduct pProduct;

                if ((pProduct = FindProduct(pProductId)) != null)
                {
                    if (status == 1)
                    {
                        pProduct.m_status |= GInAppProduct.STATUS_INQUEUE;
                        pProduct.SetLastUsed();
                    }
                    else if (status == 2)
                    {
                        pProduct.m_status |= GInAppProduct.STATUS_INTRIAL;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when the reply parses as config. The queue and trial bits are cleared on every
        /// product before the promotions are applied, so a promotion missing from the reply lapses.
        /// The result is saved even when the reply has no promotions.
        /// </summary>
        void DownloadEndPromotions(GInet pInet, GResult result)
        {
            if (result == GResult.Ok)
            {
                string data;
                GConfig pConfig;

                data = pInet.GetResultAsString();                

                if ((pConfig = pInet.GetResultAsConfig()) != null)
                {
                    GConfig pConfigProduct;

                    for (int i = 0; i < Count; i++)
                    {
                        this[i].m_status &= ~(GInAppProduct.STATUS_INTRIAL | GInAppProduct.STATUS_INQUEUE);
                    }
                    if (pConfig.GetSection("promotions/promotion", out pConfigProduct) == GResult.Ok)
                    {
                        do
                        {
                            ProcessPromotion(pConfigProduct);
                        }
                        while (pConfigProduct.NextSection() == GResult.Ok);
                    }

                    Save();
                }
            }
        }

        /// <summary>
        /// Merges one product entry from the service. An entry missing any of the five strings or
        /// with a negative date is ignored. An existing product keeps its status, last-used time
        /// and price label and only has its catalogue fields replaced; an unknown id is appended as
        /// a new product.
        /// </summary>
        void UpdateProduct(GConfig pProductCfg)
        {
            String pProductId = null;
            String pStoreId = null;
            String pName = null;
            String pDescription = null;
            String pUrl = null;
            int cost = 0;
            int date = 0;
            int minVersion = 0;
            int key = 0;

            pProductCfg.GetString("productId", out pProductId, null);
            pProductCfg.GetString("storeId", out pStoreId, null);
            pProductCfg.GetString("name", out pName, null);
            pProductCfg.GetString("description", out pDescription, null);
            pProductCfg.GetString("url", out pUrl, null);

            pProductCfg.GetInt("cost", out cost);
            pProductCfg.GetInt("date", out date);
            pProductCfg.GetInt("minVersion", out minVersion);
            pProductCfg.GetInt("data", out key);

            if ((pProductId != null) && (pStoreId != null) && (pName != null) && (pDescription != null) && (pUrl != null) && (date >= 0))
            {

                GInAppProduct pProduct;

                if ((pProduct = FindProduct(pProductId)) != null)
                {
                    pProduct.m_pProductId = null;
                    pProduct.m_pStoreId = null;
                    pProduct.m_pName = null;
                    pProduct.m_pDescription = null;
                    pProduct.m_pUrl = null;
                }
                else
                {
                    pProduct = new GInAppProduct();
                    Add(pProduct);
                }

                pProduct.m_pProductId = pProductId;
                pProduct.m_pStoreId = pStoreId;
                pProduct.m_pName = pName;
                pProduct.m_pDescription = pDescription;
                pProduct.m_pUrl = pUrl;
                pProduct.m_cost = cost;                
                pProduct.m_datePublished = date;
                pProduct.m_minVersion = minVersion;
                pProduct.m_key = key;
            }
        }

        /// <summary>
        /// Handles the product list reply. Every product not owned is dropped first, walking
        /// backwards so RemoveAt does not skip items. The reply then re-adds or updates entries,
        /// which are saved and priced from the store. Promotions and the icon chain start even if
        /// the transfer failed, and the icon chain ends the refresh with UpdateProductsComplete.
        /// </summary>
        async void DownloadEndProducts(GInet pInet, GResult result)
        {
            if (result == GResult.Ok)
            {
                GConfig pConfig;

                pConfig = pInet.GetResultAsConfig();


                for (int i = Count - 1; i >= 0; i--)
                {
                    GInAppProduct pProduct = this[i];

                    if (!GInAppProduct.IsStatusOwned(pProduct.m_status))
                    {
                        RemoveAt(i);
                    }
                }

                if (pConfig != null)
                {
                    GConfig pConfigProduct;


                    if (pConfig.GetSection("products/product", out pConfigProduct, null, false, true) == GResult.Ok)
                    {
                        do
                        {
                            UpdateProduct(pConfigProduct);
                        }
                        while (pConfigProduct.NextSection() == GResult.Ok);
                    }

                    Save();

                    await GetInAppProducts();
                }
            }

            CheckPromotions();

            DownloadIcons(true);
        }
        /// <summary>
        /// Accepts the start of every request without checks.
        /// </summary>
        public GResult DownloadStart(GInet pInet, int id)
        {
            return GResult.Ok;
        }
        void DownloadProgress(GInet pInet, int bytesDownloaded)
        {
            if (m_pAdvise != null)
            {
                m_pAdvise.ProductDownloadProgress(this, m_pDownloadProduct, bytesDownloaded, 0, false);
            }
        }

        /// <summary>
        /// Forwards byte progress only for single-product archive downloads and returns Ok for
        /// every id.
        /// </summary>
        public GResult DownloadQueryAbort(GInet pInet, int id, int bytesDownloaded)
        {
            switch (id)
            {
                case (int)InAppDownloadId.Product:
                    {
                        DownloadProgress(pInet, bytesDownloaded);
                        break;
                    }
            }
            return GResult.Ok;
        }

        /// <summary>
        /// Routes each finished request to its handler by the id given in SendRequest; Log replies
        /// fall through and are ignored.
        /// </summary>
        public GResult DownloadEnd(GInet pInet, int id, GResult result, int bytesDownloaded)
        {
            switch (id)
            {
                case (int)InAppDownloadId.Product:
                    {
                        DownloadEndProduct(pInet, result);
                        break;
                    }

                case (int)InAppDownloadId.Products:
                    {
                        DownloadEndProducts(pInet, result);
                        break;
                    }

                case (int)InAppDownloadId.Icon:
                    {
                        DownloadEndIcon(pInet, result);
                        break;
                    }

                case (int)InAppDownloadId.Promotions:
                    {
                        DownloadEndPromotions(pInet, result);
                        break;
                    }
            }
            return GResult.Ok;
        }
    }
}
