/*
 * Draws the property window and the log window of the game screen with Unity's immediate-mode GUI,
 * and builds the status texts and the bar animation for a failed job. TekenPanden reads the stored
 * _panden response and lays out two scroll lists: property types for sale here and properties
 * already owned. Its buttons go through PandActie or hand over to the staff screen. OpenLogboek
 * toggles _logboek and fetches the job log and the message stream separately. TekenLogboek shows
 * the job list only under the "klussen" filter and the messages otherwise, with MeerLogboek
 * appending further pages.
 */
using System;
using System.Linq;
using UnityEngine;
using VeltaVan.Net;

namespace VeltaVan.Ui
{
	public sealed partial class Spelscherm : MonoBehaviour
	{
		/// <summary>Hoeveel een pand per ronde opbrengt. Een pand dat loon eist telt dat er netto van af.</summary>
		public static long BedragPerRonde(PandSoort p) => p.huur > 0 ? p.huur : (p.personeel_max > 0 ? p.netto_vol : p.winst);

		/// <summary>
		/// Expects _panden to be set on entry; the close branch clears it and returns before
		/// anything else reads it.
		/// </summary>
		void TekenPanden(float breedte, Ik ik)
		{
			var venster = Stijl.Venster(breedte, 1200, Taal.T("panden"), out var dicht, Boventeksten(ik).CashRegel, Hulp.HoofdstukVan("panden"));
			if (dicht) { _panden = null; return; }
			// De vastgoedmarkt kleurt mee: groen als de prijzen stijgen, rood als ze dalen.
			var uitleg = Taal.T("panden_uitleg", Opmaak.Ronde(_panden.ronde_uur)) + " " + Taal.T("panden_uitleg_onderhoud");
			// The market line is optional: without a market object or without text, the
			// explanation stays as it is.
			var m = _panden.vastgoed;
			if (m != null && !string.IsNullOrEmpty(m.tekst))
			{
				// Only "stijgt" gives green and "daalt" gives red; any other direction, including
				// null, falls back to gold.
				var kleur = m.richting == "stijgt" ? "#7fa66a" : m.richting == "daalt" ? "#c8553d" : "#c9a24f";
				uitleg += "  <color=" + kleur + ">" + m.tekst + "</color>";
			}
			// At least 20 pixels high, so an unmeasurable text still reserves one line above the
			// lists.
			var uitlegHoogte = Mathf.Max(20, Stijl.Hoogte(uitleg, Stijl.Klein, venster.width - 40));
			GUI.Label(new Rect(venster.x + 20, venster.y + 52, venster.width - 40, uitlegHoogte), uitleg, Stijl.Klein);

			// A missing list counts as empty, and geen then switches the layout to stacked and
			// ends drawing after the left list.
			var mijn = _panden.mijn ?? System.Array.Empty<MijnPand>();
			var geen = mijn.Length == 0;

			// Links wat hier te koop is, rechts wat je al hebt; zonder bezit of op een smal scherm onder elkaar.
			var smal = geen || venster.width < 1100;
			// Side by side, the left list gets 58% of the width left after margins and the
			// 14-pixel gap; for example, a width of 1400 gives round(1366 × 0.58) = 792.
			var linkerBreedte = smal ? venster.width - 20 : Mathf.Round((venster.width - 34) * 0.58f);
			var bovenY = venster.y + 52 + uitlegHoogte + 8;
			// Without any property, the bottom 70 pixels stay free for the "none" message.
			// Stacked, the left list takes 60% of the remaining height, so with 1010 pixels left
			// it gets 600. Side by side it takes the full height.
			var linkerHoogte = geen ? venster.yMax - bovenY - 70 : (smal ? Mathf.Round((venster.yMax - bovenY - 10) * 0.6f) : venster.yMax - bovenY - 10);

			var links = new Rect(venster.x + 10, bovenY, linkerBreedte, linkerHoogte);
			Stijl.Sectie(new Rect(links.x + 6, links.y, links.width - 12, 22), Taal.T("panden_hier", _panden.wijk, Opmaak.Aantal(_panden.inwoners)));
			var soorten = _panden.hier ?? System.Array.Empty<PandSoort>();
			var elders = _panden.elders ?? System.Array.Empty<PandElders>();

			// The 26 pixels skip the section header; 18 of the width is kept for the vertical
			// scrollbar.
			var raster = new Rect(links.x, links.y + 26, links.width, links.height - 26);
			var rekendBreedte = raster.width - 18;
			// Text gets what remains after the 106-pixel image column, the 170 button, the 130
			// income column and 16 spacing; a 792 list gives 774 − 422 = 352.
			var tekstBreedte = rekendBreedte - 106 - 170 - 130 - 16;
			var regelHoogten = new float[soorten.Length];
			float totaal = 0;
			for (var inx = 0; inx < soorten.Length; inx++)
			{
				// Heights are measured before the scroll view opens because its content rectangle
				// needs the total. A row is at least 64 so the 52-high image fits, and otherwise
				// 30 for the title plus the description plus 8.
				regelHoogten[inx] = Mathf.Max(64, 30 + Stijl.Hoogte(PandRegel(soorten[inx]), Stijl.Klein, tekstBreedte) + 8);
				totaal += regelHoogten[inx] + 4;
			}
			// Room for the "elsewhere" block: 30 for its header plus 22 per property, matching the
			// increments when it is drawn.
			var extra = elders.Length > 0 ? 30 + elders.Length * 22 : 0;
			var rek = new Rect(0, 0, rekendBreedte, totaal + extra);
			// The returned position is kept in the field so the scroll offset survives into the
			// next redraw.
			_pandScrollHier = Aanraak.BeginScrollView(raster, _pandScrollHier, rek);
			float y = 0;
			var rij = 0;
			foreach (var p in soorten)
			{
				var r = new Rect(0, y, rek.width, regelHoogten[rij]);
				y += regelHoogten[rij] + 4;
				// The current colour is saved because unbuyable rows are drawn at 60% alpha;
				// restoring it afterwards keeps later rows and windows from being dimmed.
				var vorigeKleur = GUI.color;
				if (!p.kan) GUI.color = new Color(1, 1, 1, 0.6f);
				Stijl.RijVlak(r, rij);
				// The last argument marks the image as owned when the player has at least one.
				BeeldBank.TekenOfLetter(new Rect(r.x + 4, r.y + 6, 92, 52), BeeldBank.Pand(p.soort), p.naam, p.jij > 0);
				var tx = r.x + 106;
				var bezit = p.jij > 0 ? "  <color=#7fa66a>" + Taal.T("panden_aantal", p.jij, p.vrij) + "</color>" : "";
				GUI.Label(new Rect(tx, r.y + 4, tekstBreedte, 22), Stijl.Afkappen(p.naam + bezit, Stijl.KopRegel, tekstBreedte), Stijl.KopRegel);
				GUI.Label(new Rect(tx, r.y + 28, tekstBreedte, regelHoogten[rij] - 30), PandRegel(p), Stijl.Klein);
				// Income is shown only for a type with places and a positive amount from
				// BedragPerRonde.
				var perRonde = BedragPerRonde(p);
				if (p.plekken > 0 && perRonde > 0)
				{
					GUI.Label(new Rect(r.xMax - 170 - 130 - 12, r.y + 6, 130, 22), "<color=#c9a24f>+" + Opmaak.Geld(perRonde) + "</color>", Stijl.KopRechts);
					GUI.Label(new Rect(r.xMax - 170 - 130 - 12, r.y + 30, 130, 18), Taal.T("per_ronde"), Stijl.KleinRechts);
				}
				// With a rank too low, the button shows the "from" text (or the rank name) without
				// trailing dots, and the price moves to the small line below the button.
				var genoeg = ik.rank_nr >= p.rank;
				var tekst = genoeg ? Opmaak.Geld(p.prijs) : (p.vanaf ?? p.rank_naam).TrimEnd('.');

				// Buying is blocked while another action runs or the server marks the type as
				// unavailable; enabled is reset right after so later controls are not disabled
				// too.
				GUI.enabled = p.kan && !ActieBezig;
				if (GUI.Button(new Rect(r.xMax - 170 - 6, r.y + 12, 170, 36), tekst, genoeg ? Stijl.Knop : Stijl.Chip))
					PandActie("/api/panden/kopen/" + p.soort);
				GUI.enabled = true;
				// Wat de rank kost, staat onder de knop, niet ernaast.
				if (!genoeg) GUI.Label(new Rect(r.xMax - 170 - 6, r.y + 48, 170, 16), Opmaak.Geld(p.prijs), Stijl.KleinRechts);

				// Restores the colour saved for this row before moving to the next one.
				GUI.color = vorigeKleur;
				rij++;
			}
			// The other-location list continues at the y reached after the last row, inside the
			// extra height counted earlier.
			if (elders.Length > 0)
			{
				Stijl.Sectie(new Rect(6, y + 4, rek.width - 12, 22), Taal.T("panden_elders"));
				y += 30;
				foreach (var pand in elders) { GUI.Label(new Rect(12, y, rek.width - 24, 20), "<color=#e3c27a>" + pand.naam + "</color>  <color=#9c9488>" + pand.waar + "</color>", Stijl.Klein); y += 22; }
			}
			// Closes the scroll view opened for the left list; the early return below comes after
			// this, so begin and end stay paired.
			GUI.EndScrollView();

			// Stacked, the owned list sits 12 pixels under the left list; otherwise it sits 14
			// pixels to the right and fills the remaining width.
			var rechts = smal
				? new Rect(links.x, links.yMax + 12, links.width, venster.yMax - 10 - (links.yMax + 12))
				: new Rect(links.xMax + 14, bovenY, venster.xMax - 10 - (links.xMax + 14), venster.yMax - bovenY - 10);
			// Without property, only the message is drawn and no second scroll view is opened.
			if (geen) { GUI.Label(new Rect(rechts.x + 6, rechts.y, rechts.width - 12, 40), "<color=#9c9488>" + Taal.T("panden_geen") + "</color>", Stijl.Tekst); return; }

			Stijl.Sectie(new Rect(rechts.x + 6, rechts.y, rechts.width - 12, 22), Taal.T("panden_mijn", Opmaak.Geld(_panden.per_ronde)));
			var raster2 = new Rect(rechts.x, rechts.y + 26, rechts.width, rechts.height - 26);
			// Every owned row uses a fixed 96 pixels (92 plus a 4 gap), so three properties give
			// 288.
			var rek2 = new Rect(0, 0, raster2.width - 18, mijn.Length * 96);
			_pandScrollMijn = Aanraak.BeginScrollView(raster2, _pandScrollMijn, rek2);
			for (var inx = 0; inx < mijn.Length; inx++)
			{
				var r = new Rect(0, inx * 96, rek2.width, 92);
				Stijl.RijVlak(r, inx);
				BeeldBank.TekenOfLetter(new Rect(r.x + 4, r.y + 4, 84, 84), BeeldBank.Pand(mijn[inx].soort), mijn[inx].naam);
				var tx = r.x + 98;
				var ruimte = r.width - 98;
				GUI.Label(new Rect(tx, r.y + 4, ruimte - 140, 22), Stijl.Afkappen(mijn[inx].naam, Stijl.KopRegel, ruimte - 150), Stijl.KopRegel);
				// Current value and purchase price are shown only when the value is positive.
				var plaats = mijn[inx].waarde > 0
					? mijn[inx].plaats + "  ·  " + Taal.T("panden_waarde", Opmaak.Geld(mijn[inx].waarde), Opmaak.Geld(mijn[inx].aankoop))
					: mijn[inx].plaats;
				GUI.Label(new Rect(tx, r.y + 24, ruimte - 140, 18), Stijl.Afkappen(plaats, Stijl.KleinRegel, ruimte - 140), Stijl.KleinRegel);
				GUI.Label(new Rect(r.xMax - 140, r.y + 4, 130, 22), NettoTekst(mijn[inx].netto), Stijl.KopRechts);
				// Only "wit" gives the white-money label; any other value is shown as black money.
				GUI.Label(new Rect(r.xMax - 140, r.y + 26, 130, 18), Taal.T(mijn[inx].geld == "wit" ? "panden_wit_kort" : "panden_zwart_kort"), Stijl.KleinRechts);
				// An arrears count switches the line to red with the working level; otherwise it
				// shows the maintenance cost per round.
				var huidige = mijn[inx].onderhoud_achterstand > 0
					? "<color=#c8553d>" + Taal.T("onderhoud_achterstand", mijn[inx].werking) + "</color>"
					: "<color=#9c9488>" + Taal.T("onderhoud_ronde", Opmaak.Geld(mijn[inx].onderhoud)) + "</color>";
				// The staff text turns red when personeel_mist is set and is left out when the
				// server sends none.
				var plekken = !string.IsNullOrEmpty(mijn[inx].personeel_tekst)
					? "  ·  <color=" + (mijn[inx].personeel_mist ? "#c8553d" : "#9c9488") + ">" + mijn[inx].personeel_tekst + "</color>"
					: "";
				GUI.Label(new Rect(tx, r.y + 44, ruimte - 140, 18), Stijl.Afkappen(huidige + plekken, Stijl.KleinRegel, ruimte - 140), Stijl.KleinRegel);
				// Lopend werk gaat voor; anders de laatste regel uit het logboek van het pand.
				var regel = !string.IsNullOrEmpty(mijn[inx].werk)
					? "<color=#e3c27a>" + mijn[inx].werk + "</color>"
					: mijn[inx].logboek != null && mijn[inx].logboek.Length > 0
						? mijn[inx].logboek[0] : "";
				// Narrower than the lines above, so the text stops before the sell and staff chips
				// on the same height.
				GUI.Label(new Rect(tx, r.y + 66, ruimte - 340, 18), Stijl.Afkappen(regel, Stijl.KleinRegel, ruimte - 340), Stijl.KleinRegel);
				var verkopen = Taal.T("verkopen", Opmaak.Geld(mijn[inx].verkopen));
				var vb = Stijl.ChipBreedte(verkopen) + 8;
				// Both chips share this enabled state, which is reset once they are drawn.
				GUI.enabled = !ActieBezig;
				if (GUI.Button(new Rect(r.xMax - 8 - vb, r.y + 54, vb, 28), verkopen, Stijl.Chip)) PandActie($"/api/panden/{mijn[inx].id}/verkopen");
				var personeel = Taal.T("panden_personeel");
				var pb = Stijl.ChipBreedte(personeel) + 8;
				// The property window is closed first and the staff screen opened for this
				// property; the loop still finishes from the local array, and the scroll view is
				// still closed.
				if (GUI.Button(new Rect(r.xMax - 14 - vb - pb, r.y + 54, pb, 28), personeel, Stijl.Chip))
				{
					_panden = null;
					_imperium.OpenPersoneel(mijn[inx].id);
				}
				GUI.enabled = true;
			}
			GUI.EndScrollView();
		}

