/*
 * Tests INIFile against a temporary file whose name holds a fresh GUID, so each test gets its own
 * file, and xUnit calls Dispose after each test to delete it. They check that a missing file reads
 * as empty and that writes replace or add keys within the matching section.
 */
using System;
using System.IO;
using FastBoot;
using Xunit;

namespace FastBoot.Tests
{
    public class INIFileTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "FastBoot_" + Guid.NewGuid().ToString("N") + ".ini");

        public void Dispose()
        {
            // File.Delete raises no error when a test never created the file.
            File.Delete(path);
        }

        [Fact]
        public void MissingFileReadsEmptyAndWriteCreatesIt()
        {
            INIFile ini = new INIFile(path);
            Assert.Equal("", ini.Read("SYNC", "BiosSupport"));

            ini.Write("SYNC", "Status", "1");
            Assert.Equal(new[] { "[SYNC]", "Status=1" }, File.ReadAllLines(path));
        }

        [Fact]
        public void SwitchOnThenOffLeavesOneStatusAndOtherLines()
        {
            File.WriteAllLines(path, new[] { "[SYNC]", "BiosSupport=1", "", "[Other]", "Key=x" });
            INIFile ini = new INIFile(path);

            ini.Write("SYNC", "Status", "1");
            Assert.Equal("1", ini.Read("SYNC", "Status"));
            ini.Write("SYNC", "Status", "0");

            // Status went in after BiosSupport, the section's last entry, so before the blank
            // line; the second write replaced it in place.
            Assert.Equal(new[] { "[SYNC]", "BiosSupport=1", "Status=0", "", "[Other]", "Key=x" }, File.ReadAllLines(path));
        }

        [Fact]
        public void Go2BiosLandsInSyncIgnoringCaseAndLeavesOtherSection()
        {
            File.WriteAllLines(path, new[] { "[Other]", "Go2Bios=0", "[Sync]", "; comment", " biossupport = 1 " });
            INIFile ini = new INIFile(path);

            ini.Write("SYNC", "Go2Bios", "1");

            Assert.Equal("1", ini.Read("SYNC", "Go2Bios"));
            Assert.Equal("0", ini.Read("Other", "Go2Bios"));
            Assert.Equal("1", ini.Read("SYNC", "BiosSupport"));
            Assert.Equal("", ini.Read("Missing", "Go2Bios"));
            // "[Sync]" matched "SYNC" without regard to case, and the comment line did not end
            // that section.
            Assert.Equal(new[] { "[Other]", "Go2Bios=0", "[Sync]", "; comment", " biossupport = 1 ", "Go2Bios=1" }, File.ReadAllLines(path));
        }
    }
}
