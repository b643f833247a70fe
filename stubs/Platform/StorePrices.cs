// Helper for the store stand-ins (Plugin.InAppBilling, Amazon IAP): the prices on file in store-prices.txt.
using System;
using System.Collections.Generic;
using System.IO;

namespace Platform
{
    static class StorePrices
    {
        // Lines "storeId price"; the file sits next to this assembly.
        public static Dictionary<string, string> Read()
        {
            Dictionary<string, string> prices = new Dictionary<string, string>();
            string path = Path.Combine(Path.GetDirectoryName(typeof(StorePrices).Assembly.Location), "store-prices.txt");
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 2)
                    {
                        prices[parts[0]] = parts[1].Trim();
                    }
                }
            }
            return prices;
        }
    }
}
