using System.IO;
using GSystem;
using Xunit;

namespace Tests
{
    public class GXmlTests
    {
        // A value with every character the writer turns into an entity reads back as it was, as text and as an attribute.
        [Fact]
        public void EntitiesReadBackAsTheCharactersTheyStandFor()
        {
            Xamarin.Essentials.FileSystem.AppDataDirectory = Path.Combine(Directory.CreateTempSubdirectory().FullName, "files");
            string value = "O'Neil & \"Tom\" <x> &#65;";
            GXml xml = new GXml();
            xml.GetRoot(out GXmlNode root);
            root.AddTag("Name", value);
            root.SetAttribute("Who", value);
            Assert.Equal(GResult.Ok, xml.SaveToFile("%data%/entities.xml"));

            GXml read = new GXml();
            Assert.Equal(GResult.Ok, read.LoadFromFile("%data%/entities.xml"));
            read.GetRoot(out GXmlNode readRoot);
            readRoot.GetTagString("Name", out string name);
            Assert.Equal(value, name);
            readRoot.GetAttribute("Who", out string who);
            Assert.Equal(value, who);
        }

        // A DOCTYPE and a comment are skipped, and what follows them is read.
        [Fact]
        public void DoctypeAndCommentsAreSkipped()
        {
            GXml xml = new GXml();
            Assert.Equal(GResult.Ok, xml.LoadFromStream(new GStream("<!DOCTYPE Root><Root><!-- the player --><Name>Ann</Name></Root>")));
            xml.GetRoot(out GXmlNode root);
            root.GetTagString("Name", out string name);
            Assert.Equal("Ann", name);
        }
    }
}