		/// <summary>
		/// Used both to measure row heights and to draw them, so both calls must produce the same
		/// text for the same type.
		/// </summary>
		static string PandRegel(PandSoort p)
		{
			var geld = Taal.T(p.geld == "wit" ? "panden_wit" : "panden_zwart");
			// Occupancy appears only when the type has places at all.
			var plek = p.plekken > 0 ? Taal.T("panden_bezet", p.plekken, p.npc, p.spelers, p.vrij) : "";
			// Wat je nog mist staat in de knop, dus hier hoeft niet nog eens de volle reden; wel als je het vol hebt.
			var reden = !p.kan && !string.IsNullOrEmpty(p.reden) && p.reden != p.vanaf ? "<color=#c8553d>" + p.reden + "</color>\n" : "";
			var onderhoud = p.onderhoud > 0 ? "\n" + Taal.T("onderhoud_ronde", Opmaak.Geld(p.onderhoud)) : "";
			var mensen = p.personeel_max > 0 ? "\n" + PersoneelRegel(p.personeel_min, p.personeel_max, p.loon_vol) : "";
			// Order: the red reason line, then either the money kind alone or occupancy · money
			// kind, then maintenance and staff, each on its own line.
			return reden + (string.IsNullOrEmpty(plek) ? geld : plek + "  ·  " + geld) + onderhoud + mensen;
		}

