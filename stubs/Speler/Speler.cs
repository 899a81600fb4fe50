// Stand-in for the Unity engine's player: it loads the scene as the engine would (a "Main Camera"
// with an orthographic Camera, an object with CityBootstrap, then every [RuntimeInitializeOnLoadMethod]
// of the game) and runs frames at about 60 a second until Application.Quit, `stop` or the end of
// standard input. Its command line is the game's (-server, -fotos, ...).
//
// Standard input gives one command a line, run in order between frames, with at least one frame
// before each:
//   klik TEXT      clicks the centre of the control showing TEXT: first an enabled button with exactly
//                  that text, then any other label, field or button with exactly it, then an enabled
//                  button containing it, then anything containing it; among equals the one drawn last
//                  (on top). The mouse goes down in one frame and up in the next.
//   klik X Y       the same at GUI coordinates X Y (pixels, origin top left).
//   toets KEYCODE  a KeyCode name (Escape, Tab, K, Alpha4, F1, Return, Backspace, ...): down for one
//                  frame, up in the next.
//   typ TEXT       the characters of TEXT as key events, for the text field that has the focus.
//   wacht SECONDS  frames run on for that many seconds.
//   scherm         prints the screen's text (below).
//   stop           ends the run.
//
// Standard output holds only this:
//   niet gevonden: TEXT              when `klik TEXT` finds no control showing TEXT
//   --- scherm ---                   then one line per label, button or text field of the last
//   [X,Y,W,H] SOORT: TEXT            complete Repaint, top to bottom then left to right: the part of
//   [X,Y,W,H] SOORT (uit): TEXT      it that shows, in whole GUI pixels (origin top left); SOORT is
//   --- einde ---                    knop, tekst or veld; "(uit)" marks a control drawn with GUI.enabled
//                                    false. Rich-text tags are left out; a line break in TEXT shows as \n.
// Everything else (Debug.Log, unknown commands) goes to standard error.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using VeltaVan;

namespace Speler
{
    static class Speler
    {
        static readonly Stopwatch _klok = Stopwatch.StartNew();

        static void Main()
        {
            new GameObject("Main Camera").AddComponent<Camera>().orthographic = true;
            new GameObject("CityBootstrap").AddComponent<CityBootstrap>();
            foreach (var type in typeof(CityBootstrap).Assembly.GetTypes())
                foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null)
                    {
                        try { m.Invoke(null, null); }
                        catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException); }
                    }

            var regels = new BlockingCollection<string>();
            new Thread(() =>
            {
                string regel;
                while ((regel = Console.ReadLine()) != null) regels.Add(regel);
                regels.CompleteAdding();
            }) { IsBackground = true }.Start();

            while (!Speellus.Gestopt)
            {
                Frame();
                if (regels.TryTake(out string regel)) { if (!Voer(regel.Trim())) break; }
                else if (regels.IsCompleted) break;
            }
            PlayerPrefs.Save();
        }

        // One frame, then the rest of a 60th of a second.
        static void Frame()
        {
            Speellus.Frame();
            double rest = 1000.0 / 60 - _klok.Elapsed.TotalMilliseconds;
            if (rest > 1) Thread.Sleep(TimeSpan.FromMilliseconds(rest));
            _klok.Restart();
        }

        static bool Voer(string regel)
        {
            int spatie = regel.IndexOf(' ');
            string opdracht = spatie < 0 ? regel : regel.Substring(0, spatie);
            string rest = spatie < 0 ? "" : regel.Substring(spatie + 1);
            switch (opdracht)
            {
                case "": break;
                case "stop": return false;
                case "klik": Klik(rest); break;
                case "toets":
                    if (!Enum.TryParse(rest.Trim(), true, out KeyCode toets)) { Console.Error.WriteLine("onbekende toets: " + rest); break; }
                    Invoer.ToetsOmlaag(toets);
                    Frame();
                    Invoer.ToetsOmhoog(toets);
                    Frame();
                    break;
                case "typ":
                    foreach (char c in rest) Invoer.Typ(c);
                    Frame();
                    break;
                case "wacht":
                    var tijd = Stopwatch.StartNew();
                    if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconden)) { Console.Error.WriteLine("onbekende tijd: " + rest); break; }
                    while (tijd.Elapsed.TotalSeconds < seconden && !Speellus.Gestopt) Frame();
                    break;
                case "scherm": Scherm(); break;
                default: Console.Error.WriteLine("onbekende opdracht: " + regel); break;
            }
            return true;
        }

        static void Klik(string wat)
        {
            string[] xy = wat.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Vector2 plek;
            if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) plek = new Vector2(x, y);
            else
            {
                wat = wat.Trim();
                int Rang(Tekstvak t)
                {
                    string tekst = t.Tekst.Trim();
                    int knop = t.Soort == "knop" && t.Aan ? 0 : 1;
                    return tekst == wat ? knop : tekst.Contains(wat) ? 2 + knop : 4;
                }
                var gevonden = Beeld.Tekst.Select((t, i) => (t, i)).Where(p => Rang(p.t) < 4)
                    .OrderBy(p => Rang(p.t)).ThenByDescending(p => p.i).Select(p => p.t).FirstOrDefault();
                if (gevonden == null) { Console.WriteLine("niet gevonden: " + wat); return; }
                plek = gevonden.Vak.center;
            }
            Invoer.MuisNaar(plek.x, plek.y);
            Invoer.MuisOmlaag();
            Frame();
            Invoer.MuisOmhoog();
            Frame();
        }

        static void Scherm()
        {
            Console.WriteLine("--- scherm ---");
            foreach (var t in Beeld.Tekst.OrderBy(t => Mathf.RoundToInt(t.Vak.y)).ThenBy(t => Mathf.RoundToInt(t.Vak.x)))
                Console.WriteLine($"[{Mathf.RoundToInt(t.Vak.x)},{Mathf.RoundToInt(t.Vak.y)},{Mathf.RoundToInt(t.Vak.width)},{Mathf.RoundToInt(t.Vak.height)}] "
                    + $"{t.Soort}{(t.Aan ? "" : " (uit)")}: {t.Tekst.Replace("\r", "").Replace("\n", "\\n")}");
            Console.WriteLine("--- einde ---");
        }
    }
}
