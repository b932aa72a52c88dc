/*
 * Config through the IniFile replacement: the defaults of a missing, empty or unreadable key, and
 * a Write + Save + LoadFile round trip of string, int, float, ulong and bool values.
 */
using System.IO;
using AllaVia.Utils;
using Xunit;

namespace AllaVia.Tests
{
    /// <summary>
    /// Checks Config's typed reads against a missing key and against values that are written, saved
    /// to Config.ini and loaded again. Values are written as strings and parsed by the type of the
    /// default passed to Read. A value that is empty or fails to parse gives that default.
    /// </summary>
    public class ConfigTests
    {
        [Fact]
        public void ReadsFallBackToDefaultsAndWrittenValuesSurviveSaveAndLoad()
        {
            Harness.Start();
            Assert.Equal(7, Config.Read(7, "Missing", "ConfigTests"));
            Assert.Equal(1.5f, Config.Read(1.5f, "Missing", "ConfigTests"));
            Assert.Equal(9UL, Config.Read(9UL, "Missing", "ConfigTests"));
            Assert.True(Config.Read(true, "Missing", "ConfigTests"));
            Assert.Equal("dflt", Config.Read("dflt", "Missing", "ConfigTests"));
            // Without a default, a missing key reads as null.
            Assert.Null(Config.Read("Missing", "ConfigTests"));

            Config.Write("Empty", "", "ConfigTests");
            Config.Write("Text", "a = b", "ConfigTests");
            // A value stored with CRLF reads back with "\n" only.
            Config.Write("Lines", "nightbot\r\nstreamelements", "ConfigTests");
            Config.Write("Int", "-42", "ConfigTests");
            Config.Write("Float", "2.25", "ConfigTests");
            Config.Write("ULong", "910000000000000001", "ConfigTests");
            Config.Write("Bool", "TRUE", "ConfigTests");
            Config.Write("Bad", "many", "ConfigTests");
            // Writing a key again replaces its value, so Int reads 43.
            Config.Write("Int", "43", "ConfigTests");
            Config.Save();
            // LoadFile reads text added straight to the file, and the comment line survives the
            // next Save.
            File.AppendAllText(Harness.Root + "Config.ini", "; kept\n[ConfigTests2]\nInt=5\n");
            Config.LoadFile();

            Assert.Equal("dflt", Config.Read("dflt", "Empty", "ConfigTests"));
            Assert.Equal("a = b", Config.Read("", "Text", "ConfigTests"));
            Assert.Equal("nightbot\nstreamelements", Config.Read("", "Lines", "ConfigTests"));
            Assert.Equal(43, Config.Read(0, "Int", "ConfigTests"));
            Assert.Equal(5, Config.Read(0, "Int", "ConfigTests2"));
            Assert.Equal(2.25f, Config.Read(0f, "Float", "ConfigTests"));
            Assert.Equal(910000000000000001UL, Config.Read(0UL, "ULong", "ConfigTests"));
            Assert.True(Config.Read(false, "Bool", "ConfigTests"));
            Assert.Equal(3, Config.Read(3, "Bad", "ConfigTests"));
            Assert.False(Config.Read(false, "Bad", "ConfigTests"));
            // Settings written before this test stay in place through the Save and LoadFile round
            // trip.
            Assert.Equal(Harness.WebPort, Config.Read(0, "Port", "WebServer"));
            Config.Save();
            Assert.Contains("; kept", File.ReadAllText(Harness.Root + "Config.ini"));
        }
    }
}
