/*
 * Declares the JsonUtility data shapes exchanged with the server for pairing codes, recovery
 * codes, device lists, account summaries and login replies; their field names serve as the JSON
 * keys. DitApparaat supplies the platform and device-name strings that Api.Verstuur sends as
 * X-Platform and X-Apparaat headers, and each is omitted when empty.
 */
using System;
using System.Text;
using UnityEngine;

namespace VeltaVan.Net
{
    [Serializable]
    public sealed class Koppelcode
    {
        public string code;
        public int minuten;
        public int seconden;
    }

    [Serializable]
    public sealed class CodeInvoer
    {
        public string code;
    }

    [Serializable]
    public sealed class Herstelcode
    {
        public string code;
    }

    [Serializable]
    public sealed class ApparaatRij
    {
        public int id;

        public string naam;
        public string platform;
        public string soort;
        public string aangemaakt;
        public string gezien;
        public bool dit;
    }

    [Serializable]
    public sealed class AccountOverzicht
    {
        public ApparaatRij[] apparaten;
        public bool herstelcode;
        public string herstelcode_sinds;

        public string soort;

        public int afgemeld;

        public bool zelf;
    }

    [Serializable]
    public sealed class BinnenAntwoord
    {
        public string token;
        public Ik ik;
        public string herstelcode;
    }

    public static class DitApparaat
    {
        static string _naam;

        public static string Platform
        {
            // Recomputed on every read from Unity's runtime values. The mapping itself is in
            // PlatformVan, which depends only on its arguments.
            get => PlatformVan(Application.platform, Application.isEditor,
                               SystemInfo.deviceModel);
        }

        public static string PlatformVan(RuntimePlatform p, bool editor, string model)
        {
            // The editor check comes first, so an editor running on any OS reports "editor".
            if (editor) return "editor";
            switch (p)
            {
                case RuntimePlatform.WindowsPlayer:    return "windows";
                case RuntimePlatform.OSXPlayer:        return "mac";
                case RuntimePlatform.LinuxPlayer:      return "linux";
                case RuntimePlatform.Android:          return "android";
                case RuntimePlatform.IPhonePlayer:
                    // The iOS player is split by model name: a model that starts with "ipad", in
                    // any letter case, gives "ipad", and anything else, including a null model,
                    // gives "iphone".
                    return (model ?? "").StartsWith("iPad", StringComparison.OrdinalIgnoreCase)
                        ? "ipad" : "iphone";
                // Unlisted platforms yield an empty string, which leaves the header out.
                default:                               return "";
            }
        }

        public static string Naam
        {
            get
            {
                // Computed once and cached in _naam. Mobile devices use the hardware model, and
                // other platforms use the device name.
                if (_naam == null)
                {
                    _naam = Schoon(Application.isMobilePlatform
                        ? SystemInfo.deviceModel
                        : SystemInfo.deviceName);
                }
                return _naam;
            }
        }

        /// <summary>
        /// Keeps only printable ASCII (codes 32 to 126), trims the result and cuts it to 64
        /// characters; null becomes "". For example, "\tMy PC é " loses the tab and the é, and then
        /// trims to "My PC".
        /// </summary>
        public static string Schoon(string tekst)
        {
            var sb = new StringBuilder();
            string ruw = tekst ?? "";
            for (int i = 0; i < ruw.Length; i++)
            {
                char c = ruw[i];
                if (c < 32 || c >= 127) continue;
                sb.Append(c);
            }
            string r = sb.ToString().Trim();
            return r.Length <= 64 ? r : r.Substring(0, 64);
        }
    }
}
