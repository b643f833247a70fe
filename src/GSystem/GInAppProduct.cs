/*
 * Holds one in-app product's catalog and purchase data, and moves it to and from a GConfig section
 * under fixed tag names. LoadFromConfig succeeds only when description, name and storeId are
 * present. m_status is a bit set that IsStatusOwned and IsStatusDenied decode.
 */
using System;
using System.Text;

using GSystem;

namespace GSystem
{
    public class GInAppProduct
    {
        public static readonly int STATUS_OWNED = (int)GInAppStatus.Owned;
        public static readonly int STATUS_INTRIAL = (int)GInAppStatus.Allow;
        public static readonly int STATUS_INQUEUE = (int)GInAppStatus.Deny;

        public string m_pDescription;
        public string m_pProductId;     /* The PrireTor product id, if null then no id, just a store id */
        public string m_pStoreId;       /* Product id in the purchase stream domain */
        public string m_pName;
        public string m_pUrl;           /* URL for download */
        public int m_datePublished;
        public int m_cost;              /* In cents in us, 99 => dollar 99 */
        public int m_minVersion;
        public int m_status;
        public bool m_downloaded;       /* True if files are downloaded to store */
        public string m_localizedPrice; /* Region specific price string */
        public string m_storeToken;     /* return data for purchased item, can be null */
        public long m_lastUsed;         /* UTC time last used by user */
        public int m_key;               /* Obfuscation number key used in decrypting URL */

        public GInAppProduct()
        {
            m_pDescription = null;
            m_pProductId = null;
            m_pStoreId = null;
            m_pName = null;
            m_pUrl = null;
            m_datePublished = 0;
            m_cost = 0;
            m_minVersion = 0;
            m_status = 0;
            m_downloaded = false;
        }

        public GInAppProduct(GInAppProducts pProducts, string pProductId, string pStoreId) : this()
        {
            m_pProductId = pProductId;
            m_pStoreId = pStoreId;
        }

        /// <summary>
        /// Builds a product already marked as downloaded, with status 1, which IsStatusOwned counts
        /// as owned. Its store id is empty and its last use is set from DateTime.Now ticks.
        /// </summary>
        public GInAppProduct(string pDescription, string pProductId, string pName)
        {
            m_pDescription = pDescription;
            m_pProductId = pProductId;
            m_pStoreId = "";
            m_pName = pName;
            m_pUrl = null;
            m_datePublished = 0;
            m_cost = 0;
            m_minVersion = 0;
            m_status = 1;
            m_downloaded = true;
            m_lastUsed = DateTime.Now.Ticks;
        }
        public GResult LoadFromConfig(GConfig pConfig, string pRootFolder)
        {
            // The getters set their out values even on failure: a missing string stays null, and a
            // missing or unparsable number becomes 0. An empty tag gives an empty string, which
            // still passes the check below.
            pConfig.GetString("description", out m_pDescription);           
            pConfig.GetString("productId", out m_pProductId);
            pConfig.GetString("storeId", out m_pStoreId);
            pConfig.GetString("name", out m_pName);
            pConfig.GetString("url", out m_pUrl);
            pConfig.GetInt("date", out m_datePublished);
            pConfig.GetLong("lastUsed", out m_lastUsed);
            pConfig.GetInt("cost", out m_cost);
            pConfig.GetInt("minVersion", out m_minVersion);
            pConfig.GetInt("status", out m_status);
            pConfig.GetBool("downloaded", out m_downloaded);
            pConfig.GetInt("key", out m_key);
            if (m_pDescription != null && m_pName != null && m_pStoreId!=null)
                return (GResult.Ok);
            else
                return (GResult.Fail);
        }

        public void SetLastUsed()
        {
            m_lastUsed = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Writes only non-null values; SaveToConfig uses it for url.
        /// </summary>
        void WriteString(GConfig pConfig, string pTag, string pString)
        {
            if (pString != null)
                pConfig.WriteString(pTag, pString);
        }

        public void SaveToConfig(GConfig pConfig)
        {
            // Writes use add false, so an existing tag's value is replaced rather than a second
            // tag appended. A null productId or url is skipped, leaving any earlier value.
            pConfig.WriteString("description", m_pDescription);
            if (m_pProductId != null)
                pConfig.WriteString("productId", m_pProductId);
            pConfig.WriteString("storeId", m_pStoreId);
            pConfig.WriteString("name", m_pName);
            pConfig.WriteInt("cost", m_cost);
            pConfig.WriteInt("minVersion", m_minVersion);
            pConfig.WriteInt("status", m_status);
            pConfig.WriteBool("downloaded", m_downloaded);
            pConfig.WriteInt("key", m_key);
            WriteString(pConfig, "url", m_pUrl);
            pConfig.WriteInt("date", m_datePublished);
            pConfig.WriteLong("lastUsed", m_lastUsed);
        }

        /// <summary>
        /// Owned when the bit of value 2 is set, or when the bit of value 1 is set without the bit
        /// of value 4. For example, 1 and 6 are owned, but 5 is not.
        /// </summary>
        public static bool IsStatusOwned(int status)
        {
            /* APK and store entitlements return differently that one is purchased */
            return ((status & 2)!=0 || ((status & 1)!=0 && (status & 4)==0));
        }

        public static bool IsStatusDenied(int status)
        {
            // Denied needs the bit of value 4 with the bit of value 2 clear. So 4 and 5 are
            // denied, 6 is not, and 0 is neither owned nor denied.
            return ((status & 2)==0 && (status & 4)!=0);
        }

        public bool IsOwned()
        {
            return IsStatusOwned(m_status);
        }
        public bool IsDenied()
        {
            return IsStatusDenied(m_status);
        }
    }
}