		/// <summary>Hoeveel personeel een pand vraagt, met het loon erbij als dat er is.</summary>
		public static string PersoneelRegel(int min, int max, long loon)
		{
			// A range is shown only when min is positive and below max: 2 and 4 give a range,
			// while 0 and 3, or 4 and 4, show just the max.
			var ruimte = min > 0 && min < max ? Taal.T("panden_man", min, max) : Taal.T("panden_man_een", max);
			// The wage is appended only when it is positive.
			return loon > 0 ? ruimte + "  ·  " + Taal.T("panden_loon", Opmaak.Geld(loon)) : ruimte;
		}

		/// <summary>Wat een pand netto oplevert; onder nul een verlies, in rood met een minteken.</summary>
		internal static string NettoTekst(long netto) => netto < 0
			? "<color=#c8553d>" + Taal.T("panden_netto", Opmaak.Geld(-netto)).Replace("+", "−") + "</color>"
			: "<color=#c9a24f>" + Taal.T("panden_netto", Opmaak.Geld(netto)) + "</color>";

		// ── Logboek ──────────────────────────────────────────────────────────

		void OpenLogboek()
		{
			// A second call acts as a toggle and closes the open log.
			if (_logboek != null) { _logboek = null; return; }
			// The first 100 entries are fetched; a successful load also scrolls back to the top,
			// and a failure only sets the notice.
			StartCoroutine(_api.Get<Logboek>("/api/logboek?aantal=100",
				l => { _logboek = l; _logScroll = Vector2.zero; }, (_, t) => _melding = t));
			// Apart opgehaald: de klussen hoeven niet op de berichten te wachten.
			StartCoroutine(_api.Get<Logstroom>("/api/berichten",
				b => _logBerichten = b, (_, t) => _melding = t));
		}

