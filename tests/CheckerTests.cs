/*
 * Runs Checker.Build end to end against temporary Uninstall entries and, where a live list is
 * needed, a loopback ManifestServer. Each test then checks the ScanResult flags, the message,
 * which tools count as installed and the links built for each tool. Registry entries are added
 * inside a using block so they are gone before the next test scans. Build("") scans with no live
 * address, and those tests rely on the resulting list holding tools such as Jan, 7-Zip and Zettlr.
 */
using Microsoft.Win32;
using Xunit;

namespace NorteZo.Tests
{
    public class CheckerTests
    {
        /// <summary>
        /// Find returns null when no tool has exactly this name; == is ordinal and case-sensitive,
        /// so "jan" would not find "Jan".
        /// </summary>
        private static ToolItem Tool(ScanResult res, string name)
        {
            return res.Manifest.Tools.Find(t => t.Name == name);
        }

        [Fact]
        public void LiveManifestIsMatchedAndItsLinksBuilt()
        {
            // The same tools array is used for both manifests: vlc has no "d", Absolute has a full
            // address and Relative a path. The closing "]}" also ends the root object, so each
            // prefix must leave that object open.
            const string tools = "\"tools\":["
                + "{\"n\":\"VLC media player\",\"s\":\"vlc\",\"v\":\"3.0.22\"},"
                + "{\"n\":\"Absolute\",\"s\":\"abs\",\"d\":\"https://elsewhere.test/abs/\"},"
                + "{\"n\":\"Relative\",\"s\":\"rel\",\"d\":\"/software/rel/\"}]}";
            using (var reg = new UninstallEntries())
            using (var portal = new ManifestServer("{\"manifest_version\":\"9\",\"domain\":\"http://portal.test\"," + tools))
            {
                // The entry is added before Build, so the scan reads it along with the machine's
                // real entries.
                reg.Add(Registry.CurrentUser, "vlc", "VLC media player", "3.0.21");

                ScanResult res = Checker.Build(portal.Url);

                Assert.True(res.Live);
                Assert.False(res.FellBack);
                Assert.Equal("", res.Message);
                Assert.Equal("9", res.Manifest.ManifestVersion);
                ToolItem vlc = Tool(res, "VLC media player");
                Assert.True(vlc.Installed);
                Assert.Equal("3.0.21", vlc.LocalVersion);
                // VLC has no "d" field, so its page link is expected to be built from the domain
                // and slug as domain + "/software/" + "vlc" + "/". The download link uses
                // "track.php?tool=" + slug.
                Assert.Equal("http://portal.test/software/vlc/", vlc.PageUrl);
                Assert.Equal("http://portal.test/track.php?tool=vlc", vlc.DownloadUrl);
                Assert.Equal("https://elsewhere.test/abs/", Tool(res, "Absolute").PageUrl);
                Assert.Equal("http://portal.test/software/rel/", Tool(res, "Relative").PageUrl);
                Assert.False(Tool(res, "Absolute").Installed);

                // The listener thread reads the volatile Body on each request, so the second Build
                // gets this text. With an empty domain, links are expected to fall back to the
                // default portal address.
                portal.Body = "{\"domain\":\"\"," + tools;
                res = Checker.Build(portal.Url);
                Assert.Equal("https://www.softlist.example/software/vlc/", Tool(res, "VLC media player").PageUrl);
                Assert.Equal("https://www.softlist.example/track.php?tool=abs", Tool(res, "Absolute").DownloadUrl);
            }
        }

        [Fact]
        public void UnreachableAddressFallsBackToEmbeddedList()
        {
            // FreePort hands back a port it has just released, so nothing is listening there and
            // the request fails. The expected result is the embedded list of 109 tools with no
            // message.
            ScanResult res = Checker.Build("http://127.0.0.1:" + ManifestServer.FreePort() + "/manifest.json");

            Assert.False(res.Live);
            Assert.True(res.FellBack);
            Assert.Equal("", res.Message);
            Assert.Equal(109, res.Manifest.Tools.Count);
        }

