/*
 * Checks for and installs newer versions of the game on macOS and Linux players. Versie validates
 * and orders version strings and reads a feed that gives a version and a SHA-256. Zelfupdate polls
 * that feed, keeps the newest offer and draws a notice with buttons. When the player accepts, it
 * downloads the package, checks its hash, and starts a bash script that waits for the game to
 * exit, installs the new build and launches it. The `_bezig` flag blocks feed polling, a second
 * update run and the buttons while an update is in progress.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using VeltaVan.Ui;

namespace VeltaVan.Bijwerken
{
    /// Versienummers controleren en vergelijken, en de feed lezen.
    public static class Versie
    {
        /// <summary>
        /// Core parts have 1–4 digits each, so Splits can parse them into a long without overflow;
        /// an optional '-' or '+' tail of up to 40 characters follows.
        /// </summary>
        static readonly Regex Vorm = new Regex(
            @"^\d{1,4}\.\d{1,4}\.\d{1,4}([-+][0-9A-Za-z.+-]{0,40})?$");
        static readonly Regex ShaVorm = new Regex("^[0-9a-f]{64}$");

        public static bool GeldigeVorm(string versie)
        {
            // Whitespace around a version is allowed because the match runs on the trimmed string.
            return !string.IsNullOrEmpty(versie) && Vorm.IsMatch(versie.Trim());
        }

        /// Vergelijkt twee versienummers: negatief, nul of positief.
        public static int Vergelijk(string a, string b)
        {
            // Example: "2.0.1-beta.3+linux" gives core [2,0,1] and pre-release "beta.3"; build
            // metadata after '+' is ignored.
            long[] kernA; string preA; Splits(a, out kernA, out preA);
            long[] kernB; string preB; Splits(b, out kernB, out preB);
            for (int i = 0; i < 3; i++)
            {
                int verschil = kernA[i].CompareTo(kernB[i]);
                if (verschil != 0) return verschil;
            }
            // Een pre-release komt vóór zijn eindversie.
            if (preA == null || preB == null) return preA == null ? (preB == null ? 0 : 1) : -1;
            string[] delenA = preA.Split('.');
            string[] delenB = preB.Split('.');
            for (int i = 0; i < Math.Min(delenA.Length, delenB.Length); i++)
            {
                bool aGetal = long.TryParse(delenA[i], out long ag);
                bool bGetal = long.TryParse(delenB[i], out long bg);
                // Cijfers staan lager dan letters; twee getallen worden als getal
                // vergeleken, zodat 9 vóór 17 komt.
                int verschil = (aGetal && bGetal)
                    ? (ag.CompareTo(bg) != 0 ? Math.Sign(ag.CompareTo(bg)) : 0)
                    : (aGetal ? -1 : (bGetal ? 1
                        : string.CompareOrdinal(delenA[i], delenB[i])));
                // Example: "rc.9" against "rc.17": "rc" equals "rc", then 9 < 17 numerically, so
                // the result is -1, where an ordinal comparison would have given +1.
                if (verschil != 0) return Math.Sign(verschil);
            }
            // When all shared parts are equal, the longer list ranks higher, so "rc" comes before
            // "rc.1".
            return delenA.Length.CompareTo(delenB.Length);
        }

        static void Splits(string versie, out long[] kern, out string pre)
        {
            // Null becomes empty; only the text before the first '+' is used, so a '-' after '+'
            // never starts a pre-release.
            string schoon = (versie ?? "").Trim().Split('+')[0];
            int streep = schoon.IndexOf('-');
            pre = streep >= 0 ? schoon.Substring(streep + 1) : null;
            string[] cijfers = (streep >= 0 ? schoon.Substring(0, streep) : schoon).Split('.');
            kern = new long[3];
            // Missing or unparsable core parts stay 0, so "1.2" compares as 1.2.0.
            for (int i = 0; i < 3 && i < cijfers.Length; i++)
                long.TryParse(cijfers[i], out kern[i]);
        }

        /// JSON met versie en sha256, of null als een van beide ongeldig is.
        public static Aanbod Lees(string json)
        {
            // Returns null for empty text, unparsable JSON, an invalid version, or a hash that is
            // not 64 hex digits once lowercased, so uppercase hashes are accepted.
            if (string.IsNullOrWhiteSpace(json)) return null;
            FeedJson veld;
            try { veld = JsonUtility.FromJson<FeedJson>(json); }
            catch (Exception) { return null; }
            string nummer = veld?.version?.Trim();
            string controle = (veld?.sha256 ?? "").Trim().ToLowerInvariant();
            // The hash is stored lowercased here, which is the form ShaKlopt compares against.
            if (!GeldigeVorm(nummer) || !ShaVorm.IsMatch(controle)) return null;
            return new Aanbod { Versie = nummer, Sha256 = controle };
        }

        /// Het aanbod, maar alleen als het nieuwer is dan de huidige versie.
        public static Aanbod Nieuwer(string json, string huidig)
        {
            Aanbod aanbod = Lees(json);
            // Only a strictly newer version is returned; an equal or older feed version gives
            // null.
            if (aanbod == null || Vergelijk(aanbod.Versie, huidig) <= 0) return null;
            return aanbod;
        }

        /// Voor de melding: het kale nummer zonder de build-gegevens erachter.
        public static string Kort(string versie)
        {
            // Example: "1.4.0+abc" becomes "1.4.0".
            return (versie ?? "").Split('+')[0];
        }

        [Serializable]
        class FeedJson
        {
            public string version;
            public string sha256;
        }

        public sealed class Aanbod
        {
            public string Versie;
            public string Sha256;
        }
    }

    /// Vraagt de feed eens in de tien minuten, meldt een geldige nieuwere versie en
    /// werkt het spel op verzoek bij.
    public sealed class Zelfupdate : MonoBehaviour
    {
        /// <summary>
        /// Ten minutes between feed checks.
        /// </summary>
        const float WachtSeconden = 600f;
        public const string MacPakket = "VeltaVan-mac-arm64.zip";
        public const string LinuxPakket = "VeltaVan-linux-x64.tar.gz";
        const string AppNaam = "VeltaVan.app";

        /// <summary>
        /// The single updater object, created by Maak; while it is null, BeschikbareVersie returns
        /// null.
        /// </summary>
        static Zelfupdate _instantie;
        /// <summary>
        /// -1 means no download has started; OnGUI clamps it to 0 for the bar.
        /// </summary>
        float _voortgang = -1f;
        Versie.Aanbod _aanbod;
        /// <summary>
        /// The version the player dismissed with the later button; the notice stays hidden only
        /// while the offer is that exact version.
        /// </summary>
        string _later;
        string _melding;
        /// <summary>
        /// True from the moment an update starts until Mislukt resets it or the game quits.
        /// </summary>
        bool _bezig;

        static bool IsMac { get { return Application.platform == RuntimePlatform.OSXPlayer; } }
        static bool IsLinux { get { return Application.platform == RuntimePlatform.LinuxPlayer; } }

        /// De gevonden nieuwere versie, of null als er geen is of de updater niet draait.
        public static string BeschikbareVersie
        {
            get { return _instantie != null ? _instantie._aanbod?.Versie : null; }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Maak()
        {
            // Runs only in macOS or Linux players, and only once.
            if (Application.isEditor || (!IsMac && !IsLinux) || _instantie != null) return;
            string[] args = Environment.GetCommandLineArgs();
            // Any of these command-line flags turns the updater off for this run.
            if (Array.IndexOf(args, "-fotos") >= 0 || Array.IndexOf(args, "-kaartfoto") >= 0 || Array.IndexOf(args, "-geenupdate") >= 0)
                return;
            GameObject blok = new GameObject("Zelfupdate");
            // The object survives scene loads, so the polling coroutine keeps running.
            DontDestroyOnLoad(blok);
            _instantie = blok.AddComponent<Zelfupdate>();
        }

        void Start() { StartCoroutine(Kijk()); }

        /// De host van de feed en de pakketten; VELTAVAN_UPDATES wijst hem elders heen, zoals
        /// VELTAVAN_SERVER de spelserver.
        static string FeedHost
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("VELTAVAN_UPDATES");
                // A trailing '/' is stripped so the '/' added by FeedBestand and Download is not
                // doubled.
                return string.IsNullOrWhiteSpace(env) ? "https://updates.example" : env.Trim().TrimEnd('/');
            }
        }

        string FeedBestand { get { return FeedHost + "/" + (IsMac ? "mac.json" : "linux.json"); } }

        IEnumerator Kijk()
        {
            while (true)
            {
                if (!_bezig)
                {
                    // The query value changes once a minute, so the request URL differs from one
                    // minute to the next.
                    using (UnityWebRequest verzoek = UnityWebRequest.Get($"{FeedBestand}?t={DateTime.UtcNow.Ticks / TimeSpan.TicksPerMinute}"))
                    {
                        verzoek.timeout = 10;
                        yield return verzoek.SendWebRequest();
                        // Failed requests are ignored; the next attempt comes after the wait.
                        if (verzoek.result == UnityWebRequest.Result.Success)
                        {
                            Versie.Aanbod aanbod = Versie.Nieuwer(verzoek.downloadHandler.text, Application.version);
                            // A null result leaves an earlier offer in place rather than clearing
                            // it.
                            if (aanbod != null) _aanbod = aanbod;
                        }
                    }
                }
                yield return new WaitForSecondsRealtime(WachtSeconden);
            }
        }

        // --- De melding, rechtsonder. Tijdens het ophalen wordt hij een balk met
        //     procenten. ---
        void OnGUI()
        {
            // While an update runs, the notice stays visible even for a dismissed version, so
            // progress and errors can still be shown.
            if (_aanbod == null || (_aanbod.Versie == _later && !_bezig)) return;
            GUI.depth = -20;
            VeltaVan.Ui.Stijl.Laad();
            // The matrix is restored at the end, so any change made while drawing does not carry
            // over to later GUI code.
            Matrix4x4 vorige = GUI.matrix;
            float breedte = VeltaVan.Ui.Stijl.Schaal();
            float breed = 300f;
            float marge = 12f;
            float basis = Stijl.Basishoogte;
            // The returned width puts the 300-wide box 12 units from the right edge: with a width
            // of 1280, x is 968.
            Rect bak = new Rect(breedte - breed - marge, basis - 76f - 30f, breed, 76f);
            Stijl.PaneelVlak(bak, Stijl.PaneelVol);
            GUI.Label(new Rect(bak.x + marge, bak.y + 8f, breed - 2f * marge, 22f),
                Taal.T("bijwerken_beschikbaar", Versie.Kort(_aanbod.Versie)), Stijl.KopRegel);
            Rect knoppen = new Rect(bak.x + marge, bak.yMax - 38f, breed - 2f * marge, 28f);
            if (_bezig)
            {
                Stijl.Balk(knoppen, Mathf.Max(0f, _voortgang), Stijl.Goud);
                // A message such as the error text replaces the percentage; otherwise, for
                // example, progress 0.37 shows 37.
                string tekst = _melding ?? Taal.T("bijwerken_bezig", Mathf.RoundToInt(Mathf.Clamp01(_voortgang) * 100));
                GUI.Label(knoppen, "<color=#f3efe6>" + tekst + "</color>", Stijl.Midden);
            }
            else
            {
                float helft = (knoppen.width - 8f) / 2f;
                if (GUI.Button(new Rect(knoppen.x, knoppen.y, helft, knoppen.height), Taal.T("bijwerken_knop"), Stijl.KnopKlein))
                    StartCoroutine(IsMac ? WerkMacBij() : WerkLinuxBij());
                if (GUI.Button(new Rect(knoppen.x + helft + 8f, knoppen.y, helft, knoppen.height), Taal.T("bijwerken_later"), Stijl.KnopKlein))
                    _later = _aanbod.Versie;
            }
            GUI.matrix = vorige;
        }

        /// Het pakket ophalen, wegzetten en de sha256 controleren. Klopt die niet,
        /// dan wordt het bestand weggegooid.
        IEnumerator Download(string pakket, string doel, Action<bool> klaar)
        {
            // The version is escaped because it may contain '+' or '.', which are not safe to
            // leave raw in a query.
            using (UnityWebRequest verzoek = UnityWebRequest.Get($"{FeedHost}/{pakket}?v={Uri.EscapeDataString(_aanbod.Versie)}"))
            {
                // Streams straight to disk; an aborted request removes the partial file.
                verzoek.downloadHandler = new DownloadHandlerFile(doel) { removeFileOnAbort = true };
                UnityWebRequestAsyncOperation op = verzoek.SendWebRequest();
                // Progress is copied once a frame for the bar in OnGUI.
                while (!op.isDone) { _voortgang = verzoek.downloadProgress; yield return null; }
                // On failure, klaar gets false and the request is disposed as the using block
                // ends.
                if (verzoek.result != UnityWebRequest.Result.Success) { klaar(false); yield break; }
            }
            _voortgang = 1f;
            bool klopt;
            // Read or hash errors count as a mismatch, so the file is removed and the update
            // reported as failed.
            try { klopt = ShaKlopt(doel, _aanbod.Sha256); }
            catch (Exception) { klopt = false; }
            if (!klopt) Weg(doel);
            klaar(klopt);
        }

        static bool ShaKlopt(string pad, string verwacht)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(pad))
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant() == verwacht;
        }

        IEnumerator Mislukt()
        {
            // Shows the error for four seconds, then clears the state so the buttons come back.
            _melding = Taal.T("bijwerken_mislukt");
            yield return new WaitForSecondsRealtime(4f);
            _melding = null;
            _voortgang = -1f;
            _bezig = false;
        }

        // --- macOS: de nieuwe app neerzetten en openen. -------------------------------
        IEnumerator WerkMacBij()
        {
            // Guards against a second start while one update is already running.
            if (_bezig) yield break;
            _bezig = true; _voortgang = 0f; _melding = null;

            string zip = Path.Combine(Application.temporaryCachePath, MacPakket);
            bool goed = false;
            // Waits for the nested download; the lambda carries its result back.
            yield return Download(MacPakket, zip, g => goed = g);
            if (!goed) { yield return Mislukt(); yield break; }

            // Where the app actually runs from: Contents -> .app.
            string app = Path.GetDirectoryName(Application.dataPath) ?? "";
            // An app running from a translocated path, or outside a .app bundle, is not replaced
            // in place.
            bool inQuarantaine = app.Contains("/AppTranslocation/") || !app.EndsWith(".app");
            // A randomized Gatekeeper path is never the thing to replace: put the new
            // build in ~/Applications instead and say so first.
            string doel = inQuarantaine
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Applications", AppNaam)
                : app;
            // The player sees the move message for five seconds before the game quits.
            if (doel != app)
            {
                _melding = Taal.T("bijwerken_verplaatst");
                yield return new WaitForSecondsRealtime(5f);
            }

            // Waits for the game process to exit, unpacks with ditto or unzip, finds the .app,
            // replaces the target, clears the quarantine attribute, logs the new version and opens
            // it; paths come in as environment variables.
            Script($@"#!/bin/bash
# VeltaVan werkt zichzelf bij: wachten tot het spel dicht is, de nieuwe app neerzetten, openen.
LOG=""$HOME/Library/Logs/VeltaVan-update.log""
mkdir -p ""$(dirname ""$LOG"")""
exec >>""$LOG"" 2>&1
echo ""=== $(date) van $SS_VAN naar $SS_NAAR""
echo ""draait vanaf: $SS_APP""
echo ""installeren in: $SS_DOEL""
while kill -0 ""$SS_PID"" 2>/dev/null; do sleep 0.5; done
TMP=$(mktemp -d)
/usr/bin/ditto -x -k ""$SS_ZIP"" ""$TMP"" || /usr/bin/unzip -q ""$SS_ZIP"" -d ""$TMP"" || {{ echo ""uitpakken mislukt""; exit 1; }}
NEW=""$TMP/{AppNaam}""
[ -d ""$NEW"" ] || NEW=$(find ""$TMP"" -maxdepth 2 -name '*.app' -type d | head -1)
[ -n ""$NEW"" ] && [ -d ""$NEW"" ] || {{ echo ""geen app in de zip""; exit 1; }}
mkdir -p ""$(dirname ""$SS_DOEL"")""
rm -rf ""$SS_DOEL""
/usr/bin/ditto ""$NEW"" ""$SS_DOEL"" || {{ echo ""kopie mislukt""; exit 1; }}
/usr/bin/xattr -dr com.apple.quarantine ""$SS_DOEL"" 2>/dev/null
echo ""nieuwe versie: $(/usr/bin/defaults read ""$SS_DOEL/Contents/Info"" CFBundleShortVersionString 2>/dev/null)""
rm -rf ""$TMP"" ""$SS_ZIP""
/usr/bin/open ""$SS_DOEL"" && echo ""geopend""
", ("SS_ZIP", zip), ("SS_APP", app), ("SS_DOEL", doel));
        }

        // --- Linux: de nieuwe versie over de eigen map uitpakken en opnieuw starten,
        //     alleen als die map schrijfbaar is. ---
        IEnumerator WerkLinuxBij()
        {
            if (_bezig) yield break;
            _bezig = true; _voortgang = 0f; _melding = null;

            string map = Path.GetDirectoryName(Application.dataPath) ?? "";
            // Writability is checked before downloading, so nothing is fetched that could not be
            // installed.
            if (!Schrijfbaar(map)) { yield return Mislukt(); yield break; }
            string tgz = Path.Combine(Application.temporaryCachePath, LinuxPakket);
            bool goed = false;
            yield return Download(LinuxPakket, tgz, g => goed = g);
            if (!goed) { yield return Mislukt(); yield break; }

            // The archive must contain VeltaVan/VeltaVan.x86_64; its contents are copied over the
            // game folder and the game is restarted in the background.
            Script($@"#!/bin/bash
# VeltaVan werkt zichzelf bij: wachten tot het spel dicht is, de nieuwe versie over deze map uitpakken, starten.
exec >>""$SS_LOG"" 2>&1
echo ""=== $(date) van $SS_VAN naar $SS_NAAR in $SS_MAP""
while kill -0 ""$SS_PID"" 2>/dev/null; do sleep 0.5; done
TMP=$(mktemp -d)
tar -xzf ""$SS_TGZ"" -C ""$TMP"" || {{ echo ""uitpakken mislukt""; exit 1; }}
[ -f ""$TMP/VeltaVan/VeltaVan.x86_64"" ] || {{ echo ""geen VeltaVan/VeltaVan.x86_64 in het pakket""; exit 1; }}
cp -a ""$TMP/VeltaVan/."" ""$SS_MAP/"" || {{ echo ""kopie mislukt""; exit 1; }}
chmod +x ""$SS_MAP/VeltaVan.x86_64""
rm -rf ""$TMP"" ""$SS_TGZ""
cd ""$SS_MAP"" && nohup ./VeltaVan.x86_64 >/dev/null 2>&1 &
echo ""gestart""
", ("SS_TGZ", tgz), ("SS_MAP", map), ("SS_LOG", Path.Combine(Application.persistentDataPath, "update.log")));
        }

        /// Schrijft een scriptje naar de tijdelijke map en start het, met de waarden
        /// in de omgeving (zo is geen shell-quoting nodig). Daarna sluit het spel.
        void Script(string tekst, params (string, string)[] waarden)
        {
            try
            {
                string pad = Path.Combine(Application.temporaryCachePath, "veltavan-update.sh");
                // Windows line endings are converted to LF so bash does not see stray carriage
                // returns.
                File.WriteAllText(pad, tekst.Replace("\r\n", "\n"));
                ProcessStartInfo info = new ProcessStartInfo("/bin/bash", $@"""{pad}""")
                {
                    UseShellExecute = false, CreateNoWindow = true,
                };
                // The script polls this process ID and starts installing only after the game has
                // exited.
                info.EnvironmentVariables["SS_PID"] = Process.GetCurrentProcess().Id.ToString();
                info.EnvironmentVariables["SS_VAN"] = Application.version;
                info.EnvironmentVariables["SS_NAAR"] = _aanbod.Versie;
                // Extra values from the caller are added after the three fixed ones.
                foreach ((string sleutel, string waarde) in waarden) info.EnvironmentVariables[sleutel] = waarde;
                Process.Start(info);
            }
            catch (Exception fout)
            {
                UnityEngine.Debug.LogWarning("[Zelfupdate] script starten mislukt: " + fout.Message);
                // If the script cannot start, the game stays open and shows the error.
                StartCoroutine(Mislukt());
                return;
            }
            _melding = Taal.T("bijwerken_herstart");
            // Quitting lets the waiting script continue.
            Application.Quit();
        }

        static bool Schrijfbaar(string map)
        {
            // Writes and then deletes an empty probe file; any exception means the folder is
            // treated as not writable.
            string proef = Path.Combine(map, ".veltavan-schrijftest");
            try { File.WriteAllText(proef, ""); File.Delete(proef); return true; }
            catch (Exception) { return false; }
        }

        static void Weg(string pad)
        {
            // Errors are ignored, so a file that is missing or cannot be deleted does not stop the
            // caller.
            try { File.Delete(pad); } catch (Exception) { }
        }
    }
}