		/// <summary>De soorten als iets om op te tikken; het aantal van de berichten per soort komt mee in de tekst.</summary>
		float TekenLogfilter(Rect r)
		{
			var x = r.x;
			// Two fixed choices come first, then one chip per message kind with a positive count.
			var soorten = new System.Collections.Generic.List<System.ValueTuple<string, string>> { ("klussen", Taal.T("logboek_klussen")), ("alles", Taal.T("logboek_alles")) };
			foreach (var b in _logBerichten?.soorten ?? System.Array.Empty<BerichtSoort>())
				if (b.aantal > 0) soorten.Add((b.id, $"{b.naam} {b.aantal}"));
			foreach (var (id, label) in soorten)
			{
				var breedte = Stijl.ChipBreedte(label) + 16;
				// Chips that no longer fit are dropped, together with all those after them, rather
				// than wrapped.
				if (x + breedte > r.xMax) break;
				// Clicking the chip that is already active changes nothing; a new choice resets
				// the scroll position.
				if (Stijl.ChipKnop(new Rect(x, r.y, breedte, 26), label, _logSoort == id) && _logSoort != id)
				{ _logSoort = id; _logScroll = Vector2.zero; }
				x += breedte + 6;
			}
			// The height is fixed at 32 whatever number of chips was drawn.
			return 32;
		}