        [Fact]
        public void LiveManifestWithoutToolsGivesMessageAndNoFallback()
        {
            // The list parses but its tools array is empty. It still counts as live with no
            // fallback, and the form gets the German load-error text.
            using (var portal = new ManifestServer("{\"manifest_version\":\"2\",\"tools\":[]}"))
            {
                ScanResult res = Checker.Build(portal.Url);

                Assert.True(res.Live);
                Assert.False(res.FellBack);
                Assert.Empty(res.Manifest.Tools);
                Assert.Equal("Die Programmliste konnte nicht geladen werden. Bitte Internetverbindung prüfen und erneut versuchen.", res.Message);
            }
        }

        [Fact]
        public void MatchesByExactNameContainedNameOrSharedWord()
        {
            using (var reg = new UninstallEntries())
            {
                // "JAN" differs from the tool "Jan" only in case.
                reg.Add(Registry.CurrentUser, "jan", "JAN", "0.8.4");
                // "7-Zip" appears inside the longer display name.
                reg.Add(Registry.CurrentUser, "7zip", "7-Zip 26.02 (x64)", "26.02");
                // "Python für Windows" shares only the word "Python" with this entry.
                reg.Add(Registry.CurrentUser, "python", "Python 3.14.7 (64-bit)", "3.14.7");
                reg.Add(Registry.CurrentUser, "mpvnet", "mpvnet", "7.1");
                reg.Add(Registry.CurrentUser, "dbtools", "DB Tools", "1.0");
                reg.Add(Registry.CurrentUser, "edge", "Microsoft Edge", "143.0");

                ScanResult res = Checker.Build("");

                Assert.Equal("0.8.4", Tool(res, "Jan").LocalVersion);
                Assert.Equal("26.02", Tool(res, "7-Zip").LocalVersion);
                Assert.Equal("3.14.7", Tool(res, "Python für Windows").LocalVersion);
                Assert.True(Tool(res, "Jan").Installed && Tool(res, "7-Zip").Installed && Tool(res, "Python für Windows").Installed);
                // "mpv" is too short to be found inside "mpvnet", and "DB" too short a shared word.
                Assert.False(Tool(res, "mpv").Installed);
                Assert.False(Tool(res, "DB Browser for SQLite").Installed);
                // One shared vendor word is not enough.
                Assert.False(Tool(res, "Microsoft PowerToys").Installed);
            }
        }

        [Fact]
        public void UninstallEntriesAreSkippedOrMergedByNormalizedName()
        {
            // The count also includes real entries on the machine, so only the difference from
            // this baseline is checked.
            int before = Checker.Build("").ProgramCount;
            using (var reg = new UninstallEntries())
            {
                // Symbols only: expected to normalize to nothing and be skipped.
                reg.Add(Registry.CurrentUser, "symbols", "+++ ---", "1.0");
                // 7 + 114 = 121 characters; this entry is dropped, so Zettlr stays uninstalled
                // even though its name is inside.
                reg.Add(Registry.CurrentUser, "long", "Zettlr " + new string('x', 114), "1.0");
                // Normalizes to the same name as "keepass-xc". The two merge into one program, and
                // the version comes from the HKCU entry. Net count: 0 + 0 + 1 = before + 1.
                reg.Add(Registry.LocalMachine, "keepassxc", "KeePassXC", null);
                reg.Add(Registry.CurrentUser, "keepass-xc", "keepass-xc", "2.7.12");

                ScanResult res = Checker.Build("");

                Assert.Equal(before + 1, res.ProgramCount);
                Assert.False(Tool(res, "Zettlr").Installed);
                Assert.True(Tool(res, "KeePassXC").Installed);
                Assert.Equal("2.7.12", Tool(res, "KeePassXC").LocalVersion);
            }
        }
    }
}
