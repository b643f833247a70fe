/*
 * Checks two store rules directly: which status bit combinations count as owned or denied, and
 * that content encoded by the test server with a product key comes back intact through the
 * non-public ExtractFiles of GInAppProducts. The second test reaches private fields and methods by
 * reflection, after pointing the data folder at a temporary directory.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using GSystem;
using Server;
using Xunit;

namespace Tests
{
    // The rules My Games rests on: what a product's status bits grant, and how its content is decoded.
    public class StoreRulesTests
    {
        [Fact]
        public void StatusBitsGrantOwnershipOrDenyIt()
        {
            // 1 bought, 2 allowed, 4 denied: 2 always owns, 4 takes 1 away.
            Assert.Equal(new[] { 1, 2, 3, 6, 7 }, Enumerable.Range(0, 8).Where(GInAppProduct.IsStatusOwned));
            // 4 and 5 deny, while 6 and 7 don't, since bit 2 grants ownership.
            Assert.Equal(new[] { 4, 5 }, Enumerable.Range(0, 8).Where(GInAppProduct.IsStatusDenied));
        }

        [Fact]
        public void ContentEncodedWithTheProductKeyComesBackThroughExtractFiles()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            // %data% resolves to app_data beside the files folder, so the data file written under
            // root/app_data is what m_zipPath finds.
            Xamarin.Essentials.FileSystem.AppDataDirectory = Path.Combine(root, "files");
            string catalog = Path.Combine(VendorServer.Shared.CatalogDir, "travel_islands");
            GInAppProducts products = new GInAppProducts("google", "common", "art", null);
            T call<T>(string name, params object[] args) => (T)typeof(GInAppProducts).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(products, args);
            void set(string name, object value) => typeof(GInAppProducts).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(products, value);

            // Version 0 keeps the key's plain walk, later ones add 0x55 a step; a negative key wraps.
            foreach ((int data, string storeId, int version) in new[] { (90210, "com.example.travel", 2), (-7, "com.example.priced", 0) })
            {
                // m_key is set by hand, and GetKey derives from it the key that ExtractFiles
                // receives.
                GInAppProduct product = new GInAppProduct(products, "p", storeId) { m_key = data };
                string folder = Path.Combine(root, "app_data", "p" + version);
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, "data"), VendorServer.Encode(VendorServer.Shared.ProductZip("travel_islands"), VendorServer.ProductKey(data, storeId), version));
                set("m_zipPath", "%data%/p" + version + "/data");
                set("m_downloadVersion", version);
                // ExtractFiles must succeed into the folder that holds the data file.
                Assert.True(call<bool>("ExtractFiles", call<uint>("GetKey", product), "%data%/p" + version));
                // Every catalog file must come back byte for byte at the same relative path.
                foreach (string file in Directory.GetFiles(catalog, "*", SearchOption.AllDirectories))
                    Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(folder, Path.GetRelativePath(catalog, file))));
                // Afterwards the folder holds only Puzzles, so the data file is gone.
                Assert.Equal(new[] { "Puzzles" }, Directory.GetFileSystemEntries(folder).Select(Path.GetFileName));
            }
        }
    }
}