		/// <summary>De berichten van de gekozen soort, met tijd en soort voor de tekst.</summary>
		void TekenBerichten(Rect lijst)
		{
			var regels = Logstroom.Filter(_logBerichten?.regels, _logSoort);
			// With nothing to show, a message is drawn and no scroll view is opened.
			if (regels.Length == 0) { GUI.Label(new Rect(lijst.x + 10, lijst.y + 10, lijst.width - 20, 40), Taal.T("logboek_geen_berichten"), Stijl.Tekst); return; }
			// 250 pixels go to the time and kind columns, which start at 10 and 120; the text
			// column starts at 240.
			var tekstBreedte = lijst.width - 18 - 250;
			// Each message is at least 30 high, or its measured text height plus 8.
			var hoogten = regels.Select(g => Mathf.Max(30f, Stijl.Tekst.CalcHeight(new GUIContent(g.tekst), tekstBreedte) + 8f)).ToArray();
			var rek = new Rect(0, 0, lijst.width - 18, hoogten.Sum() + regels.Length * 4);
			_logScroll = Aanraak.BeginScrollView(lijst, _logScroll, rek);
			float y = 0;
			for (var inx = 0; inx < regels.Length; inx++)
			{
				var g = regels[inx];
				var r = new Rect(0, y, rek.width, hoogten[inx]);
				// Rows alternate between two faint alphas, even rows being slightly brighter.
				Stijl.Vlak(r, new Color(1, 1, 1, inx % 2 == 0 ? 0.045f : 0.025f));
				// The time field is in seconds; multiplying by 1000 and casting turns it into
				// whole milliseconds for the conversion to local time.
				var tijd = DateTimeOffset.FromUnixTimeMilliseconds((long)(g.tijd * 1000)).ToLocalTime();
				GUI.Label(new Rect(r.x + 10, r.y + 6, 110, 18), tijd.ToString("dd-MM HH:mm"), Stijl.Klein);
				GUI.Label(new Rect(r.x + 120, r.y + 6, 120, 18), "<color=#c9a24f>" + g.soort_naam + "</color>", Stijl.Klein);
				GUI.Label(new Rect(r.x + 240, r.y + 4, tekstBreedte, hoogten[inx] - 4), g.tekst, Stijl.Tekst);
				y += hoogten[inx] + 4;
			}
			GUI.EndScrollView();
		}

