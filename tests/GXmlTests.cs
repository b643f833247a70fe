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

        static string DataPath(string name)
        {
            Xamarin.Essentials.FileSystem.AppDataDirectory = Path.Combine(Directory.CreateTempSubdirectory().FullName, "files");
            GSystem.GSystem.GetAbsolutePath("%data%/" + name, out string path, true);
            return path;
        }

        // A saved puzzle state drops its old board: the deleted section stays deleted after a plain
        // Save, and a config moved into a section walks on to the next one with that tag.
        [Fact]
        public void DeletedSectionIsSavedAndASectionWalkMovesOn()
        {
            DataPath("state.xml");
            GConfig.CreateConfig("%data%/state.xml", out GConfig c, false);
            c.CreateSection("Board", out _);
            c.CreateSection("Item", out GConfig item1);
            item1.WriteInt("v", 1);
            c.CreateSection("Item", out GConfig item2);
            item2.WriteInt("v", 2);
            c.Save();

            GConfig.CreateConfig("%data%/state.xml", out c, true);
            Assert.Equal(GResult.Ok, c.DeleteSection("Board"));
            c.Save();
            GConfig.CreateConfig("%data%/state.xml", out c, true);
            Assert.NotEqual(GResult.Ok, c.GetSection("Board", out _, null, false));

            c.GetSection("Item", null, false);
            Assert.Equal(GResult.Ok, c.NextSection());
            c.GetInt("v", out int v);
            Assert.Equal(2, v);
        }

        // PutByte writes the byte itself, and an encrypted save that cannot write its file fails.
        [Fact]
        public void StreamWritesBytesAndReportsAFailedEncryptedSave()
        {
            string path = DataPath("byte.txt");
            GStream.CreateStreamFromFile("%data%/byte.txt", "w", out GStream s);
            s.PutByte(65);
            s.Close();
            Assert.Equal("A", File.ReadAllText(path));

            Directory.CreateDirectory(path + ".dir");
            GStream.CreateStreamFromFile("%data%/byte.txt.dir", "w", out GStream e, true);
            e.WriteString("<a/>");
            Assert.Equal(GResult.Fail, e.Close());
        }

        // An attribute set again takes the new value in place and is written once.
        [Fact]
        public void AttributeSetTwiceIsWrittenOnce()
        {
            string path = DataPath("attr.xml");
            GXml xml = new GXml();
            xml.GetRoot(out GXmlNode root);
            root.SetAttribute("name", "a");
            root.SetAttribute("name", "b");
            xml.SaveToFile("%data%/attr.xml");
            Assert.Contains("<Root name=\"b\">", File.ReadAllText(path));
        }
    }
}
