/*
 * Serves the game's in-app product list and purchases from the Amazon store, and registers this
 * class as the Xamarin.Forms dependency for GInAppProducts. UpdateProducts rebuilds m_products as
 * a fixed catalogue with a parallel SKU list, then awaits AmazonIAP.GetProducts through the
 * GInAppProductIapV2 wrapper made in the constructor. Purchase awaits AmazonIAP.Purchase and maps
 * the store's status string onto GInAppErrors before reporting to the advise. m_bUpdateProducts is
 * set before the product query is awaited and cleared after it returns.
 */
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using com.amazon.device.iap.cpt;
using System.Threading.Tasks;
using System.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(GSystem.GInAppProducts))]

namespace GSystem
{
    public partial class GInAppProducts
    {
        public GInAppProducts()
        {
            this.iapProduct = new GInAppProductIapV2();
        }

        public List<GInAppProduct> Products => this.m_products;

        public bool IsUpdateProductsStarted => this.m_bUpdateProducts;

        /// <summary>
        /// Reported as true without asking the store.
        /// </summary>
        public bool CanMakePurchases => true;

        public async Task<bool> UpdateProducts(IGInAppProductsAdvise advise)
        {
            this.m_advise = advise;

            List<string> ids = new List<string>();

            this.m_products = new List<GInAppProduct>();

            // Each product's second argument is ids.Count() taken before its SKU is appended,
            // which is the SKU's index in ids: product "1" gets "0" for purple_orange_pack, "2"
            // gets "1", and "199" gets "6" for any_all_12_pack.
            this.m_products.Add(new GInAppProduct(this, "1", ids.Count().ToString()));
            ids.Add("purple_orange_pack");

            this.m_products.Add(new GInAppProduct(this, "2", ids.Count().ToString()));
            ids.Add("purple_orange_2_pack");

            this.m_products.Add(new GInAppProduct(this, "192", ids.Count().ToString()));
            ids.Add("any_all_save_pack");

            this.m_products.Add(new GInAppProduct(this, "194", ids.Count().ToString()));
            ids.Add("any_all_75_pack");

            this.m_products.Add(new GInAppProduct(this, "195", ids.Count().ToString()));
            ids.Add("any_all_60_pack");

            this.m_products.Add(new GInAppProduct(this, "196", ids.Count().ToString()));
            ids.Add("any_all_36_pack");

            this.m_products.Add(new GInAppProduct(this, "199", ids.Count().ToString()));
            ids.Add("any_all_12_pack");

            this.m_bUpdateProducts = true;

            // GetProducts returns null if the store has not answered within its 30-second limit.
            Dictionary<string, ProductData> list = await this.iapProduct.amazonIap.GetProducts(ids);

            // Builds a text block of seven labelled lines per returned product, with the blocks
            // joined by a newline.
            string str = "";
            foreach (KeyValuePair<string, ProductData> entry in list)
            {
                ProductData product = entry.Value;

                if (str.Length > 0)
                {
                    str = str + "\n";
                }

                str = str + "Sku: " + product.Sku;
                str = str + "\nType: " + product.ProductType;
                str = str + "\nTitle: " + product.Title;
                str = str + "\nDescription: " + product.Description;
                str = str + "\nPrice: " + product.Price;
                str = str + "\nPrice Localized " + product.PriceLocalized;
                str = str + "\nSmall Icon Url: " + product.SmallIconUrl;
            }

            this.m_bUpdateProducts = false;

            return true;
        }

        public async Task<bool> Purchase(bool allContent, string payload, IGInAppProductsAdvise advise)
        {
            // The payload string is sent to the store as the SKU to buy.
            AmazonIAP.PurchaseData result = await this.iapProduct.amazonIap.Purchase(payload);

            // Any status string other than the four cases below leaves result at None, the same
            // value as success.
            this.result = GInAppErrors.None;
            switch (result.Status)
            {
                case "SUCCESSFUL":
                    this.result = GInAppErrors.None;
                    break;

                case "FAILED":
                    this.result = GInAppErrors.GeneralError;
                    break;

                case "ALREADY_PURCHASED":
                    this.result = GInAppErrors.AlreadyOwned;
                    break;

                case "INVALID_SKU":
                    this.result = GInAppErrors.InvalidProduct;
                    break;
            }

            // Reports a new GInAppProduct "1" with index "0", whatever payload was bought.
            advise.PurchaseComplete(new GInAppProduct(this, "1", "0"), this.result);

            return true;
        }

        public async Task ProcessPastPurchases()
        {
        }

        List<GInAppProduct> m_products;
        bool m_bUpdateProducts;
        IGInAppProductsAdvise m_advise;
        GInAppErrors result = GInAppErrors.None;
        GInAppProductIapV2 iapProduct;
    }
}
