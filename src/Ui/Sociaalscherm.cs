/*
 * Draws a Unity IMGUI social screen with four tabs (friends, chat, clan, group jobs) and keeps its
 * data in step with the server. Each tab's state comes from GET requests run as coroutines through
 * the injected start delegate, and the latest response for each area is kept in a field that the
 * draw code reads on every GUI pass. Teken reloads the lists every 10 seconds and polls an open
 * chat every 3 seconds. Every user action goes through Post, which allows one request in flight at
 * a time through _bezig and replaces the cached response with the server's answer. Chat messages
 * are appended by id through a "sinds" query, and read markers per conversation drive the "new"
 * badges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
	// Het scherm voor vrienden, de vrienden chat, de clan en de groepsklussen. Alles
	// hangt aan de server: dit scherm tekent en haalt op, en de server beslist.
	public sealed class Sociaalscherm
	{
		/// <summary>
		/// Picks which endpoints Laad fetches and which Teken method draws the content area; the
		/// order of the tab chips comes from the array in Teken, not from this enum.
		/// </summary>
		private enum Tab { Vrienden, Chat, Clan, Groep }

		#region Antwoorden (die vormen de server terug)

		/// <summary>
		/// One entry in the incoming or sent friend-request lists; the id goes into the accept,
		/// decline and withdraw paths.
		/// </summary>
		[Serializable] public class Persoon { public int id; public string straatnaam; }

		[Serializable] public class Vriend
		{
			public int    id;
			public string straatnaam;
			public bool   online;
			/// <summary>
			/// Seconds since the friend was last seen; Gezien shows "never seen" for a negative
			/// value.
			/// </summary>
			public int    gezien;
			public string stad, land, plaats, clan;
			/// <summary>
			/// laatste_van_vriend is compared with the read marker for this friend's id to decide
			/// the "new" badge in both the friends list and the chat channel list.
			/// </summary>
			public int    laatste_bericht, laatste_van_vriend;
		}

		/// <summary>
		/// Returned both by GET /api/vrienden and by every friend action, so each answer replaces
		/// the whole friends view.
		/// </summary>
		[Serializable] public class VriendenAntwoord
		{
			public string  code;
			public int     online_minuten;
			public Vriend[] vrienden;
			public Persoon[] verzoeken, verstuurd;
			public string  melding;
		}

		/// <summary>
		/// A chat message; Voegtoe keeps only ids above the last one held, and tijd is Unix time in
		/// seconds that TekenChat turns into local HH:mm.
		/// </summary>
		[Serializable] public class Bericht
		{
			public int    id, van_id;
			public string van;
			/// <summary>
			/// Marks the player's own messages, whose sender name is drawn in gold.
			/// </summary>
			public bool   ik;
			public string tekst;
			public double tijd;
		}

		[Serializable] public class ChatAntwoord
		{
			public string    met;
			public int       met_id;
			/// <summary>
			/// May be null; Voegtoe then treats it as an empty list.
			/// </summary>
			public Bericht[] berichten;
		}

		[Serializable] public class ClanLid
		{
			public int    id;
			/// <summary>
			/// rol holds "baas", "luitenant" or "lid"; the clan tab compares these strings to
			/// decide which buttons a member row gets.
			/// </summary>
			public string straatnaam, rol;
			/// <summary>
			/// ik hides every action button on the player's own row.
			/// </summary>
			public bool   ik, online;
			public int    gezien;
			public string stad, land, plaats;
		}

		[Serializable] public class ClanUitnodiging
		{
			/// <summary>
			/// clan_id is the id put into the accept and decline invitation paths.
			/// </summary>
			public int    clan_id;
			public string naam, tag, van;
		}

		/// <summary>
		/// When in_clan is false only kosten and uitnodigingen are used, for the founding form and
		/// the invitation list.
		/// </summary>
		[Serializable] public class ClanAntwoord
		{
			public bool    in_clan;
			public int     id;
			public string  naam, tag;
			public double  opgericht;
			public string  mijn_rol;
			public ClanLid[] leden;
			public ClanUitnodiging[] uitnodigingen;
			/// <summary>
			/// Compared with the read marker under key 0 (the clan channel) for the chat badge.
			/// </summary>
			public int     laatste_bericht;
			public int     kosten, max_leden;
			public string  melding;
		}

		[Serializable] public class GroepKlus
		{
			public string id, naam, loopbaan;
			public int    schaal, spelers, kans, buit, duur, rank;
			public float  hitte;
			/// <summary>
			/// When kan is false the job name is greyed, reden replaces the detail line and the
			/// start button is disabled.
			/// </summary>
			public bool   kan;
			public string reden;
		}

		[Serializable] public class Lobby
		{
			public int        id;
			public string     klus_id, klus, leider;
			public string[]   deelnemers;
			public int        aantal, nodig;
			/// <summary>
			/// ik_erin switches the row between a leave button and a join button.
			/// </summary>
			public bool       ik_erin, ik_leider;
			public int        seconden_over;
			/// <summary>
			/// kan disables the join button, and with a non-empty reden replaces the crew line for
			/// players not in the lobby.
			/// </summary>
			public bool       kan;
			public string     reden;
		}

		[Serializable] public class GroepAntwoord
		{
			/// <summary>
			/// Town name shown uppercased in the lobby header.
			/// </summary>
			public string    plaats;
			public GroepKlus[] klussen;
			public Lobby[]   lobbys;
			public int       mijn_lobby;
			public string    melding;
		}

		#endregion
		#region Opbouw

		private readonly Api _api;
		/// <summary>
		/// The class derives from nothing, so each Api coroutine is handed to this delegate to be
		/// run.
		/// </summary>
		private readonly Func<IEnumerator, Coroutine> _start;

		/// <summary>
		/// Teken draws nothing and starts no requests while this is false; only Wissel sets it to
		/// true.
		/// </summary>
		public bool Open { get; private set; }
		/// <summary>Hoe vaak het scherm lijsten ververst zolang het open is.</summary>
		private const float LijstVerversen = 10f;
		/// <summary>Hoe vaak het scherm een open chat ververst.</summary>
		private const float ChatVerversen = 3f;

		// Meldt de wereld dat er geld is uitgegeven of een groepsklus is veranderd.
		public Action Vernieuwen;

		/// <summary>
		/// Starts as Vrienden, the first enum value, so a first open loads the friends tab.
		/// </summary>
		private Tab _tab;
		/// <summary>
		/// Message line in gold above the content; filled by request errors and by the melding of
		/// action responses, emptied on a tab switch.
		/// </summary>
		private string _melding = "";

		/// <summary>
		/// The three caches stay null until their first response arrives, and the matching tab
		/// shows "Loading" until then.
		/// </summary>
		private VriendenAntwoord _vrienden;
		private ClanAntwoord     _clan;
		private GroepAntwoord    _groep;

		/// <summary>
		/// Starting at -100 makes the age check in Teken exceed 10 seconds from the first pass.
		/// </summary>
		private float _opgehaald = -100f;

		// Het gesprek dat openstaat: <0 geen, 0 de clan, anders een vriend-id.
		private int _gesprek = -1;
		/// <summary>
		/// Messages of the open conversation in the order received; LaatsteId reads the last
		/// element, and OpenGesprek clears the list.
		/// </summary>
		private readonly List<Bericht> _berichten = new List<Bericht>();
		// Tot hoever je elk gesprek gezien hebt, voor de nieuw-badge.
		private readonly Dictionary<int, int> _gelezen = new Dictionary<int, int>();
		/// <summary>
		/// Same start value as _opgehaald, for the 3-second chat poll.
		/// </summary>
		private float _chatOpgehaald = -100f;
		/// <summary>
		/// Keeps chat polls from overlapping; it is separate from _bezig, so a running poll does
		/// not block sending or other actions.
		/// </summary>
		private bool  _chatHalen;
		/// <summary>
		/// Set when messages are added; TekenChat scrolls to the bottom once and clears it.
		/// </summary>
		private bool  _naarOnder;

		// Invoervelden.
		private Vector2 _lijstScroll;
		/// <summary>
		/// The friends, clan and group lists share _lijstScroll, which is reset on every tab
		/// switch; chat and channel list keep their own positions.
		/// </summary>
		private Vector2 _chatScroll;
		private Vector2 _kanaalScroll;
		/// <summary>
		/// Friend code being typed, kept uppercase and cut at 9 characters by its text field.
		/// </summary>
		private string  _code = "";
		/// <summary>
		/// The text fields cut the clan name at 24 characters and the tag at 4.
		/// </summary>
		private string  _clanNaam = "", _clanTag = "";

		// Het bericht dat je typt, tot het weg is.
		private string _invoer = "";
		/// <summary>
		/// True while a Post is in flight: Post ignores new actions, action buttons are disabled
		/// and the periodic reload waits. Both success and Fout clear it.
		/// </summary>
		private bool   _bezig;
		/// <summary>
		/// Key of the confirm button that currently shows "Sure?"; only one can be armed, and each
		/// Post and tab switch disarms it.
		/// </summary>
		private string _bevestig = "";

		/// <summary>
		/// Number of incoming friend requests from the latest friends response, static so other
		/// code can read it without this instance.
		/// </summary>
		public static int Verzoeken { get; private set; }

		public Sociaalscherm(Api api, Func<IEnumerator, Coroutine> start)
		{
			_api = api;
			_start = start;
		}

		/// <summary>
		/// Opening reloads the current tab at once instead of waiting for the 10-second timer.
		/// </summary>
		public void Wissel()
		{
			Open = !Open;
			if (Open) Laad();
		}

		/// <summary>
		/// Leaves all caches in place, so reopening first shows the old data until the new
		/// responses arrive.
		/// </summary>
		public void Sluit() { Open = false; }

		/// <summary>
		/// A null response sets the request count to 0 and makes the friends tab show "Loading"
		/// again.
		/// </summary>
		private void ZetVrienden(VriendenAntwoord v)
		{
			_vrienden = v;
			Verzoeken = v?.verzoeken?.Length ?? 0;
		}

		/// <summary>
		/// Starts the GETs for the current tab; chat needs the friends list and the clan for its
		/// channel list, and the clan tab also fetches friends.
		/// </summary>
		private void Laad()
		{
			// The timestamp is taken when the requests start, so the 10-second interval runs from
			// the request, not from the answer.
			_opgehaald = Time.realtimeSinceStartup;
			switch (_tab)
			{
				case Tab.Vrienden:
					_start(_api.Get<VriendenAntwoord>("/api/vrienden", ZetVrienden, Fout));
					break;
				case Tab.Chat:
					_start(_api.Get<VriendenAntwoord>("/api/vrienden", ZetVrienden, Fout));
					_start(_api.Get<ClanAntwoord>("/api/clan", c => _clan = c, Fout));
					break;
				case Tab.Clan:
					_start(_api.Get<ClanAntwoord>("/api/clan", c => _clan = c, Fout));
					_start(_api.Get<VriendenAntwoord>("/api/vrienden", ZetVrienden, Fout));
					break;
				case Tab.Groep:
					_start(_api.Get<GroepAntwoord>("/api/groepsklussen", g => _groep = g, Fout));
					break;
			}
		}

		/// <summary>
		/// Shared error callback: it clears _bezig so buttons work again and shows the server text;
		/// the HTTP code is ignored.
		/// </summary>
		private void Fout(long code, string tekst) { _bezig = false; _melding = tekst; }

		/// <summary>
		/// One action at a time: a click while another request runs is dropped, not queued. Any
		/// armed confirm button is disarmed, and on success _bezig is cleared before the caller's
		/// callback runs.
		/// </summary>
		private void Post<T>(string pad, object body, Action<T> klaar)
		{
			if (_bezig) return;
			_bezig = true;
			_bevestig = "";
			_start(_api.Post<T>(pad, body, antwoord => { _bezig = false; klaar(antwoord); }, Fout));
		}


		/// <summary>
		/// The answer replaces the whole friends list and shows its melding, so no separate reload
		/// is needed after an action.
		/// </summary>
		private void VriendActie(string pad, object body = null)
		{
			Post<VriendenAntwoord>(pad, body, v => { ZetVrienden(v); _melding = v.melding ?? ""; });
		}

		/// <summary>
		/// geld is set only when founding a clan, where Vernieuwen lets the world pick up the money
		/// spent.
		/// </summary>
		private void ClanActie(string pad, object body = null, bool geld = false)
		{
			Post<ClanAntwoord>(pad, body, c =>
			{
				_clan = c;
				_melding = c.melding ?? "";
				if (geld) Vernieuwen?.Invoke();
			});
		}

		/// <summary>
		/// Every group action raises Vernieuwen, because joining, leaving or starting changes group
		/// job state outside this screen.
		/// </summary>
		private void GroepActie(string pad)
		{
			Post<GroepAntwoord>(pad, null, g =>
			{
				_groep = g;
				_melding = g.melding ?? "";
				Vernieuwen?.Invoke();
			});
		}

		/// <summary>
		/// Id 0 is the clan channel, any other id a friend. Clearing the messages makes LaatsteId
		/// 0, so the first fetch asks with sinds=0, and switching to the chat tab lets the friends
		/// tab's chat button open a conversation directly.
		/// </summary>
		private void OpenGesprek(int id)
		{
			_gesprek = id;
			_berichten.Clear();
			_invoer = "";
			_tab = Tab.Chat;
			HaalChat();
		}

		/// <summary>
		/// For example 0 gives /api/chat/clan and 42 gives /api/chat/vriend/42.
		/// </summary>
		private string ChatPad => _gesprek == 0 ? "/api/chat/clan" : $"/api/chat/vriend/{_gesprek}";

		/// <summary>
		/// Het laatste bericht dat dit scherm heeft gezien. De server geeft pas vanaf dat
		/// nummer, en <see cref="Voegtoe"/> houdt alleen wat het daarvan mist, zodat een
		/// langzaam netwerk niet twee keer hetzelfde toont.
		/// </summary>
		private int LaatsteId => _berichten.Count > 0 ? _berichten[_berichten.Count - 1].id : 0;

		/// <summary>
		/// Polls the open conversation. If a poll is still running when another conversation opens,
		/// this returns early and the new conversation's first fetch waits for the next 3-second
		/// poll from Teken.
		/// </summary>
		private void HaalChat()
		{
			if (_gesprek < 0 || _chatHalen) return;
			_chatHalen   = true;
			_chatOpgehaald = Time.realtimeSinceStartup;
			// Captured so a response that arrives after the user switched conversations is dropped
			// instead of being mixed into the new one.
			var gesprek  = _gesprek;
			// Asks only for messages after the last id held, for example ?sinds=118 when the last
			// message has id 118.
			_start(_api.Get<ChatAntwoord>($"{ChatPad}?sinds={LaatsteId}", c =>
			{
				_chatHalen = false;
				if (gesprek == _gesprek) Voegtoe(c);
			}, (code, t) => { _chatHalen = false; _melding = t; }));
		}

		/// <summary>
		/// ToList runs before AddRange, so the filter compares against one fixed last id. With ids
		/// 1 to 5 held and 4, 5, 6 returned, only 6 is added; an empty or duplicate batch returns
		/// early and leaves the read marker and scroll alone.
		/// </summary>
		private void Voegtoe(ChatAntwoord c)
		{
			var toegevoegd = (c?.berichten ?? Array.Empty<Bericht>()).Where(b => b.id > LaatsteId).ToList();
			if (toegevoegd.Count == 0) return;
			_berichten.AddRange(toegevoegd);
			// LaatsteId now gives the newest id, so everything shown in the open conversation
			// counts as read for the badges.
			_gelezen[_gesprek] = LaatsteId;
			_naarOnder = true;
		}

		/// <summary>
		/// The trimmed text is sent with the same sinds value as a poll, and the answer goes
		/// through Voegtoe. The input is cleared only on success, so a failed send keeps the typed
		/// text.
		/// </summary>
		private void Stuur()
		{
			var tekst = _invoer.Trim();
			if (tekst.Length == 0 || _gesprek < 0 || _bezig) return;
			var gesprek = _gesprek;
			Post<ChatAntwoord>(ChatPad, new TekstBody { tekst = tekst, sinds = LaatsteId }, c =>
			{
				_invoer = "";
				_melding = "";
				if (gesprek == _gesprek) Voegtoe(c);
			});
		}

		#endregion
		#region Tekenen

		/// <summary>
		/// Runs on every GUI pass while open; it starts due refreshes, draws the window, tab chips
		/// and message line, then hands the remaining area to the current tab.
		/// </summary>
		public void Teken(float breedte, Ik ik)
		{
			if (!Open) return;
			var nu = Time.realtimeSinceStartup;
			// While an action is in flight no reload starts, and because _opgehaald is not updated
			// the reload starts on the first pass after _bezig clears.
			if (nu - _opgehaald > LijstVerversen && !_bezig) Laad();
			// De chat haalt pas het laatste bericht als het in beeld is.
			if (_tab == Tab.Chat && _gesprek >= 0 && nu - _chatOpgehaald > ChatVerversen) HaalChat();

			Stijl.Verduister(breedte);
			var vak = Stijl.VensterVak(breedte, 960f, Hulp.HoofdstukVan("vrienden"));
			Stijl.PaneelVlak(vak, Stijl.PaneelVol);
			GUI.Label(new Rect(vak.x + 20, vak.y + 12, 400, 32), T("sociaal"), Stijl.Titel);
			// Closing returns before anything else is drawn on this pass.
			if (GUI.Button(new Rect(vak.xMax - 110, vak.y + 14, 94, 30), T("sluiten"), Stijl.Knop)) { Open = false; return; }

			var tabs = new[]
			{
				(Tab.Vrienden, T("tab_vrienden")), (Tab.Chat, T("tab_chat")),
				(Tab.Clan, T("tab_clan")), (Tab.Groep, T("tab_groep")),
			};
			float x = vak.x + 20, ry = vak.y + 54;
			foreach (var (soort, naam) in tabs)
			{
				var bb = Stijl.ChipBreedte(naam) + 16f;
				// Clicking the active chip does nothing; a different one clears the message,
				// disarms any confirm button, resets the shared list scroll and reloads at once.
				if (Stijl.ChipKnop(new Rect(x, ry, bb, 26), naam, _tab == soort) && _tab != soort)
				{
					_tab = soort;
					_melding = "";
					_bevestig = "";
					_lijstScroll = Vector2.zero;
					Laad();
				}
				x += bb + 6;
			}
			ry += 34;

			if (!string.IsNullOrEmpty(_melding))
			{
				GUI.Label(new Rect(vak.x + 20, ry, vak.width - 40, 22), "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst);
				ry += 26;
			}

			// Everything under the chips and message line, with 10 pixels of margin.
			var inhoud = new Rect(vak.x + 10, ry, vak.width - 20, vak.yMax - ry - 10);
			switch (_tab)
			{
				case Tab.Vrienden: TekenVrienden(inhoud); break;
				case Tab.Chat:     TekenChat(inhoud);     break;
				case Tab.Clan:     TekenClan(inhoud, ik); break;
				case Tab.Groep:    TekenGroep(inhoud);    break;
			}
		}

		/// <summary>
		/// Onder deze breedte staat niets meer naast elkaar: de delen stapelen.
		/// </summary>
		private static bool Smal(Rect vak) => vak.width < 700;

		/// <summary>
		/// Placeholder shown while a tab's cache is still null.
		/// </summary>
		private static void Laden(Rect vak)
		{
			GUI.Label(new Rect(vak.x + 10, vak.y + 10, vak.width - 20, 24), T("laden"), Stijl.Tekst);
		}

		/// <summary>
		/// Online wins over the seconds value; otherwise a negative value means never seen and any
		/// other value is written as a duration.
		/// </summary>
		private static string Gezien(bool online, int seconden)
		{
			if (online) return "<color=#7fa66a>" + T("online") + "</color>";
			if (seconden < 0) return T("nooit");
			return T("gezien", Duur(seconden));
		}

		/// <summary>
		/// Integer division rounds down: 45 gives "1 min" through the Max, 7200 gives "2 uur" or "2
		/// h", 90000 gives "1 d".
		/// </summary>
		private static string Duur(int seconden)
		{
			if (seconden < 3600)  return $"{Math.Max(1, seconden / 60)} min";
			if (seconden < 86400) return $"{seconden / 3600} {(Taal.Huidig == "nl" ? "uur" : "h")}";
			return $"{seconden / 86400} d";
		}

		/// <summary>
		/// Green dot for online, Stijl.Grijs at 40% alpha for offline.
		/// </summary>
		private static void Stip(Rect r, bool online)
		{
			Stijl.Vlak(r, online ? Stijl.Groen : new Color(Stijl.Grijs.r, Stijl.Grijs.g, Stijl.Grijs.b, 0.4f));
		}

		/// <summary>Een knop die eerst om bevestiging vraagt.</summary>
		private bool Gevaarlijk(Rect r, string sleutel, string tekst)
		{
			// First click arms the button under its key and shows "Sure?", and only a second click
			// on the same key returns true. Keys must be unique per row, such as "vriend" plus the
			// id; arming another button overwrites the key.
			var open = _bevestig == sleutel;
			if (!GUI.Button(r, open ? "<color=#c8553d>" + T("zeker") + "</color>" : tekst, Stijl.KnopKlein)) return false;
			if (open) return true;
			_bevestig = sleutel;
			return false;
		}

		/// <summary>Een knop in de rij rechts op <paramref name="rechts"/>, die eindigt op <paramref name="y"/>.</summary>
		private float KnopRechts(ref float rechts, float y, string tekst, out bool geklikt, bool aan = true)
		{
			// Lays out a row of buttons from the right: with rechts at 500 and a 80-pixel button
			// it draws at 420 and leaves rechts at 414. The returned width is unused by the
			// callers here.
			var bb = Stijl.KnopKlein.CalcSize(new GUIContent(tekst)).x + 6f;
			rechts -= bb;
			// GUI.enabled is set to true afterwards, not to whatever it was before the call.
			GUI.enabled = aan && !_bezig;
			geklikt = GUI.Button(new Rect(rechts, y, bb, 28), tekst, Stijl.KnopKlein);
			GUI.enabled = true;
			rechts -= 6f;
			return bb;
		}

		#region Vrienden

		/// <summary>
		/// Own code and code entry at the top, then one scroll list with incoming requests, sent
		/// requests and friends.
		/// </summary>
		private void TekenVrienden(Rect vak)
		{
			if (_vrienden == null) { Laden(vak); return; }
			// Naast elkaar is hier geen plek meer: de code links, het invoerveld rechts
			// erachter. Ze stapelen, net als de rest van dit scherm in een klein vak.
			var smal = Smal(vak);
			var ry = vak.y;
			GUI.Label(new Rect(vak.x + 10, ry, 260, 18), "<size=11><color=#c9a24f>" + T("jouw_code") + "</color></size>", Stijl.Klein);
			GUI.Label(new Rect(vak.x + 10, ry + 16, 200, 32), $"<size=28>{_vrienden.code}</size>", Stijl.Titel);
			var breedte = smal ? vak.width - 20 : 380f;
			var uitleg  = T("code_uitleg");
			// The explanation gets the height its wrapped text needs, at least 36 pixels, which
			// pushes the code entry down in the narrow layout.
			var hoogte  = Mathf.Max(36f, Stijl.Klein.CalcHeight(new GUIContent(uitleg), breedte));
			GUI.Label(new Rect(vak.x + 10, ry + 52, breedte, hoogte), uitleg, Stijl.Klein);

			var ix   = smal ? vak.x + 10 : vak.x + 420;
			var iry  = smal ? ry + 56 + hoogte : ry;
			GUI.Label(new Rect(ix, iry, 260, 18), "<size=11><color=#c9a24f>" + T("code_invoeren").ToUpperInvariant() + "</color></size>", Stijl.Klein);
			_code = GUI.TextField(new Rect(ix, iry + 20, 150, 30), _code ?? "", 9).ToUpperInvariant();
			// Adding needs at least 6 trimmed characters; the field is emptied as soon as the
			// request starts, whatever the answer.
			GUI.enabled = !_bezig && _code.Trim().Length >= 6;
			if (GUI.Button(new Rect(ix + 160, iry + 20, Stijl.KnopBreedte(T("toevoegen")), 30), T("toevoegen"), Stijl.Knop))
			{
				VriendActie("/api/vrienden/verzoek", new CodeBody { code = _code });
				_code = "";
			}
			GUI.enabled = true;

			ry = smal ? iry + 62 : ry + 92;
			var lijst = new Rect(vak.x, ry, vak.width, vak.yMax - ry);
			var verzoeken = _vrienden.verzoeken ?? Array.Empty<Persoon>();
			var verstuurd = _vrienden.verstuurd ?? Array.Empty<Persoon>();
			var vrienden  = _vrienden.vrienden ?? Array.Empty<Vriend>();

			// Content height must match how far rij advances below: 22 per header, 36 per request
			// row and 80 or 48 per friend (row plus 4), with at least one friend row for the empty
			// message, plus 10. Two requests, none sent and three friends in the wide layout give
			// 22+72+22+144+10 = 270.
			var rijen = (verzoeken.Length > 0 ? 22 + verzoeken.Length * 36 : 0)
			          + (verstuurd.Length > 0 ? 22 + verstuurd.Length * 36 : 0)
			          + 22 + Math.Max(1, vrienden.Length) * (smal ? 80 : 48) + 10;
			var inhoud = new Rect(0, 0, lijst.width - 18, rijen);
			// Paired with GUI.EndScrollView after the friends loop; rows inside use coordinates
			// relative to the content rect.
			_lijstScroll = Aanraak.BeginScrollView(lijst, _lijstScroll, inhoud, false, false);
			var rij = 0f;

			if (verzoeken.Length > 0)
			{
				Kopje(T("verzoeken"));
				foreach (var p in verzoeken)
				{
					var r = new Rect(0, rij, inhoud.width, 32);
					Stijl.Vlak(r, new Color(1, 1, 1, 0.045f));
					// Leaves 250 pixels on the right for the two buttons.
					GUI.Label(new Rect(r.x + 12, r.y + 6, Mathf.Min(300, r.width - 250), 22), p.straatnaam, Stijl.Kop);
					var xr = r.xMax - 8;
					// Decline is placed first so it sits at the right edge, with accept to its
					// left.
					KnopRechts(ref xr, r.y + 2, T("weigeren"), out var weiger);
					KnopRechts(ref xr, r.y + 2, T("accepteren"), out var accepteer);
					if (accepteer) VriendActie($"/api/vrienden/{p.id}/accepteren");
					if (weiger)    VriendActie($"/api/vrienden/{p.id}/weigeren");
					rij += 36;
				}
			}
			if (verstuurd.Length > 0)
			{
				Kopje(T("verstuurd"));
				foreach (var p in verstuurd)
				{
					var r = new Rect(0, rij, inhoud.width, 32);
					Stijl.Vlak(r, new Color(1, 1, 1, 0.025f));
					GUI.Label(new Rect(r.x + 12, r.y + 6, Mathf.Min(300, r.width - 140), 22), p.straatnaam, Stijl.Tekst);
					var xr = r.xMax - 8;
					KnopRechts(ref xr, r.y + 2, T("intrekken"), out var intrek);
					// Withdrawing a sent request uses the same weigeren endpoint as declining an
					// incoming one.
					if (intrek) VriendActie($"/api/vrienden/{p.id}/weigeren");
					rij += 36;
				}
			}

			Kopje(T("vrienden", vrienden.Length));
			if (vrienden.Length == 0)
			{
				GUI.Label(new Rect(10, rij, inhoud.width - 20, 40), T("geen_vrienden"), Stijl.Tekst);
			}
			// Boss or lieutenant of the cached clan may invite; _clan is whatever the last clan
			// fetch returned and null before any.
			var baas = _clan != null && _clan.in_clan && (_clan.mijn_rol == "baas" || _clan.mijn_rol == "luitenant");
			for (var i = 0; i < vrienden.Length; i++)
			{
				var v = vrienden[i];
				var r = new Rect(0, rij, inhoud.width, smal ? 76 : 44);
				Stijl.Vlak(r, new Color(1, 1, 1, i % 2 == 0 ? 0.045f : 0.025f));
				Stip(new Rect(r.x + 10, r.y + 12, 8, 8), v.online);
				var naam = string.IsNullOrEmpty(v.clan) ? v.straatnaam : $"{v.straatnaam} <color=#c9a24f>[{v.clan}]</color>";
				// Badge when the friend's last message id is above the read marker; a friend never
				// opened has marker 0.
				if (v.laatste_van_vriend > Gelezen(v.id)) naam += "  <size=11><color=#c8553d>" + T("nieuw") + "</color></size>";
				var tekstbreed = smal ? r.width - 36 : r.width - 380;
				GUI.Label(new Rect(r.x + 26, r.y + 2, tekstbreed, 22), naam, Stijl.KopRegel);
				GUI.Label(new Rect(r.x + 26, r.y + 22, tekstbreed, 18), $"{v.plaats} · {Gezien(v.online, v.gezien)}", Stijl.KleinRegel);
				var xr = r.xMax - 8;
				var y  = r.y + (smal ? 42 : 8);
				var sleutel = "vriend" + v.id;
				// The remove button is laid out by hand because it goes through Gevaarlijk instead
				// of KnopRechts.
				var vw = Stijl.KnopKlein.CalcSize(new GUIContent(T("verwijderen"))).x + 6;
				xr -= vw;
				GUI.enabled = !_bezig;
				if (Gevaarlijk(new Rect(xr, y, vw, 28), sleutel, T("verwijderen"))) VriendActie($"/api/vrienden/{v.id}/verwijderen");
				GUI.enabled = true;
				xr -= 6;
				// The invite button only appears for friends without a clan tag.
				if (baas && string.IsNullOrEmpty(v.clan))
				{
					KnopRechts(ref xr, y, T("uitnodigen"), out var uit);
					if (uit) ClanActie($"/api/clan/uitnodigen/{v.id}");
				}
				KnopRechts(ref xr, y, T("chat"), out var chat);
				if (chat) OpenGesprek(v.id);
				// Row height plus 4, matching the 80 or 48 per friend used for the content height.
				rij += r.height + 4;
			}
			GUI.EndScrollView();

			// Local function that shares rij and inhoud with the method and moves rij down 22
			// pixels per header.
			void Kopje(string tekst)
			{
				GUI.Label(new Rect(10, rij, inhoud.width - 20, 18), "<size=11><color=#c9a24f>" + tekst + "</color></size>", Stijl.Klein);
				rij += 22;
			}
		}

		/// <summary>
		/// Returns 0 for a conversation never opened, so any message with a positive id counts as
		/// new.
		/// </summary>
		private int Gelezen(int gesprek) => _gelezen.TryGetValue(gesprek, out var id) ? id : 0;

		#endregion
		#region Chat

		private void TekenChat(Rect vak)
		{
			var smal = Smal(vak);

			// Op smal staan de kanalen boven het gesprek, in een vaste hoogte die rolt.
			var lijstRijen = 1 + (_clan != null && _clan.in_clan ? 1 : 0) + (_vrienden?.vrienden?.Length ?? 0);
			var kanalen = smal
				? new Rect(vak.x, vak.y, vak.width, Mathf.Min(28 + Mathf.Max(1, lijstRijen) * 34, 164))
				: new Rect(vak.x, vak.y, 240, vak.height);
			Stijl.Vlak(kanalen, new Color(1, 1, 1, 0.03f));
			GUI.Label(new Rect(kanalen.x + 10, kanalen.y + 6, kanalen.width - 20, 18), "<size=11><color=#c9a24f>" + T("kanalen") + "</color></size>", Stijl.Klein);

			// The clan channel uses id 0 and is always drawn as online.
			var namen = new List<(int id, string naam, bool online, bool nieuw)>();
			if (_clan != null && _clan.in_clan)
				namen.Add((0, "[" + _clan.tag + "] " + T("clankanaal"), true, _clan.laatste_bericht > Gelezen(0)));
			foreach (var f in _vrienden?.vrienden ?? Array.Empty<Vriend>())
				namen.Add((f.id, f.straatnaam, f.online, f.laatste_van_vriend > Gelezen(f.id)));

			var rol   = new Rect(kanalen.x, kanalen.y + 28, kanalen.width, kanalen.height - 28);
			var ginhoud = new Rect(0, 0, rol.width - 18, namen.Count * 34);
			_kanaalScroll = Aanraak.BeginScrollView(rol, _kanaalScroll, ginhoud, false, false);
			for (var i = 0; i < namen.Count; i++)
			{
				var (id, naam, online, nieuw) = namen[i];
				var r = new Rect(4, i * 34, ginhoud.width - 4, 30);
				Stip(new Rect(r.x + 6, r.y + 11, 8, 8), online);
				// The badge is hidden for the conversation that is open.
				var tekst = nieuw && id != _gesprek ? naam + "  <size=11><color=#c8553d>" + T("nieuw") + "</color></size>" : naam;
				if (Stijl.ChipKnop(new Rect(r.x + 20, r.y, r.width - 20, r.height), tekst, id == _gesprek) && id != _gesprek) OpenGesprek(id);
			}
			GUI.EndScrollView();

			// Op smal krijgt het gesprek het hele vak onder de kanalen, anders de ruimte ernaast.
			var gesprek = smal
				? new Rect(vak.x, kanalen.yMax + 10, vak.width, vak.height - kanalen.height - 10)
				: new Rect(kanalen.xMax + 10, vak.y, vak.width - kanalen.width - 10, vak.height);
			// With no conversation chosen only a prompt is drawn next to the channels.
			if (_gesprek < 0)
			{
				GUI.Label(new Rect(gesprek.x + 10, gesprek.y + 10, gesprek.width - 20, 40), T("kies_gesprek"), Stijl.Tekst);
				return;
			}

			// The bottom 44 pixels are kept for the input field and send button.
			var berichten = new Rect(gesprek.x, gesprek.y, gesprek.width, gesprek.height - 44);
			Stijl.Vlak(berichten, new Color(0, 0, 0, 0.25f));
			if (_berichten.Count == 0)
				GUI.Label(new Rect(berichten.x + 10, berichten.y + 10, berichten.width - 20, 24), T("geen_berichten"), Stijl.Klein);

			var breed = berichten.width - 40f;
			// Each message needs its wrapped text height plus 20 for the name and time line; this
			// runs for all messages on every pass.
			var hoogtes = _berichten.Select(b => Stijl.Tekst.CalcHeight(new GUIContent(b.tekst), breed) + 20f).ToList();
			var inhoud = new Rect(0, 0, berichten.width - 18, hoogtes.Sum() + 8);
			// Setting y to the full content height jumps to the newest message once per added
			// batch; after that the user can scroll freely.
			if (_naarOnder) { _chatScroll.y = inhoud.height; _naarOnder = false; }
			_chatScroll = Aanraak.BeginScrollView(berichten, _chatScroll, inhoud, false, false);
			var ry = 4f;
			for (var i = 0; i < _berichten.Count; i++)
			{
				var b = _berichten[i];
				// tijd is in seconds and FromUnixTimeMilliseconds wants milliseconds, hence the
				// factor 1000.
				var tijd = DateTimeOffset.FromUnixTimeMilliseconds((long)(b.tijd * 1000)).ToLocalTime().ToString("HH:mm");
				var van  = b.ik ? "<color=#c9a24f>" + b.van + "</color>" : b.van;
				GUI.Label(new Rect(10, ry, breed, 18), $"<size=11>{van} · {tijd}</size>", Stijl.Klein);
				GUI.Label(new Rect(10, ry + 16, breed, hoogtes[i] - 18), b.tekst, Stijl.Tekst);
				ry += hoogtes[i];
			}
			GUI.EndScrollView();

			// Enter is handled before the text field is drawn and only when that field has focus;
			// Use consumes the event so no other control acts on it.
			if (Event.current.type == EventType.KeyDown && (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter))
			{
				if (GUI.GetNameOfFocusedControl() == "chatinvoer") { Stuur(); Event.current.Use(); }
			}
			// The name is set right before the field on every pass, which is what
			// GetNameOfFocusedControl matches on the next key press.
			GUI.SetNextControlName("chatinvoer");
			var knop = Stijl.KnopBreedte(T("sturen"));
			// Messages are cut at 280 characters by the field.
			_invoer = GUI.TextField(new Rect(gesprek.x, gesprek.yMax - 36, gesprek.width - knop - 8, 32), _invoer ?? "", 280);
			GUI.enabled = !_bezig && _invoer.Trim().Length > 0;
			if (GUI.Button(new Rect(gesprek.xMax - knop, gesprek.yMax - 36, knop, 32), T("sturen"), Stijl.Knop)) Stuur();
			GUI.enabled = true;
		}

		#endregion
		#region Clan

		/// <summary>
		/// Looks up "rol_" plus the role; an unknown role falls back to showing that key.
		/// </summary>
		private static string Rol(string rol) => T("rol_" + rol);

		/// <summary>
		/// Without a clan it draws the founding form and open invitations; with a clan the title,
		/// leave and disband buttons and a scroll list of members with role actions.
		/// </summary>
		private void TekenClan(Rect vak, Ik ik)
		{
			if (_clan == null) { Laden(vak); return; }
			var ry = vak.y;
			if (!_clan.in_clan)
			{
				GUI.Label(new Rect(vak.x + 10, ry, vak.width - 20, 22), T("geen_clan"), Stijl.Tekst);
				ry += 32;
				GUI.Label(new Rect(vak.x + 10, ry, 400, 22), T("oprichten"), Stijl.Kop);
				ry += 26;
				var smal = Smal(vak);
				GUI.Label(new Rect(vak.x + 10, ry + 6, 80, 20), T("clan_naam"), Stijl.Klein);
				_clanNaam = GUI.TextField(new Rect(vak.x + 90, ry, smal ? Mathf.Min(260, vak.width - 100) : 260, 30), _clanNaam ?? "", 24);
				// Op smal staat de tag onder de naam, anders ernaast.
				var ry2 = smal ? ry + 38 : ry;
				var x2 = smal ? vak.x : vak.x + 360;
				GUI.Label(new Rect(x2 + 10, ry2 + 6, 80, 20), T("clan_tag"), Stijl.Klein);
				_clanTag = GUI.TextField(new Rect(x2 + 90, ry2, 70, 30), _clanTag ?? "", 4).ToUpperInvariant();
				var kosten = T("oprichten_knop", Opmaak.Geld(_clan.kosten));
				// Founding needs no request in flight, enough money (or no player data), a name of
				// at least 3 and a tag of at least 2 trimmed characters.
				GUI.enabled = !_bezig && (ik == null || ik.geld >= _clan.kosten) && _clanNaam.Trim().Length >= 3 && _clanTag.Trim().Length >= 2;
				if (GUI.Button(new Rect(x2 + 176, ry2, Stijl.KnopBreedte(kosten), 30), kosten, Stijl.Knop))
					ClanActie("/api/clan", new ClanBody { naam = _clanNaam, tag = _clanTag }, geld: true);
				GUI.enabled = true;
				ry = ry2 + 48;

				var uitn = _clan.uitnodigingen ?? Array.Empty<ClanUitnodiging>();
				if (uitn.Length > 0)
				{
					GUI.Label(new Rect(vak.x + 10, ry, 300, 18), "<size=11><color=#c9a24f>" + T("uitnodigingen") + "</color></size>", Stijl.Klein);
					ry += 22;
					foreach (var u in uitn)
					{
						var r = new Rect(vak.x, ry, vak.width, 32);
						Stijl.Vlak(r, new Color(1, 1, 1, 0.045f));
						// Afkappen shortens the line to the 260-pixel-narrowed width so it does
						// not run under the buttons.
						GUI.Label(new Rect(r.x + 12, r.y + 6, r.width - 260, 22),
						          Stijl.Afkappen(T("uitnodiging_van", u.tag, u.naam, u.van), Stijl.Kop, r.width - 260), Stijl.Kop);
						var xu = r.xMax - 8;
						KnopRechts(ref xu, r.y + 2, T("weigeren"), out var nee);
						KnopRechts(ref xu, r.y + 2, T("accepteren"), out var ja);
						if (ja) ClanActie($"/api/clan/uitnodigingen/{u.clan_id}/accepteren");
						if (nee) ClanActie($"/api/clan/uitnodigingen/{u.clan_id}/weigeren");
						ry += 36;
					}
				}
				return;
			}

			var smalClan = Smal(vak);
			GUI.Label(new Rect(vak.x + 10, ry, vak.width - 220, 30), $"<color=#c9a24f>[{_clan.tag}]</color> {_clan.naam}", Stijl.Titel);
			var sub = T("jouw_rol", Rol(_clan.mijn_rol)) + " " + T("clan_uitleg");
			var regelBreed = smalClan ? vak.width - 20 : vak.width - 220;
			var regelHoog  = smalClan ? Mathf.Max(20f, Stijl.Klein.CalcHeight(new GUIContent(sub), regelBreed)) : 20f;
			GUI.Label(new Rect(vak.x + 10, ry + 30, regelBreed, regelHoog), sub, Stijl.Klein);

			var baas = _clan.mijn_rol == "baas";
			// Knoppen rechts opbouwen, vanaf de eerste rij, zodat ze op een smalle
			// schermbreedte niet buiten beeld vallen.
			var xr = vak.xMax - 8;
			// Only the boss gets disband, at the far right; leave follows to its left, or sits at
			// the far right for other roles.
			if (baas)
			{
				var vw = Stijl.KnopKlein.CalcSize(new GUIContent(T("opheffen"))).x + 6;
				xr -= vw;
				GUI.enabled = !_bezig;
				if (Gevaarlijk(new Rect(xr, ry + 2, vw, 28), "opheffen", T("opheffen"))) ClanActie("/api/clan/opheffen");
				GUI.enabled = true;
				xr -= 6;
			}
			{
				var vw = Stijl.KnopKlein.CalcSize(new GUIContent(T("verlaten"))).x + 6;
				xr -= vw;
				GUI.enabled = !_bezig;
				if (Gevaarlijk(new Rect(xr, ry + 2, vw, 28), "verlaten", T("verlaten"))) ClanActie("/api/clan/verlaten");
				GUI.enabled = true;
			}

			// Member list starts below the title and the wrapped role line.
			ry += 38 + regelHoog;
			var leden = _clan.leden ?? Array.Empty<ClanLid>();
			GUI.Label(new Rect(vak.x + 10, ry, 300, 18), "<size=11><color=#c9a24f>" + T("leden", leden.Length, _clan.max_leden) + "</color></size>", Stijl.Klein);
			ry += 22;
			var lijst = new Rect(vak.x, ry, vak.width, vak.yMax - ry);
			// Op smal staan de ledenknoppen op een tweede regel onder de naam.
			var ledenHoog = smalClan ? 80 : 48;
			var inhoud = new Rect(0, 0, lijst.width - 18, leden.Length * ledenHoog);
			_lijstScroll = Aanraak.BeginScrollView(lijst, _lijstScroll, inhoud, false, false);
			for (var i = 0; i < leden.Length; i++)
			{
				var l = leden[i];
				var r = new Rect(0, i * ledenHoog, inhoud.width, ledenHoog - 4);
				Stijl.Vlak(r, new Color(1, 1, 1, i % 2 == 0 ? 0.045f : 0.025f));
				Stip(new Rect(r.x + 10, r.y + 12, 8, 8), l.online);
				var tekstbreed = smalClan ? r.width - 36 : r.width - 420;
				GUI.Label(new Rect(r.x + 26, r.y + 2, tekstbreed, 22), l.straatnaam + "  <size=12><color=#c9a24f>" + Rol(l.rol) + "</color></size>", Stijl.KopRegel);
				GUI.Label(new Rect(r.x + 26, r.y + 22, tekstbreed, 18), $"{l.plaats} · {Gezien(l.online, l.gezien)}", Stijl.KleinRegel);
				// The player's own row gets no buttons.
				if (l.ik) continue;
				var xr2 = r.xMax - 8;
				var y2  = r.y + (smalClan ? 42 : 8);
				// De baas zet iedereen eruit en deelt alle rollen uit; de luitenant zet
				// alleen gewone leden eruit.
				var rang = baas || (_clan.mijn_rol == "luitenant" && l.rol == "lid");
				if (rang)
				{
					var vw = Stijl.KnopKlein.CalcSize(new GUIContent(T("eruit"))).x + 6;
					xr2 -= vw;
					GUI.enabled = !_bezig;
					if (Gevaarlijk(new Rect(xr2, y2, vw, 28), "eruit" + l.id, T("eruit"))) ClanActie($"/api/clan/leden/{l.id}/verwijderen");
					GUI.enabled = true;
					xr2 -= 6;
				}
				if (baas)
				{
					var vw = Stijl.KnopKlein.CalcSize(new GUIContent(T("maak_baas"))).x + 6;
					xr2 -= vw;
					GUI.enabled = !_bezig;
					// Handing over the boss role uses the same rol endpoint with "baas" and needs
					// a confirming second click.
					if (Gevaarlijk(new Rect(xr2, y2, vw, 28), "baas" + l.id, T("maak_baas"))) ClanActie($"/api/clan/leden/{l.id}/rol", new RolBody { rol = "baas" });
					GUI.enabled = true;
					xr2 -= 6;

					// A lid row offers promotion to luitenant; any other role is offered demotion
					// to lid.
					var nieuw = l.rol == "lid" ? "luitenant" : "lid";
					KnopRechts(ref xr2, y2, T(nieuw == "luitenant" ? "maak_luitenant" : "maak_lid"), out var rol);
					if (rol) ClanActie($"/api/clan/leden/{l.id}/rol", new RolBody { rol = nieuw });
				}
			}
			GUI.EndScrollView();
		}

		#endregion
		#region Groepsklussen

		/// <summary>
		/// Lobbies in the player's town first, then the group jobs that can be started, in one
		/// scroll list.
		/// </summary>
		private void TekenGroep(Rect vak)
		{
			if (_groep == null) { Laden(vak); return; }
			GUI.Label(new Rect(vak.x + 10, vak.y, vak.width - 20, 36), T("groep_uitleg"), Stijl.Klein);
			var lijst = new Rect(vak.x, vak.y + 40, vak.width, vak.height - 40);
			var lobbys = _groep.lobbys  ?? Array.Empty<Lobby>();
			var klussen = _groep.klussen ?? Array.Empty<GroepKlus>();
			// Content height: 22 for the header, 52 per lobby with at least one row for the empty
			// message, 30 for the gap and second header, and 52 per job. No lobbies and three jobs
			// give 22+52+30+156 = 260.
			var inhoud = new Rect(0, 0, lijst.width - 18, 22 + Math.Max(1, lobbys.Length) * 52 + 30 + klussen.Length * 52);
			_lijstScroll = Aanraak.BeginScrollView(lijst, _lijstScroll, inhoud, false, false);
			var ry = 0f;
			GUI.Label(new Rect(10, ry, inhoud.width - 20, 18), "<size=11><color=#c9a24f>" + T("lobbys", (_groep.plaats ?? "").ToUpperInvariant()) + "</color></size>", Stijl.Klein);
			ry += 22;
			if (lobbys.Length == 0)
			{
				GUI.Label(new Rect(10, ry + 4, inhoud.width - 20, 22), T("geen_lobbys"), Stijl.Tekst);
				ry += 52;
			}
			foreach (var l in lobbys)
			{
				var r = new Rect(0, ry, inhoud.width, 48);
				Stijl.Vlak(r, new Color(1, 1, 1, l.ik_erin ? 0.07f : 0.045f));
				var tekstbreed = Smal(vak) ? r.width - 150 : r.width - 300;
				GUI.Label(new Rect(r.x + 12, r.y + 2, tekstbreed, 22), l.klus, Stijl.KopRegel);
				var namen = string.Join(", ", l.deelnemers ?? Array.Empty<string>());
				var regel = T("crew", l.aantal, l.nodig, l.leider, Opmaak.Tijd(l.seconden_over)) + " · " + namen;
				// A player who cannot join and is not in the lobby sees the server's reason
				// instead of the crew line.
				if (!l.kan && !l.ik_erin && !string.IsNullOrEmpty(l.reden)) regel = $"<color=#c8553d>{l.reden}</color>";
				GUI.Label(new Rect(r.x + 12, r.y + 24, tekstbreed, 18), Stijl.Afkappen(regel, Stijl.KleinRegel, tekstbreed), Stijl.KleinRegel);
				var xr = r.xMax - 8;
				// Inside the lobby only leaving is offered; otherwise joining, disabled when kan
				// is false.
				if (l.ik_erin)
				{
					KnopRechts(ref xr, r.y + 10, T("uitstappen"), out var uit);
					if (uit) GroepActie($"/api/lobbys/{l.id}/verlaten");
				}
				else
				{
					KnopRechts(ref xr, r.y + 10, T("aansluiten"), out var aan, l.kan);
					if (aan) GroepActie($"/api/lobbys/{l.id}/aansluiten");
				}
				ry += 52;
			}

			ry += 8;
			GUI.Label(new Rect(10, ry, inhoud.width - 20, 18), "<size=11><color=#c9a24f>" + T("klussen") + "</color></size>", Stijl.Klein);
			ry += 22;
			foreach (var k in klussen)
			{
				var r = new Rect(0, ry, inhoud.width, 48);
				Stijl.Vlak(r, new Color(1, 1, 1, 0.035f));
				GUI.Label(new Rect(r.x + 12, r.y + 2, r.width - 160, 22), k.kan ? k.naam : $"<color=#9c9488>{k.naam}</color>", Stijl.KopRegel);
				// An available job shows career, players, chance, share and duration; an
				// unavailable one shows career, players and the reason in red.
				var regel = k.kan
					? T("klus_regel", k.loopbaan, k.spelers, k.kans, Opmaak.Geld(k.buit), Opmaak.Tijd(k.duur))
					: $"{k.loopbaan} · {k.spelers} · <color=#c8553d>{k.reden}</color>";
				GUI.Label(new Rect(r.x + 12, r.y + 24, r.width - 160, 18), regel, Stijl.KleinRegel);
				var xr = r.xMax - 8;
				// Starting is disabled when kan is false.
				KnopRechts(ref xr, r.y + 10, T("starten"), out var start, k.kan);
				if (start) GroepActie("/api/groepsklussen/" + k.id + "/starten");
				ry += 52;
			}
			GUI.EndScrollView();
		}

		#endregion

		#region Texten

		/// <summary>
		/// Dutch texts; T uses these when Taal.Huidig is "nl". The keys should match those in
		/// EnTeksten, because a missing key shows as its own name.
		/// </summary>
		private static readonly Dictionary<string, string> NlTeksten = new Dictionary<string, string>
		{
			["sociaal"] = "Vrienden en clan",
			["sluiten"] = "Sluiten",
			["tab_vrienden"] = "Vrienden",
			["tab_chat"] = "Chat",
			["tab_clan"] = "Clan",
			["tab_groep"] = "Groepsklussen",

			["jouw_code"] = "JOUW VRIENDCODE",
			["code_uitleg"] = "Geef deze code aan een vriend; met zijn code stuur jij een verzoek.",
			["code_invoeren"] = "Code van een vriend",
			["toevoegen"] = "Toevoegen",
			["verzoeken"] = "VERZOEKEN",
			["verstuurd"] = "VERSTUURD, WACHT OP ANTWOORD",
			["accepteren"] = "Accepteren",
			["weigeren"] = "Weigeren",
			["intrekken"] = "Intrekken",
			["vrienden"] = "VRIENDEN ({0})",
			["geen_vrienden"] = "Nog geen vrienden. Wissel codes uit en speel samen.",
			["online"] = "online",
			["gezien"] = "{0} geleden",
			["nooit"] = "nog niet gezien",
			["chat"] = "Chat",
			["uitnodigen"] = "Clan",
			["verwijderen"] = "Verwijderen",
			["zeker"] = "Zeker?",

			["kanalen"] = "GESPREKKEN",
			["clankanaal"] = "Clankanaal",
			["kies_gesprek"] = "Kies links een vriend of je clan.",
			["geen_berichten"] = "Nog geen berichten.",
			["sturen"] = "Sturen",
			["nieuw"] = "nieuw",

			["geen_clan"] = "Je zit nog niet in een clan.",
			["oprichten"] = "Clan oprichten",
			["clan_naam"] = "Naam",
			["clan_tag"] = "Tag (2–4)",
			["oprichten_knop"] = "Oprichten voor {0}",
			["uitnodigingen"] = "UITNODIGINGEN",
			["uitnodiging_van"] = "[{0}] {1} · van {2}",
			["leden"] = "LEDEN ({0}/{1})",
			["jouw_rol"] = "Jij bent {0}.",
			["rol_baas"] = "baas",
			["rol_luitenant"] = "luitenant",
			["rol_lid"] = "lid",
			["maak_luitenant"] = "Luitenant",
			["maak_lid"] = "Lid",
			["maak_baas"] = "Baas maken",
			["eruit"] = "Eruit",
			["verlaten"] = "Verlaten",
			["opheffen"] = "Opheffen",
			["clan_uitleg"] = "Nodig vrienden uit vanuit het tabblad Vrienden (knop Clan). Alleen de baas deelt rollen uit.",

			["groep_uitleg"] = "Een groepsklus doe je met vrienden of clangenoten in dezelfde plaats. Start een lobby; zodra de crew vol is, begint hij voor iedereen. De buit wordt eerlijk gedeeld.",
			["lobbys"] = "LOBBY'S IN {0}",
			["geen_lobbys"] = "Geen open groepsklussen van vrienden of je clan hier.",
			["klussen"] = "GROEPSKLUSSEN",
			["aansluiten"] = "Aansluiten",
			["starten"] = "Starten",
			["uitstappen"] = "Uitstappen",
			["crew"] = "{0}/{1} · start: {2} · nog {3}",
			["klus_regel"] = "{0} · {1} spelers · kans {2}% · jouw deel {3} · {4}",

			["laden"] = "Laden ..."
		};

		/// <summary>
		/// English texts, used for every language other than "nl".
		/// </summary>
		private static readonly Dictionary<string, string> EnTeksten = new Dictionary<string, string>
		{
			["sociaal"] = "Friends and clan",
			["sluiten"] = "Close",
			["tab_vrienden"] = "Friends",
			["tab_chat"] = "Chat",
			["tab_clan"] = "Clan",
			["tab_groep"] = "Group jobs",

			["jouw_code"] = "YOUR FRIEND CODE",
			["code_uitleg"] = "Give this code to a friend; with their code you send a request.",
			["code_invoeren"] = "A friend's code",
			["toevoegen"] = "Add",
			["verzoeken"] = "REQUESTS",
			["verstuurd"] = "SENT, WAITING FOR AN ANSWER",
			["accepteren"] = "Accept",
			["weigeren"] = "Decline",
			["intrekken"] = "Withdraw",
			["vrienden"] = "FRIENDS ({0})",
			["geen_vrienden"] = "No friends yet. Swap codes and play together.",
			["online"] = "online",
			["gezien"] = "{0} ago",
			["nooit"] = "not seen yet",
			["chat"] = "Chat",
			["uitnodigen"] = "Clan",
			["verwijderen"] = "Remove",
			["zeker"] = "Sure?",

			["kanalen"] = "CONVERSATIONS",
			["clankanaal"] = "Clan channel",
			["kies_gesprek"] = "Pick a friend or your clan on the left.",
			["geen_berichten"] = "No messages yet.",
			["sturen"] = "Send",
			["nieuw"] = "new",

			["geen_clan"] = "You are not in a clan yet.",
			["oprichten"] = "Found a clan",
			["clan_naam"] = "Name",
			["clan_tag"] = "Tag (2–4)",
			["oprichten_knop"] = "Found for {0}",
			["uitnodigingen"] = "INVITATIONS",
			["uitnodiging_van"] = "[{0}] {1} · from {2}",
			["leden"] = "MEMBERS ({0}/{1})",
			["jouw_rol"] = "You are {0}.",
			["rol_baas"] = "boss",
			["rol_luitenant"] = "lieutenant",
			["rol_lid"] = "member",
			["maak_luitenant"] = "Lieutenant",
			["maak_lid"] = "Member",
			["maak_baas"] = "Make boss",
			["eruit"] = "Kick",
			["verlaten"] = "Leave",
			["opheffen"] = "Disband",
			["clan_uitleg"] = "Invite friends from the Friends tab (Clan button). Only the boss hands out roles.",

			["groep_uitleg"] = "You do a group job with friends or clanmates in the same town. Open a lobby; once the crew is full, it starts for everyone. The loot is split fairly.",
			["lobbys"] = "LOBBIES IN {0}",
			["geen_lobbys"] = "No open group jobs from friends or your clan here.",
			["klussen"] = "GROUP JOBS",
			["aansluiten"] = "Join",
			["starten"] = "Start",
			["uitstappen"] = "Leave",
			["crew"] = "{0}/{1} · started by {2} · {3} left",
			["klus_regel"] = "{0} · {1} players · chance {2}% · your share {3} · {4}",

			["laden"] = "Loading ..."
		};

		/// <summary>
		/// Looks the key up in the table for the current language and returns the key itself when
		/// it is missing.
		/// </summary>
		private static string T(string sleutel)
		{
			return (Taal.Huidig == "nl" ? NlTeksten : EnTeksten).TryGetValue(sleutel, out var tekst) ? tekst : sleutel;
		}

		/// <summary>
		/// Fills {0}, {1} and so on with string.Format, for example T("leden", 3, 10) gives "LEDEN
		/// (3/10)" in Dutch.
		/// </summary>
		private static string T(string sleutel, params object[] waarden) => string.Format(T(sleutel), waarden);

		/// <summary>
		/// Lists the keys of one of the two tables so other code can read them.
		/// </summary>
		public static IEnumerable<string> Sleutels(bool nl) => (nl ? NlTeksten : EnTeksten).Keys;

		#endregion

		/// <summary>
		/// Request bodies for Post, serialized by Api; TekstBody carries the same sinds value that
		/// a chat poll sends.
		/// </summary>
		[Serializable] private class CodeBody    { public string code; }
		[Serializable] private class TekstBody   { public string tekst; public int sinds; }
		[Serializable] private class ClanBody    { public string naam; public string tag; }
		[Serializable] private class RolBody     { public string rol; }
		#endregion
	}
}
