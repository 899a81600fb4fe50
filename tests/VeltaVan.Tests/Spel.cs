using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using VeltaVan.Server;

namespace VeltaVan.Tests
{
    /// Een run zoals ./speel hem doet: de server-stand-in (hier in het proces, op een vrije poort,
    /// met een eigen kopie van de data) en het spel in de host, met commando's op standaardinvoer.
    sealed class Spel : IDisposable
    {
        public readonly string Map = Path.Combine(Path.GetTempPath(), "veltavan-" + Guid.NewGuid().ToString("N"));
        public string Data => Path.Combine(Map, "data");
        public string Prefs => Path.Combine(Map, "prefs");
        public readonly Spelserver Server;
        public string Uit { get; private set; } = "";
        public string Fouten { get; private set; } = "";

        public Spel()
        {
            KopieerMap(Path.Combine(AppContext.BaseDirectory, "data"), Data);
            Directory.CreateDirectory(Prefs);
            Server = new Spelserver(Data, 0);
            Server.Start();
        }

        /// Een databestand vervangen of aanpassen voor deze run.
        public void Zet(string bestand, string inhoud) => File.WriteAllText(Path.Combine(Data, bestand), inhoud);
        public void Pas(string bestand, Func<string, string> pas) => Zet(bestand, pas(File.ReadAllText(Path.Combine(Data, bestand))));

        /// Een speler die al een personage heeft: zijn token staat in de PlayerPrefs.
        public Spel MetLogin()
        {
            File.WriteAllText(Path.Combine(Prefs, "prefs.json"),
                "{\"ints\":{},\"strings\":{\"token@" + Server.Adres + "\":\"tok-test\",\"taal\":\"nl\"}}");
            return this;
        }

        /// Start het spel met deze commando's (één per regel) en wacht tot het klaar is.
        public Spel Speel(string commandos, params string[] args)
        {
            var psi = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                UseShellExecute = false,
            };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Speler.dll"));
            foreach (string a in args) psi.ArgumentList.Add(a);
            psi.Environment["VELTAVAN_SERVER"] = Server.Adres;
            psi.Environment["VELTAVAN_UPDATES"] = Server.Adres;
            psi.Environment["SPELER_DATAMAP"] = Prefs;
            using var p = Process.Start(psi);
            var fout = p.StandardError.ReadToEndAsync();
            p.StandardInput.Write(commandos.Replace("\r", "") + "\nstop\n");
            p.StandardInput.Close();
            Uit = p.StandardOutput.ReadToEnd();
            if (!p.WaitForExit(240_000)) { p.Kill(true); throw new TimeoutException("het spel stopte niet"); }
            Fouten = fout.Result;
            return this;
        }

        /// De verzoeken die de server zag, zonder het websocketverkeer.
        public string[] Verzoeken => Server.Verzoeken.Where(v => !v.StartsWith("WS ")).ToArray();

        /// Het laatste (of het n-de) scherm dat `scherm` afdrukte, als tekstregels zonder vakken.
        public string[] Scherm(int n = -1)
        {
            var schermen = Regex.Matches(Uit, "--- scherm ---\n(.*?)--- einde ---", RegexOptions.Singleline)
                .Select(m => m.Groups[1].Value.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                    .Select(r => Regex.Replace(r, @"^\[[-\d,]+\] ", "")).ToArray())
                .ToList();
            if (schermen.Count == 0) throw new InvalidOperationException("geen scherm afgedrukt:\n" + Uit + Fouten);
            return schermen[n < 0 ? schermen.Count + n : n];
        }

        /// Of het scherm een regel met deze tekst toont.
        public bool Toont(string tekst, int n = -1) => Scherm(n).Any(r => r.Contains(tekst));

        /// De volgorde waarin de server de verzoeken zag: elk gevonden na het vorige.
        public bool ZagInVolgorde(params string[] begin)
        {
            int i = 0;
            foreach (string v in Verzoeken)
                if (i < begin.Length && v.StartsWith(begin[i])) i++;
            return i == begin.Length;
        }

        public void Dispose()
        {
            Server.Stop();
            try { Directory.Delete(Map, true); } catch (IOException) { }
        }

        static void KopieerMap(string van, string naar)
        {
            Directory.CreateDirectory(naar);
            foreach (string f in Directory.GetFiles(van)) File.Copy(f, Path.Combine(naar, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(van)) KopieerMap(d, Path.Combine(naar, Path.GetFileName(d)));
        }
    }
}