		void MeerLogboek()
		{
			// The offset equals the number of entries already loaded, so with 100 loaded the next
			// request starts at 100.
			var vanaf = _logboek.regels.Length;
			// The reply is appended only if the log is still open, because the window can be
			// closed before the response arrives.
			StartCoroutine(_api.Get<Logboek>($"/api/logboek?van={vanaf}&aantal=100",
				l => { if (_logboek != null) _logboek.regels = _logboek.regels.Concat(l.regels).ToArray(); }, (_, t) => _melding = t));
		}

		void TekenLogboek(float breedte)
		{
			var venster = Stijl.Venster(breedte, 960, Taal.T("logboek"), out var dicht, null, Hulp.HoofdstukVan("logboek"));
			if (dicht) { _logboek = null; return; }

			// Alleen bij het filter op klussen komt het logboek zelf in beeld; anders de berichten.
			var filterHoogte = TekenLogfilter(new Rect(venster.x + 20, venster.y + 52, venster.width - 40, 26));
			// Any filter other than "klussen" shows the message stream in the space below the
			// filter chips.
			if (_logSoort != "klussen")
				TekenBerichten(new Rect(venster.x + 10, venster.y + 52 + filterHoogte, venster.width - 20, venster.yMax - (venster.y + 52 + filterHoogte) - 10));
			else
			{
			GUI.Label(new Rect(venster.x + 20, venster.y + 52 + filterHoogte, venster.width - 40, 20),
				Taal.T("logboek_samen", _logboek.totaal, _logboek.gelukt, Opmaak.Geld(_logboek.buit)), Stijl.Tekst);

			var lijst = new Rect(venster.x + 10, venster.y + 52 + filterHoogte + 30, venster.width - 20, venster.yMax - (venster.y + 52 + filterHoogte + 30) - 10);
			var regels = _logboek.regels ?? System.Array.Empty<LogRegel>();
			// An empty list shows a placeholder and returns before any scroll view is opened.
			if (regels.Length == 0) { Stijl.Leeg(new Rect(lijst.x + 10, lijst.y + 6, lijst.width - 20, 48), Taal.T("logboek_leeg")); return; }
			// More can be loaded while fewer entries are loaded than the server's total; 40 extra
			// pixels are then kept for the button.
			var nogMeer = regels.Length < _logboek.totaal;
			// Each job row takes 46 pixels: 42 for the row and 4 spacing.
			var rek = new Rect(0, 0, lijst.width - 18, regels.Length * 46 + (nogMeer ? 40 : 0));
			_logScroll = Aanraak.BeginScrollView(lijst, _logScroll, rek);
			for (var inx = 0; inx < regels.Length; inx++)
			{
				var g = regels[inx];
				var r = new Rect(0, inx * 46, rek.width, 42);
				Stijl.RijVlak(r, inx);
				var tijd = DateTimeOffset.FromUnixTimeMilliseconds((long)(g.tijd * 1000)).ToLocalTime();
				GUI.Label(new Rect(r.x + 10, r.y + 4, 110, 18), tijd.ToString("dd-MM HH:mm"), Stijl.KleinRegel);
				// The width of r.width − 430 ends the text 10 pixels left of the result column at
				// xMax − 300.
				GUI.Label(new Rect(r.x + 120, r.y + 2, r.width - 430, 22), Stijl.Afkappen(g.klus, Stijl.KopRegel, r.width - 430), Stijl.KopRegel);
				// With no companions, the row shows the "alone" label instead.
				var met = g.met == null || g.met.Length == 0 ? Taal.T("alleen") : string.Join(", ", g.met);
				GUI.Label(new Rect(r.x + 120, r.y + 22, r.width - 430, 18), Stijl.Afkappen(g.loopbaan + " · " + g.plaats + " · " + met, Stijl.KleinRegel, r.width - 430), Stijl.KleinRegel);
				// "gelukt" is green, "afgebroken" grey, and every other outcome red.
				var kleur = g.afloop == "gelukt" ? "#7fa66a" : g.afloop == "afgebroken" ? "#9c9488" : "#c8553d";
				GUI.Label(new Rect(r.xMax - 300, r.y + 4, 150, 18), "<color=" + kleur + ">" + g.afloop_tekst + "</color>", Stijl.Klein);
				GUI.Label(new Rect(r.xMax - 300, r.y + 22, 150, 18), Taal.T("kans_kort", g.kans), Stijl.Klein);
				// A dash stands in when there was no loot.
				GUI.Label(new Rect(r.xMax - 150, r.y + 2, 140, 22), g.buit > 0 ? "<color=#c9a24f>+" + Opmaak.Geld(g.buit) + "</color>" : "—", Stijl.KopRechts);
				GUI.Label(new Rect(r.xMax - 260, r.y + 24, 250, 18), Taal.T("hitte_kort", Opmaak.Getal(g.hitte)) + " · " + Taal.T("xp_kort", Opmaak.Getal(g.xp)), Stijl.KleinRechts);
			}
			// The button sits in the reserved 40 pixels below the last row.
			if (nogMeer && GUI.Button(new Rect(0, regels.Length * 46 + 4, rek.width, 32), Taal.T("meer_laden"), Stijl.Chip)) MeerLogboek();
			GUI.EndScrollView();
			}
		}

