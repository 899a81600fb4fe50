/*
 * Covers the pure rules under connecting, updating and the grid. These are semantic version
 * ordering, reading the update feed, cleaning a device name and choosing a platform string, and
 * telling the home server from others. They also include turning error bodies into messages and
 * converting grid cells to world positions and back.
 */
using UnityEngine;
using VeltaVan.Bijwerken;
using VeltaVan.Net;
using VeltaVan.Ui;
using Xunit;

namespace VeltaVan.Tests
{
    /// De regels waar verbinden, bijwerken en het raster op rusten.
    public class RegelTests
    {
        /// <summary>
        /// 64 lowercase hex digits, the form of a SHA-256 digest in hex, which the feed reader
        /// accepts.
        /// </summary>
        const string Sha = "0123456789abcdef0123456789abcdef0123456789abcdef0123456789abcdef";

        [Fact]
        public void VersiesVergelijken()
        {
            // Numeric parts compare as numbers, so 10 beats 9.
            Assert.True(Versie.Vergelijk("1.10.0", "1.9.9") > 0);
            // A pre-release sorts before its release, and numeric identifiers compare as numbers
            // (9 before 17). A numeric identifier sorts before an alphanumeric one, and a shorter
            // identifier list sorts before a longer one that starts the same. Build metadata after
            // + is ignored.
            Assert.True(Versie.Vergelijk("1.0.0-rc.1", "1.0.0") < 0);
            Assert.True(Versie.Vergelijk("1.0.0-rc.9", "1.0.0-rc.17") < 0);
            Assert.True(Versie.Vergelijk("1.0.0-1", "1.0.0-alfa") < 0);
            Assert.True(Versie.Vergelijk("1.0.0-rc", "1.0.0-rc.1") < 0);
            Assert.Equal(0, Versie.Vergelijk("1.2.3+a-b", "1.2.3+c"));
        }

        [Fact]
        public void FeedGeeftAlleenEenGeldigNieuwerAanbod()
        {
            // The version is trimmed and the uppercase checksum comes back lowercased.
            Assert.Equal(Sha, Versie.Lees("{\"version\":\" 2.0.0 \",\"sha256\":\"" + Sha.ToUpperInvariant() + "\"}").Sha256);
            // A two-part version, a short checksum or broken JSON each give null instead of an
            // exception.
            Assert.Null(Versie.Lees("{\"version\":\"2.0\",\"sha256\":\"" + Sha + "\"}"));
            Assert.Null(Versie.Lees("{\"version\":\"2.0.0\",\"sha256\":\"abc\"}"));
            Assert.Null(Versie.Lees("{geen json"));
            // An equal version gives no offer; only a higher one is returned.
            Assert.Null(Versie.Nieuwer("{\"version\":\"1.0.0\",\"sha256\":\"" + Sha + "\"}", "1.0.0"));
            Assert.Equal("1.0.1", Versie.Nieuwer("{\"version\":\"1.0.1\",\"sha256\":\"" + Sha + "\"}", "1.0.0").Versie);
        }

        [Fact]
        public void ApparaatNaamEnPlatform()
        {
            // Schoon trims the whitespace and the newline and drops the accented letter. The next
            // line shows that it cuts to 64 characters.
            Assert.Equal("Mijn Mac", DitApparaat.Schoon("  Mijn\u00e9 Mac\n "));
            Assert.Equal(64, DitApparaat.Schoon(new string('x', 70)).Length);
            // On the IPhonePlayer runtime the third argument decides between ipad and iphone. The
            // editor flag wins over the runtime platform.
            Assert.Equal("ipad", DitApparaat.PlatformVan(RuntimePlatform.IPhonePlayer, false, "iPad8,1"));
            Assert.Equal("iphone", DitApparaat.PlatformVan(RuntimePlatform.IPhonePlayer, false, null));
            Assert.Equal("editor", DitApparaat.PlatformVan(RuntimePlatform.LinuxPlayer, true, ""));
        }

        [Fact]
        public void ServerSoortEnFoutmelding()
        {
            Taal.Huidig = "nl";
            // A trailing slash still counts as the home server.
            Assert.True(Api.IsEigenServer(Api.ThuisServer + "/"));
            Assert.False(Api.IsEigenServer("http://127.0.0.1:8020"));
            // Soort strips the scheme and the trailing slash from another address.
            Assert.Equal("127.0.0.1:8020", Api.Soort("http://127.0.0.1:8020/"));
            // A JSON detail is shown as is. A body that isn't JSON, and an empty one, fall back to
            // the fout_code text with the status code.
            Assert.Equal("Te weinig geld", Api.Foutmelding("{\"detail\":\"Te weinig geld\"}", 400));
            Assert.Equal(Taal.T("fout_code", 502L), Api.Foutmelding("<html>", 502));
            Assert.Contains("502", Api.Foutmelding("", 502));
        }

        [Fact]
        public void RasterHeenEnTerug()
        {
            // Every cell from -2 to 5 on both axes goes to world and back to itself, even when
            // nudged a little from its world point.
            for (int x = -2; x < 6; x++)
                for (int y = -2; y < 6; y++)
                    Assert.Equal(new Vector2Int(x, y), IsoGrid.WorldToCell(IsoGrid.CellToWorld(x, y) + new Vector2(0.1f, 0.05f)));
        }
    }
}
