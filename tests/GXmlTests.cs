using System.IO;
using GSystem;
using Xunit;

namespace Tests
{
    public class GXmlTests
    {
        // A value with every character the writer turns into an entity reads back as it was.
        [Fact]
        public void EntitiesReadBackAsTheCharactersTheyStandFor()
        {
            Xamarin.Essentials.FileSystem.AppDataDirectory = Path.Combine(Directory.CreateTempSubdirectory().FullName, "files");
            string value = "O'Neil & \"Tom\" <x> &#65;";
            GXml xml = new GXml();
            xml.GetRoot(out GXmlNode root);
            root.AddTag("Name", value);
            Assert.Equal(GResult.Ok, xml.SaveToFile("%data%/entities.xml"));

            GXml read = new GXml();
            Assert.Equal(GResult.Ok, read.LoadFromFile("%data%/entities.xml"));
            read.GetRoot(out GXmlNode readRoot);
            readRoot.GetTagString("Name", out string name);
            Assert.Equal(value, name);
        }
    }
}