		/// <summary>
		/// De overzichtsteksten komen uit wat de server meldt. Ze worden alleen opnieuw opgebouwd als het karakter, de
		/// taal of het aantal resterende seconden veranderd is; het bericht en de volgende rank alleen bij nieuwe data.
		/// </summary>
		void BouwStatus(Ik ik, int seconden)
		{
			// Nothing is rebuilt while the character, the language and the seconds all match the
			// previous call.
			if (_statusIk == ik && _statusTaal == Taal.Huidig && _statusSec == seconden) return;
			// Only a new character or language counts as new; a change in seconds alone updates
			// the countdown and keeps the message and rank line.
			var nieuw = _statusIk != ik || _statusTaal != Taal.Huidig;
			_statusIk = ik;
			_statusTaal = Taal.Huidig;
			_statusSec = seconden;
			// A running job takes precedence: the header shows its name, the line below shows the
			// time, and the message fields are left untouched.
			if (ik.klus.actief)
			{
				_statusKop = Taal.T("bezig", KorteKlusnaam(ik.klus.naam));
				_statusOnder = Opmaak.Tijd(seconden);
				return;
			}

			// In the free state, calls without new data leave the previous header and lines as
			// they were.
			var staat = ik.status;
			if (staat == "ziekenhuis" || staat == "cel" || staat == "onderweg")
			{
				string waar;
				// The default covers "onderweg", the only remaining state that reaches this
				// switch.
				switch (ik.status) { case "cel": waar = Taal.T("in_cel"); break; case "ziekenhuis": waar = Taal.T("in_ziekenhuis"); break; default: waar = Taal.T("onderweg"); break; }
				_statusKop = Taal.T("nog", waar, Opmaak.Tijd(seconden));
				// The explanation line is rebuilt only on new data, while the countdown in the
				// header follows every change in seconds.
				if (nieuw) _statusOnder = ik.status == "onderweg" ? Taal.T("onderweg_uitleg", ik.plaats) : Taal.T(ik.status == "cel" ? "cel_uitleg" : "ziekenhuis_uitleg");
			}
			else if (nieuw)
			{
				// Only the first message is considered.
				var bericht = ik.berichten != null && ik.berichten.Length > 0 ? ik.berichten[0] : null;
				// Een weggeklikt bericht komt niet terug.
				if (bericht == _berichtWeg) bericht = null;
				_statusBericht = bericht;
				// Alleen een bod op iets waar je bent kan vanaf hier worden aangenomen.
				var aanbod = ik.aanbod;
				// Accepting from here is offered only when the offer is where the player is and
				// its target exists. The message must also contain the target's name or start with
				// the sender, case-insensitive.
				_statusErheen = bericht != null && aanbod != null && aanbod.aanwezig
					&& aanbod.doel != null && aanbod.doel.Bestaat
					&& ((!string.IsNullOrEmpty(aanbod.doel.naam) && bericht.Contains(aanbod.doel.naam))
						|| (!string.IsNullOrEmpty(aanbod.van) && bericht.StartsWith(aanbod.van, System.StringComparison.OrdinalIgnoreCase)));
				_statusKop = bericht != null ? "<color=#e3c27a>" + bericht + "</color>" : Taal.T("vrij");
				Rank volgende = null;
				// The next rank is the first entry not yet reached, in array order.
				foreach (var r in ik.ranks ?? System.Array.Empty<Rank>()) { if (!r.bereikt) { volgende = r; break; } }
				// Shown only without a message; a next rank at level 10 with the player at 7
				// passes 10, 7 and 3.
				_statusOnder = bericht == null && volgende != null ? Taal.T("volgende_rank", volgende.naam, volgende.niveau, ik.niveau, volgende.niveau - ik.niveau) : "";
			}
		}

