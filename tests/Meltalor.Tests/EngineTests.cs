/*
 * Runs the extraction engine, the TS file finder and the version search directly on folders under
 * a new temporary directory. The core provider is set first, so the engine has hashing and
 * decryption.
 */
using System.IO;
using System.Linq;
using Meltalor.Core;
using Meltalor.Extractor;
using Xunit;

namespace Meltalor.Tests
{
    public class EngineTests
    {
        private readonly string dir = Ts.newFolder();

        public EngineTests()
        {
            LiModule.init(new LiWinCoreProvider());
        }

        /// <summary>
        /// Opens, or creates, a storage for a folder under the test directory; "" gives the
        /// directory itself.
        /// </summary>
        private LiStorage storage(string name) { return LiWinStorge.createLiStorage(Path.Combine(dir, name), true); }

        [Fact]
        public void filesFollowTheFormat()
        {
            // The first packet carries a non-file payload. The rest hold one file each, in the
            // order of the expected results below, and gap.txt is long enough to span several
            // packets.
            var ts = new Ts()
                .add(100, new byte[] { 0, 0, 1, 0xE0, 1, 2, 3 })
                .add(100, Ts.file("adapted.txt", "adapted"), 20)
                .add(100, Ts.file("keys/right.txt", "secret", "k1", "pw"))
                .add(100, Ts.file("missing.txt", "secret", "k2", "pw"))
                .add(100, Ts.file("wrongKey.txt", "secret", "k3", "other"))
                .add(100, Ts.file("md5.txt", "md5", badMd5: true))
                .add(100, Ts.file("gap.txt", new string('g', 400)))
                .add(100, Ts.file("after.txt", "after"));
            // Removing the second-last packet cuts into gap.txt, so the counter check finds one
            // gap and the file is corrupted, while after.txt still extracts.
            ts.packets.RemoveAt(ts.packets.Count - 2);
            ts.save(Path.Combine(dir, "rec.ts"));

            var extractor = new LiExtractor(new[] { new LiStorageItem(storage(""), "rec.ts") }, storage("out"), 0);
            // k1 unlocks right.txt and k3 has the wrong password. No key named k2 is given, so
            // missing.txt is noKey.
            extractor.keys = new[] { new LiKey("k1", "pw"), new LiKey("k3", "pw") };
            extractor.start();

            var stat = extractor.stat.tsStreamStats.Single();
            Assert.Equal(1, stat.counterGaps);
            Assert.Equal(new[] { "adapted.txt good", "keys/right.txt good", "missing.txt noKey", "wrongKey.txt corrupted", "md5.txt corrupted", "gap.txt corrupted", "after.txt good" },
                stat.files.Select(f => f.path + " " + f.result));
            Assert.Equal("adapted", File.ReadAllText(Path.Combine(dir, "out/adapted.txt")));
            Assert.Equal("secret", File.ReadAllText(Path.Combine(dir, "out/keys/right.txt")));
            // Only good files are written: right.txt sits in keys/, and the corrupted and locked
            // files are missing.
            Assert.Equal(new[] { "adapted.txt", "after.txt" }, Directory.GetFiles(Path.Combine(dir, "out")).Select(Path.GetFileName).OrderBy(x => x));
        }

        [Fact]
        public void finderKnowsTsByContentToItsLevel()
        {
            Directory.CreateDirectory(Path.Combine(dir, "a/b"));
            var ts = new Ts().add(1, new byte[400]);
            ts.save(Path.Combine(dir, "top.dat"));
            ts.save(Path.Combine(dir, "a/one.ts"));
            ts.save(Path.Combine(dir, "a/b/two.ts"));
            // fake.ts has one valid packet followed by zeros, so its content is not accepted as
            // TS.
            File.WriteAllBytes(Path.Combine(dir, "fake.ts"), ts.packets[0].Concat(new byte[400]).ToArray());

            var finder = new LiWiseTsFileFinder("*");
            // Level 1 reaches a/ but not a/b/, so two.ts is missed. top.dat is found by its
            // content, and fake.ts is rejected.
            finder.start(storage(""), 1);
            Assert.Equal(new[] { "one.ts", "top.dat" }, finder.tsStorageItems.Select(x => x.name).OrderBy(x => x));
        }

        [Fact]
        public void findLatestVersionTakesTheHighestNewer()
        {
            foreach (var name in new[] { "Setup-1.9.2.exe", "Setup-1.10.0.msi", "Setup-2.0.txt", "Other-3.0.exe" })
                File.WriteAllText(Path.Combine(dir, name), "");
            var patterns = new[] { "Setup*.exe", "Setup*.msi" };

            // With no current version, every match counts, and 1.10.0 beats 1.9.2 as numbers, not
            // as text. Setup-2.0.txt and Other-3.0.exe don't fit the patterns.
            Assert.Equal("Setup-1.10.0.msi", LiExtractorUtil.findLatestVersion(storage(""), patterns, null).name);
            Assert.Equal("Setup-1.10.0.msi", LiExtractorUtil.findLatestVersion(storage(""), patterns, "1.9.5").name);
            // A current version equal to the highest gives null, because only newer versions
            // count.
            Assert.Null(LiExtractorUtil.findLatestVersion(storage(""), patterns, "1.10.0"));
        }
    }
}
