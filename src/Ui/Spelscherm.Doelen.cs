/*
 * Draws several parts of the main game screen with Unity's immediate-mode GUI: the toolbar
 * buttons, the location panel on the left with an optional minimap, a collapsible goals card, and
 * the formatted job list rows. Costly text work such as truncation, width and height measurement
 * is done in build methods that keep their results in fields and redo it only when the player
 * object, the language or another input changes. The draw methods read those cached values on
 * every GUI pass. TekenDoelen calls BouwDoelen itself before drawing, and the card height it uses
 * comes from the sum BouwDoelen computes. The dice textures are generated once, on first use, and
 * tinted through GUI.color.
 */
using System;
using System.Collections.Generic;
using VeltaVan.Net;
using VeltaVan.Straat;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>
    /// Uw plek en uw klussen. Alle knopbreedtes worden gemeten met Stijl.Breedte. De minikaart gaat mee
    /// in het plekvak wanneer daar genoeg ruimte voor is.
    /// </summary>
    public sealed partial class Spelscherm : MonoBehaviour
    {
        /// <summary>Rij knoppen in de werkbalk; geeft de x links van de knoppen terug.</summary>
        float TekenBovenknoppen(Rect r, Ik ik)
        {
            // Buttons are laid out right to left, starting 10 pixels in from the right edge; each
            // one subtracts its own width and then a 4-pixel gap.
            float x = r.xMax - 10f;
            bool meer = _kennis.MeerZichtbaar(ik, UitslagInBeeld);
            // Clearing the stored rectangle here keeps a rectangle from an earlier frame from
            // lingering while the button is hidden.
            if (!meer) _meerKnop = Rect.zero;
            foreach (string id in BovenKnoppen)
            {
                if (!meer && id != "menu") continue;       // zolang “Meer” verborgen is, staat alleen het menu er
                string label = Taal.T(id);
                // The width is measured from the translated label in the style it is drawn in,
                // plus 6 pixels of padding.
                float b = Stijl.Breedte(label, Stijl.KnopKlein) + 6f;
                x -= b;
                var rect = new Rect(x, r.y + 11f, b, 30f);
                bool isMeer = id == "meer";
                if (isMeer) _meerKnop = rect;
                // The previous enabled state is saved and restored, so an outer disabled state
                // still applies; menu and meer stay usable while a window or the help is open, and
                // the other buttons do not.
                bool o = GUI.enabled;
                GUI.enabled = o && (id == "menu" || id == "meer" || (!VensterOpen && !_hulp.Open));
                // While the navigation is open, the meer button is drawn in the ChipAan style to
                // show that it is toggled on.
                bool gedrukt = GUI.Button(rect, label, isMeer && _nav.Open ? Stijl.ChipAan : Stijl.KnopKlein);
                GUI.enabled = o;
                if (gedrukt)
                {
                    switch (id)
                    {
                        case "menu": OpenMenu(true); break;
                        case "meer":
                            _nav.Open = !_nav.Open;
                            _kennis.Zet("meer_open");
                            if (VrijeLoopbaan(ik)) _kennis.Zet("loopbaan");
                            break;
                        case "kaart": NaarScherm(Scherm.Kaart); break;
                        case "straat_op": OpenStraat(); break;
                    }
                }
                // The news dot sits in the top-right corner of the meer button and shows only
                // while the navigation is closed.
                if (isMeer && !_nav.Open && _nav.Nieuws(ik))
                    Stijl.Stip(new Vector2(rect.xMax - 3f, rect.y + 3f));
                x -= 4f;
            }
            // The result is 4 pixels left of the last button: with r.xMax 800 and a single
            // 60-pixel button, x goes 790, then 730, then 726.
            return x;
        }

        /// <summary>
        /// Keeps the text before the first colon and trims it, so "Bank: north" becomes "Bank";
        /// null or empty gives "".
        /// </summary>
        static string KorteKlusnaam(string naam) => string.IsNullOrEmpty(naam) ? "" : naam.Split(':')[0].Trim();

        /// <summary>De kopregels, opgemaakt en afgekapt in deze taal, éénmaal per speler-stand en taal.</summary>
        Boventekst Boventeksten(Ik ik)
        {
            var b = _boven;
            // The same _boven object is returned and refilled in place, so anyone holding it sees
            // the updated texts after a rebuild.
            if (b.Van == ik && b.TaalCode == Taal.Huidig) return b;
            b.Van = ik;
            b.TaalCode = Taal.Huidig;
            b.Naam = Stijl.Afkappen(ik.straatnaam, Stijl.Titel, 176f);
            b.Niveau = Stijl.Afkappen(Taal.T("niveau_regel_kort", ik.rank, ik.niveau), Stijl.KleinRegel, 176f);
            b.Ervaring = Stijl.Afkappen(Taal.T("ervaring", ik.xp, ik.xp_volgend), Stijl.KleinRegel, 140f);
            string r = Identiteitscherm.Balk(ik);
            // When Balk returns an empty string, no empty size tag is produced.
            b.Opsporing = r.Length > 0 ? "<size=11>" + r + "</size>" : "";
            b.CashKop = "<size=11>" + Taal.T("cash").ToUpperInvariant() + "</size>";
            b.BankKop = "<size=11>" + Taal.T("bank").ToUpperInvariant() + "</size>";
            b.CryptoKop = "<size=11>" + Taal.T("crypto").ToUpperInvariant() + "</size>";
            b.Cash = Opmaak.Geld(ik.geld);
            b.Bank = Opmaak.Geld(ik.wit);
            b.Crypto = Opmaak.Geld(ik.crypto);
            b.CashRegel = "<color=#9c9488>" + Taal.T("cash") + "</color>  " + b.Cash;
            // Each amount is measured in the style it is drawn in (cash in Titel, bank and crypto
            // in Kop), plus 4 pixels.
            b.CashB = Stijl.Breedte(b.Cash, Stijl.Titel) + 4;
            b.BankB = Stijl.Breedte(b.Bank, Stijl.Kop) + 4;
            b.CryptoB = Stijl.Breedte(b.Crypto, Stijl.Kop) + 4;
            return b;
        }

        void TekenDoelen(Ik ik, bool vrij)
        {
            // These rectangles are reset on every pass, so when there is no plan, no stale card
            // area or collect button stays behind.
            _doelenVak = Rect.zero;
            _straat.Bedekt = Rect.zero;
            _eersteInnen = Rect.zero;
            var plan = ik.doelen;
            if (plan?.lopend == null) return;

            // The card sits directly beside the left panel, or at 12 pixels when that panel is
            // collapsed.
            float links = _linksDicht ? 12f : 12f + LinksB + 8f;
            const float boven = 116f;
            float binnen = 272f;
            // Must run before drawing, because it fills _doelKop, the counters, _doelRijen and
            // _doelH that are used below.
            BouwDoelen(ik, binnen);

            float breedte = 300f;
            // When collapsed, only the 32-pixel header is drawn.
            var vak = new Rect(links, boven, breedte, _doelenDicht ? 32f : _doelH);
            Stijl.PaneelVlak(vak);
            // The card rectangle is converted with Aanraak.NaarScherm and handed to
            // _straat.Bedekt.
            _straat.Bedekt = Aanraak.NaarScherm(vak);
            _doelenVak = vak;

            // De titel is een knop: tikken vouwt de hele kaart in of weer uit.
            GUI.Label(new Rect(vak.x + 14f, vak.y + 8f, binnen - 60f, 18f), _doelKop, Stijl.KleinRegel);
            GUI.Label(new Rect(vak.xMax - 84f, vak.y + 8f, 70f, 18f), _doelenDicht ? _doelTellerDicht : _doelTeller, Stijl.KleinRechts);
            // An invisible button over the top 30 pixels toggles the collapsed state; because it
            // returns early, the rows appear from the next pass onward.
            if (GUI.Button(new Rect(vak.x, vak.y, vak.width, 30f), GUIContent.none, GUIStyle.none)) _doelenDicht = !_doelenDicht;
            if (_doelenDicht) return;

            float y = vak.y + 32f;
            foreach (var regel in _doelRijen)
            {
                GUI.Label(new Rect(vak.x + 14f, y, regel.NaamB, 20f), regel.Naam, Stijl.KopRegel);
                if (regel.Klaar)
                {
                    // The collect button is disabled while an action is running or when vrij is
                    // false, and GUI.enabled is set back to true afterwards.
                    GUI.enabled = !ActieBezig && vrij;
                    string innen = Taal.T("innen");
                    float kb = Stijl.Breedte(innen, Stijl.KnopKlein) + 6f;
                    var knop = new Rect(vak.xMax - 14f - kb, y - 2f, kb, 24f);
                    // Remembers only the first collect button drawn in this pass, and only when
                    // vrij is true.
                    if (_eersteInnen.width <= 0f && vrij) _eersteInnen = knop;
                    if (GUI.Button(knop, innen, Stijl.KnopKlein))
                    {
                        _kennis.Zet("innen");
                        // Posts to /api/doelen/{id}/innen; on success the returned player state
                        // goes to Ontvang and its melding is shown in gold, and failures go to
                        // Mislukt.
                        Doe(_api.Post<Ik>("/api/doelen/" + regel.Id + "/innen", null, nieuw =>
                        {
                            Ontvang(nieuw);
                            _melding = "<color=#c9a24f>" + nieuw.melding + "</color>";
                        }, Mislukt));
                    }
                    GUI.enabled = true;
                }
                else if (regel.StandB > 0f)
                {
                    GUI.Label(new Rect(vak.xMax - 14f - regel.StandB, y + 2f, regel.StandB, 18f), regel.Stand, Stijl.KleinRechts);
                }
                // The steps 22, hint height, 2 and 10 here must match the sum BouwDoelen adds to
                // _doelH for each row.
                y += 22f;
                GUI.Label(new Rect(vak.x + 14f, y, binnen, regel.HintH), regel.Hint, Stijl.Klein);
                y += regel.HintH + 2f;
                Stijl.Balk(new Rect(vak.x + 14f, y, binnen, 3f), regel.Voortgang, regel.Klaar ? Stijl.Groen : Stijl.Goud);
                y += 10f;
            }
            if (_doelTitel != null)
            {
                // The title block advances 4 + 4 + 18 before its explanation, which is the 26 that
                // BouwDoelen adds to _doelTitelH.
                y += 4f;
                Stijl.Vlak(new Rect(vak.x + 14f, y, binnen, 1f), Stijl.Rand);
                y += 4f;
                GUI.Label(new Rect(vak.x + 14f, y, binnen, 18f), _doelTitel, Stijl.KleinRegel);
                y += 18f;
                GUI.Label(new Rect(vak.x + 14f, y, binnen, _doelTitelH), _doelTitelUitleg, Stijl.Klein);
            }
        }

        /// <summary>De doelregels, opgemaakt en afgekapt in deze taal, éénmaal per speler-stand en taal.</summary>
        void BouwDoelen(Ik ik, float binnen)
        {
            // Rebuilds only when the player object or the language differs from the last build.
            if (_doelenIk == ik && _doelenTaal == Taal.Huidig) return;
            _doelenIk = ik;
            _doelenTaal = Taal.Huidig;
            var plan = ik.doelen;
            _doelKop = "<color=#c9a24f><size=11>" + Taal.T("doelen_kop", plan.fase_naam.ToUpperInvariant()) + "</size></color>";
            string t = "<size=11>" + Taal.T("doelen_teller", plan.gehaald, plan.totaal) + "</size>  ";
            // The dash is shown while the card is expanded and the plus while it is collapsed.
            _doelTeller = t + "–";    // uitgeklapt: het teken geeft aan wat er gebeurt als er getikt wordt
            _doelTellerDicht = t + "+";

            _doelRijen.Clear();
            // The height starts at 32 for the header line.
            float h = 32f;
            foreach (var d in plan.lopend)
            {
                var regel = new Doelregel { Id = d.id, Klaar = d.klaar, Voortgang = d.voortgang };
                if (d.klaar)
                {
                    // “Innen” wint ruimte van de naam.
                    float innen = Stijl.Breedte(Taal.T("innen"), Stijl.KnopKlein) + 14f;
                    // A finished row gives up the collect button width plus 14 pixels of its name
                    // width; a further 18 is subtracted for the check mark.
                    regel.NaamB = binnen - innen;
                    regel.Naam = "<color=#c9a24f>✓</color> " + Stijl.Afkappen(d.naam, Stijl.KopRegel, regel.NaamB - 18f);
                    regel.Hint = d.beloning ?? "";
                }
                else
                {
                    regel.Stand = d.stand ?? "";
                    // An empty stand gets width 0, so the name takes the full inner width and
                    // TekenDoelen draws no stand label, since it checks StandB > 0.
                    regel.StandB = regel.Stand.Length == 0 ? 0f : Stijl.Breedte(regel.Stand, Stijl.KleinRechts) + 8f;
                    regel.NaamB = binnen - regel.StandB;
                    regel.Naam = Stijl.Afkappen(d.naam, Stijl.KopRegel, regel.NaamB);
                    regel.Hint = d.hint ?? "";
                }
                // The hint is measured at the full inner width, the width TekenDoelen draws it at.
                regel.HintH = Stijl.Hoogte(regel.Hint, Stijl.Klein, binnen);
                // The height adds up exactly the steps that TekenDoelen takes for each row: 22,
                // the hint, 2 and 10. Change the two together.
                h += 22f + regel.HintH + 2f + 10f;
                _doelRijen.Add(regel);
            }
            // Reset first, so a player without a title hides the title block.
            _doelTitel = null;
            if (ik.titel != null)
            {
                _doelTitel = Stijl.Afkappen(Taal.T("titel_regel", ik.titel.naam, ik.titel.zichtbaarheid), Stijl.KleinRegel, binnen);
                _doelTitel = "<color=#c9a24f>" + _doelTitel + "</color>";
                _doelTitelUitleg = "<i>" + ik.titel.uitleg + "</i>";
                _doelTitelH = Stijl.Hoogte(_doelTitelUitleg, Stijl.Klein, binnen);
                h += 6f + _doelTitelH + 20f;
            }
            // With one row whose hint is 14 high and no title: 32 + 22 + 14 + 2 + 10 = 80.
            _doelH = h;
        }

        // Naamregel: hoeveel van deze plek mij kennen, en via wie.
        static (string lang, string uitleg) Naamregel(NaamIk n)
        {
            // The total always comes first; own, people and rumour counts are added only when
            // positive, then joined with " · ".
            var delen = new List<string> { Taal.T("naam_hier", n.totaal) };
            if (n.eigen > 0) delen.Add(Taal.T("naam_zelf", n.eigen));
            if (n.mensen > 0) delen.Add(Taal.T("naam_mensen", n.mensen));
            if (n.gerucht > 0) delen.Add(Taal.T("naam_gerucht", n.gerucht));
            // An unknown source gives an empty string, and the Trim below removes the trailing
            // space it would leave.
            string bron = n.bron switch
            {
                "wijk" => Taal.T("naam_bron_wijk"),
                "vloer" => Taal.T("naam_bron_vloer"),
                "stad" => Taal.T("naam_bron_stad", n.bron_naam),
                _ => ""
            };
            return (string.Join(" · ", delen), (Taal.T("naam_plek_uitleg") + " " + bron).Trim());
        }

        void TekenLinks(Ik ik)                              // plek links, met de minikaart erin als er ruimte is
        {
            // The base 117 is the top 10 plus the six fixed lines (17, 21, 18, 17, 17, 17); each
            // optional line adds 17, local knowledge adds 40, and the button takes 12, its tap
            // height and 12 more, all in drawing order.
            float normaal = 117f + (string.IsNullOrEmpty(ik.bendes?.regel) ? 0 : 17) + (ik.bezoekers > 1.05f ? 17 : 0)
                            + (ik.naam != null && ik.naam.totaal > 0 ? 17 : 0) + (string.IsNullOrEmpty(ik.wereld?.melding) ? 0 : 17)
                            + (string.IsNullOrEmpty(ik.lokale_kennis) ? 0 : 40) + 12 + Aanraak.Tik(28f) + 12f;
            float beschikbaar = Stijl.Basishoogte - Boven - 12f - StatusRuimte;
            // The minimap is a square-ish area capped by the panel's inner width and by the height
            // left after the text, minus 10; it is 0 when the street view is not active.
            float mm = (_straat != null && _straat.Actief) ? Mathf.Min(LinksB - 28f, beschikbaar - normaal - 10f) : 0f;
            // The map is shown only at 90 pixels or more: with 150 pixels spare, mm is at most
            // 140; with 80 spare, mm is 70 and no map is shown.
            float hoog = mm >= 90f ? normaal + mm + 10f : normaal;
            // The panel never grows beyond the available height.
            var links = new Rect(12f, Boven, LinksB, Mathf.Min(hoog, beschikbaar));
            Stijl.PaneelVlak(links);
            float y = links.y + 10f;
            // Only the first three lines leave room for the close tab; the later lines use the
            // full inner width.
            float breedte = links.width - 28f - SluitTabB;   // ruimte voor de sluittab
            GUI.Label(new Rect(links.x + 14f, y, breedte, 18f), "<size=11>" + Taal.T("je_plek").ToUpperInvariant() + "</size>", Stijl.Klein); y += 17f;
            GUI.Label(new Rect(links.x + 14f, y, breedte, 22f), ik.locatie?.wijk_naam + (string.IsNullOrEmpty(ik.locatie?.bekend) ? "" : " <size=12><color=#9c9488>· " + ik.locatie.bekend + "</color></size>"), Stijl.Kop); y += 21f;
            string regio = ik.locatie == null ? "" : ik.locatie.stad + ", " + ik.locatie.provincie + ", " + ik.locatie.land;
            GUI.Label(new Rect(links.x + 14f, y, breedte, 18f), regio, Stijl.Klein); y += 18f;
            GUI.Label(new Rect(links.x + 14f, y, links.width - 28f, 18f), Taal.T("plek_regel", ik.specialiteit, ik.toezicht, ik.anonimiteit), Stijl.Klein); y += 17f;
            GUI.Label(new Rect(links.x + 14f, y, links.width - 28f, 18f), Stijl.Afkappen(Taal.T("rivaliteit_regel", ik.rivaliteit, ik.gewond_kans), Stijl.KleinRegel, links.width - 28f), Stijl.KleinRegel); y += 17f;
            if (!string.IsNullOrEmpty(ik.bendes?.regel))
            {
                string bendeRegel = Stijl.Afkappen(ik.bendes.regel, Stijl.KleinRegel, links.width - 28f);
                // Gang level 3 or higher is shown in red, and the hover tooltip carries the gang
                // explanation.
                GUI.Label(new Rect(links.x + 14f, y, links.width - 28f, 18f), new GUIContent(ik.bendes.niveau >= 3 ? "<color=#e0705e>" + bendeRegel + "</color>" : bendeRegel, ik.bendes.uitleg), Stijl.KleinRegel); y += 17f;
            }
            if (ik.bezoekers > 1.05f)
            {
                GUI.Label(new Rect(links.x + 14f, y, links.width - 28f, 18f), Taal.T("bezoekers_regel", Opmaak.Getal(ik.bezoekers)), Stijl.Klein); y += 17f;
            }
            GUI.Label(new Rect(links.x + 14f, y, links.width - 28f, 18f), Taal.T("zorg_regel", ik.zorg, ik.sociale_controle), Stijl.Klein); y += 17f;
            if (ik.naam != null && ik.naam.totaal > 0)
            {
                var (lang, uitleg) = Naamregel(ik.naam);
                GUI.Label(new Rect(links.x + 14f, y, links.width - 28f, 18f), new GUIContent(Stijl.Afkappen(lang, Stijl.Klein, links.width - 28f), uitleg), Stijl.Klein); y += 17f;
            }
            if (!string.IsNullOrEmpty(ik.wereld?.melding))
            {
                string wereld = Stijl.Afkappen(ik.wereld.melding, Stijl.Klein, links.width - 28f);
                GUI.Label(new Rect(links.x + 14f, y, links.width - 28f, 18f), new GUIContent("<color=#c9a24f>" + wereld + "</color>", ik.wereld.melding), Stijl.Klein); y += 17f;
            }
            if (!string.IsNullOrEmpty(ik.lokale_kennis))
            {
                // Local knowledge sits 6 pixels lower in a 34-pixel box, matching the 40 counted
                // in normaal.
                GUI.Label(new Rect(links.x + 14f, y + 6f, links.width - 28f, 34f), Taal.T("lokale_kennis_regel", ik.lokale_kennis, ik.lokale_kennis_dagen), Stijl.Klein);
                y += 40f;
            }
            string jij = Taal.T("jij_meer");
            if (GUI.Button(new Rect(links.x + 14f, y + 12f, Mathf.Min(links.width - 28f, Stijl.Breedte(jij, Stijl.KnopKlein) + 16f), Aanraak.Tik(28f)), jij, Stijl.KnopKlein)) WisselJij();
            // Placed below the button at the same offsets that normaal adds.
            if (mm >= 90f) _straat.TekenMinikaartIn(new Rect(links.x + 14f, y + 12f + Aanraak.Tik(28f) + 12f, links.width - 28f, mm));
        }

        /// <summary>
        /// Opening closes the other windows and the navigation first, so only this window is open;
        /// pressing again closes it.
        /// </summary>
        void WisselRangen() { if (_rangen.Open) _rangen.Sluit(); else { SluitVensters(); _nav.Open = false; _rangen.Wissel(); } }
        void WisselJij() { if (_jij.Open) _jij.Sluit(); else { SluitVensters(); _nav.Open = false; _jij.Wissel(); } }

        // Een dobbelsteen: een afgeronde steen, gevuld als hij aan staat, met vijf ogen erop.
        static void TekenDobbelsteen(Rect r, bool aan)
        {
            // The caller's GUI.color is saved and restored at the end.
            Color was = GUI.color;
            Color lijn = aan ? Stijl.Goud : new Color(0.78f, 0.74f, 0.66f);
            GUI.color = lijn; GUI.DrawTexture(r, aan ? SteenVlak : SteenRand);
            // The pips are dark on a filled die and the outline colour on an empty one.
            GUI.color = aan ? new Color(0.08f, 0.07f, 0.06f) : lijn;
            // The pip size is 20% of the die width; the five positions are the four corners at
            // 0.29 and 0.71 plus the centre.
            float punt = r.width * 0.2f;
            foreach (var p in new[] { (0.29f, 0.29f), (0.71f, 0.29f), (0.5f, 0.5f), (0.29f, 0.71f), (0.71f, 0.71f) })
                GUI.DrawTexture(new Rect(r.x + r.width * p.Item1 - punt / 2f, r.y + r.height * p.Item2 - punt / 2f, punt, punt), Stip);
            GUI.color = was;
        }

        /// <summary>Afgeronde vormen voor de dobbelsteen: wit, in vast formaat, gekleurd via GUI.color.</summary>
        static Texture2D Stip => _stip ??= Rond(32, 0.5f, false);
        static Texture2D SteenVlak => _steenVlak ??= Rond(48, 0.22f, false);
        static Texture2D SteenRand => _steenRand ??= Rond(48, 0.22f, true);
        /// <summary>
        /// Builds a white rounded square from a signed distance: hw is the corner radius in pixels
        /// and d is each pixel centre's distance to the edge, negative inside; alpha 0.5 − d gives
        /// a one-pixel soft edge, and with n 48 and hoek 0.22, hw is 10.56.
        /// </summary>
        static Texture2D Rond(int n, float hoek, bool rand)
        {
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            float m = n / 2f, hw = hoek * n;
            for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                float dx = Mathf.Abs(x + 0.5f - m) - (m - hw), dy = Mathf.Abs(y + 0.5f - m) - (m - hw);
                float d = new Vector2(Mathf.Max(dx, 0f), Mathf.Max(dy, 0f)).magnitude + Mathf.Min(Mathf.Max(dx, dy), 0f) - hw;
                float a = Mathf.Clamp01(0.5f - d);
                // For an outline, pixels more than 0.09·n inside the edge (about 4.3 pixels at 48)
                // fade to zero, leaving a ring.
                if (rand) a = Mathf.Min(a, Mathf.Clamp01(d + n * 0.09f + 0.5f));
                t.SetPixel(x, y, new Color(1f, 1f, 1f, a));
            }
            // Apply uploads the pixels set above to the texture.
            t.Apply();
            return t;
        }

        /// <summary>De klussenrijen pas weer opmaken als er iets aan hun gegevens of hun breedte is veranderd.</summary>
        void BouwRijen(Ik ik, float rijBreedte)
        {
            // Any change in the list object, the player, the sort order, the language or the
            // filter triggers a rebuild; the width is compared approximately, since it is a float.
            if (_rijenLijst == _lijst && _rijenIk == ik && _rijenSort == _sortering && _rijenTaal == Taal.Huidig
                && _rijenFilter == _loopbaanFilter && Mathf.Approximately(_rijenBreedte, rijBreedte)) return;
            _rijenLijst = _lijst;
            _rijenIk = ik;
            _rijenSort = _sortering;
            _rijenTaal = Taal.Huidig;
            _rijenFilter = _loopbaanFilter;
            _rijenBreedte = rijBreedte;

            // With no list, the scale arrays become empty.
            var schalen = _lijst?.schalen ?? Array.Empty<SchaalTelling>();
            _schaalLabels = new string[schalen.Length];
            _schaalB = new float[schalen.Length];
            for (int i = 0; i < schalen.Length; i++)
            {
                var sc = schalen[i];
                // Closed scales are greyed and show the rank from which they open.
                _schaalLabels[i] = sc.open ? sc.naam : "<color=#6f685e>" + sc.naam + " <size=10>" + Taal.T("vanaf_rank", sc.rank) + "</size></color>";
                _schaalB[i] = Stijl.ChipBreedte(_schaalLabels[i]) + 10f;
            }
            _telling = _lijst == null ? Taal.T("laden") : Taal.T("klussen_telling", _lijst.mogelijk, _lijst.totaal);
            string naam = Taal.T("alle_loopbanen");
            // When several careers match, the last match's name is used; with no match, the label
            // reads all careers.
            foreach (var loopbaan in ik.loopbanen ?? Array.Empty<Loopbaan>()) if (loopbaan.id == _loopbaanFilter) naam = loopbaan.naam;
            _filterLabel = naam + " ▾";
            _zoekHint = "<color=#6b6f75>" + Taal.T("zoeken") + "</color>";

            _rijen.Clear();
            // Sorting by experience swaps the figures: experience becomes the big gold figure and
            // the loot moves to the small line.
            bool opXp = _sortering == Sortering.Ervaring;
            float linksBreedte = rijBreedte - 90f;
            foreach (var k in _lijst?.klussen ?? Array.Empty<Klus>())
            {
                var rij = new KlusRij
                {
                    Id = k.id, Kan = k.kan, Erheen = k.erheen,
                    HierNiet = !k.kan && !k.erheen && ik.status == "vrij",
                    PlekId = k.MetPlek ? k.plek.id : "",
                    Tekort = k.tekort ?? Array.Empty<string>(),
                    PlekLabel = k.MetPlek ? (string.IsNullOrEmpty(k.plek.plek_naam) ? k.plek.naam : k.plek.plek_naam) : "",
                    Varianten = k.varianten != null && k.varianten.Length > 1 ? k.varianten : null,
                    Groep = k.naam,
                    Wagen = k.MetPlek && k.plek.wagen,
                    Lon = k.MetPlek ? k.plek.lon : 0, Lat = k.MetPlek ? k.plek.lat : 0,
                };
                // Chance colours: 75 and up green, 50 to 74 gold, below that red; a chance of 60
                // shows gold.
                string kans = k.kans >= 75 ? "#7fa66a" : k.kans >= 50 ? "#c9a24f" : "#c8553d";
                string geld = Opmaak.Geld(k.buit);
                string buit = opXp ? Taal.T("buit_kort", geld) : geld, xp = Taal.T("xp_kort", Opmaak.Getal(k.xp));
                rij.Groot = "<color=#c9a24f>" + (opXp ? xp : buit) + "</color>";
                rij.Kans = "<color=" + kans + ">" + Taal.T("kans_kort", k.kans) + "</color>";
                rij.Klein = opXp ? buit : xp;
                float rechtsB = Stijl.Breedte(rij.Groot, Stijl.KopRechts);
                float onderB = Mathf.Max(Stijl.Breedte(rij.Kans, Stijl.KleinRechts), Stijl.Breedte(rij.Klein, Stijl.KleinRechts));
                // The right column is as wide as the wider of its two lines, plus 2.
                rij.RechtsB = Mathf.Max(rechtsB, onderB) + 2f;
                // The name sits beside the big right-hand figure and the second line beside the
                // smaller pair, so each line gets its own width. Both subtract the 90 pixels
                // reserved earlier and a 22-pixel margin.
                rij.NaamB = linksBreedte - rechtsB - 22f;
                rij.OnderB = linksBreedte - onderB - 22f;
                bool verleid = k.verleiding || Familiascherm.VoorClan(k.id);
                if (verleid)
                {
                    string vlag = k.verleiding ? "<color=#c9a24f>" + Taal.T("snel_geld") + ":</color> " : "<color=#c9a24f>" + Familiascherm.VoorClanLabel + ":</color> ";
                    // The flag's width is subtracted so that flag and truncated name together fit
                    // NaamB.
                    rij.Naam = vlag + Stijl.Afkappen(k.naam, Stijl.KopRegel, rij.NaamB - Stijl.Breedte(vlag, Stijl.KopRegel));
                }
                else
                    rij.Naam = Stijl.Afkappen(k.naam, Stijl.KopRegel, rij.NaamB);
                string laag = k.loopbaan;
                if (rij.Varianten != null) laag += " · <color=#e3c27a>" + Taal.T("varianten_kort", rij.Varianten.Length) + "</color>";
                if (k.mist != null && k.mist.Length > 0) laag += " · <color=#c8553d>" + Taal.T("mist_kort", string.Join(", ", k.mist)) + "</color>";
                // A place on the job takes precedence: the shortage hint appears only when there
                // is no place id.
                if (k.MetPlek && !string.IsNullOrEmpty(k.plek.id)) laag += " · " + PlekRegel(k.plek);
                else if (!k.kan && rij.Tekort.Length > 0) laag += " · <color=#c8553d>" + Taal.T("tekort_hint") + "</color>";
                rij.Onder = Stijl.Afkappen(laag, Stijl.KleinRegel, rij.OnderB);
                rij.Regel3 = Opmaak.Tijd(k.duur) + " · " + Taal.T("hitte_kort", Opmaak.Getal(k.hitte));
                _rijen.Add(rij);
            }
        }

        /// <summary>
        /// When Erheen is set, one shortage is tolerated: with Erheen and one shortage there is no
        /// popup, and with two there is.
        /// </summary>
        static bool HeeftPopup(KlusRij kl) => kl.Tekort.Length > (kl.Erheen ? 1 : 0);

        /// <summary>De rij met dezelfde id in de nieuwe lijst, of null als die er niet meer is.</summary>
        KlusRij Zelfde(KlusRij oud)
        {
            // The same object is kept while it is still in the list; otherwise the row with a
            // matching id is returned, or null when that id is gone or the input is null.
            if (oud == null || _rijen.Contains(oud)) return oud;
            foreach (var rij in _rijen) if (rij.Id == oud.Id) return rij;
            return null;
        }
    }
}