		/// <summary>Een mislukte klus: wat er misging en hoeveel van de balk verloren is.</summary>
		void TekenBreuk(Rect o, Uitslag u)
		{
			// Het balkje krimpt in korte tijd van het vorige deel naar de breuk.
			var loop = BreukDuur - (_breukTot - Time.realtimeSinceStartup);
			// The shrink lasts 0.35 seconds with smoothing; after 0.175 seconds the clamped value
			// is 0.5 and t is 0.5.
			var t = Mathf.SmoothStep(0, 1, Mathf.Clamp01(loop / 0.35f));
			// Starting from the larger of the previous fill and the break means the bar only ever
			// shrinks; 0.8 to 0.5 at t 0.5 gives 0.65.
			var deel = Mathf.Lerp(Mathf.Max(_balkDeel, u.breuk), u.breuk, t);
			// Alleen gewond en gearresteerd hebben een eigen tekst; al het andere telt als ontsnapt.
			var gevolg = u.gevolg == "gewond" || u.gevolg == "gearresteerd" ? "breuk_" + u.gevolg : "breuk_ontsnapt";
			// Text from the server takes precedence over the translated fallback.
			var tekst = string.IsNullOrEmpty(u.gevolg_tekst) ? Taal.T(gevolg) : u.gevolg_tekst;
			GUI.Label(new Rect(o.x + 16, o.y + 10, o.width - 32, 24), u.naam + ": <color=#e07a62>" + tekst + "</color>", Stijl.KopRegel);
			var balk = new Rect(o.x + 16, o.y + 40, o.width - 150, 10);
			Stijl.Vlak(balk, new Color(1, 1, 1, 0.06f));
			// The red fill covers the fraction deel of the bar width.
			Stijl.Vlak(new Rect(balk.x, balk.y, balk.width * deel, balk.height), new Color(0.55f, 0.16f, 0.11f));
			// Een knipperend randje markeert waar de breuk ligt.
			var glans = 0.6f + 0.4f * Mathf.Abs(Mathf.Sin(loop * 9)) * (1 - Mathf.Clamp01(loop / 1.5f));
			// The marker is 3 pixels wide and centred on the fill edge. Its alpha flickers between
			// 0.6 and 1 and settles at 0.6 once 1.5 seconds have passed.
			Stijl.Vlak(new Rect(balk.x + balk.width * deel - 1, balk.y - 4, 3, balk.height + 8), new Color(Stijl.Rood.r, Stijl.Rood.g, Stijl.Rood.b, glans));
			// The break point is shown as a rounded percentage, so 0.456 shows as 46.
			GUI.Label(new Rect(o.x + 16, o.y + 54, o.width - 150, 22), "<color=#9c9488>" + Taal.T("breuk_waar", Mathf.RoundToInt(u.breuk * 100)) + "</color>", Stijl.Klein);
		}
	}
}
