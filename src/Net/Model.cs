using System;

namespace VeltaVan.Net
{
   // Eén manier om je hitte te laten zakken (Ik.afkoelen).
   [Serializable]
   public sealed class AfkoelActie
   {
      /// <summary>
      /// Filled by JsonUtility, which maps public fields by name, so field names must match the
      /// server's keys exactly, underscores included.
      /// </summary>
      public string id;
      public string naam;
      public string tekst;
      public string plek;
      public string plek_naam;
      public int kosten;
      public float hitte, factor;
      public int sneller_uur;
      public int wacht_uur;
      public int over;
      public bool kan;
      public string reden;

      /// <summary>
      /// Builds the effect line through Taal.T with one decimal, for example hitte 2.35 shows as
      /// "2.4". A whole number like 3 shows as "3", with no ".0".
      /// </summary>
      public string Effect()
      {
         // Factor 1.01 rather than 1 leaves room for float rounding, so a factor of 1.004 still
         // counts as no speed-up and only hitte and wacht_uur are shown. Both factor and
         // sneller_uur must be set to show the faster text.
         if (factor > 1.01f && sneller_uur > 0)
            return VeltaVan.Ui.Taal.T("afkoel_effect_sneller",
               hitte.ToString("0.#"), sneller_uur, factor.ToString("0.#"),
               wacht_uur);
         return VeltaVan.Ui.Taal.T("afkoel_effect",
            hitte.ToString("0.#"), wacht_uur);
      }
   }

   // Eén stat zoals de spelinfo hem beschrijft.
   [Serializable]
   public sealed class StatInfo
   {
      public string code, naam, groep;
   }

   // Eén stat met hoeveel punten eraan hangen.
   [Serializable]
   public sealed class Punten
   {
      public string stat;
      public int punten;
   }

   [Serializable]
   public sealed class Achtergrond
   {
      public string id, naam, past_bij;
      public Punten[] verdeling;
   }

   [Serializable]
   public sealed class Spelinfo
   {
      /// <summary>
      /// Points to hand out at creation. The shown code enforces no link between punten, start and
      /// max_per_stat.
      /// </summary>
      public int punten, start, max_per_stat, ronde_uur;
      public StatInfo[] stats;
      public Achtergrond[] achtergronden;
      public string plaats;
      public Zelfbeeld[] zelfbeelden;
   }

   // Eén antwoord op "Hoe zag je eruit?".
   [Serializable]
   public sealed class Zelfbeeld
   {
      public string id, naam, uitleg, stat;
      public int bonus;
   }

   // Wat de client opstuurt voor een nieuw personage.
   [Serializable]
   public sealed class NieuwPersonage
   {
      public string straatnaam;
      /// <summary>
      /// Each Punten entry names a stat code and how many points go to it.
      /// </summary>
      public Punten[] verdeling;
      public string wijk;
      public string zelfbeeld;
   }

   // Wat de Ik-reactie teruggeeft — een deel van het spel/get shape.
   [Serializable]
   public sealed class Meter { public string code, naam; public float waarde, max, per_uur; }
   [Serializable]
   public sealed class Stat
   {
      public string code, naam;
      public int waarde, effectief, trend;
      public float nu;
      public float[] lijn;
   }
   [Serializable]
   public sealed class StatGewicht
   {
      public string code, naam;
      public float weging, waarde;
   }
   [Serializable]
   public sealed class Groei { public string naam; public float van, naar; }
   [Serializable]
   public sealed class Klus
   {
      public StatGewicht[] stat_lijst;
      /// <summary>
      /// Every field here comes straight from the server's JSON. Fields that are absent keep their
      /// defaults: zero, false or null.
      /// </summary>
      public int d;
      public string id, naam, loopbaan, stats;
      public int kans, buit;
      public float xp, hitte;
      public int duur;
      public int geld_uur;
      public float xp_uur, hitte_uur;
      public string loopbaan_id;
      public bool verleiding, kan;
      public string reden;
      public KlusPlek plek;
      public bool erheen;
      public bool mogelijk;// niet alleen nog te zien — nu te halen
      public string[] tekort;
      public string[] mist;
      public string[] zwak;
      public int loop;
      public string groep;// waar dit werk in groep kan
      public string doelwit;
      public string methode;
      public KlusVariant[] varianten;// de andere manieren, nu

      public bool gewond;
      public string soort;
      /// <summary>
      /// A place counts only when it has a type. A KlusPlek with an empty type is treated as no
      /// place at all.
      /// </summary>
      public bool MetPlek => plek != null && !string.IsNullOrEmpty(plek.type);
   }

   // Eén manier om een plan te halen, nu — zelfde opbouw als de klus zelf,
   // plus of ze nu bij jou kan en waar je er heen moet.
   [Serializable]
   public sealed class KlusVariant
   {
      public string id, doelwit, methode, afweging;
      public int kans, buit, duur, geld_uur;
      public float hitte;
      public bool kan;
      public string reden;
      public bool erheen;
      public string plek_id, plek_naam;
      public bool beste;
   }

   // Waar een klus moet gebeuren, en wat die plek kost.
   [Serializable]
   public sealed class KlusPlek
   {
      public string type, naam, id, wijk, plek_naam;
      public int kost, voorraad, max, aantal, afstand;
      public bool hier, wagen;
      public string soort;
      /// <summary>
      /// Kept as double, unlike the map shapes, which arrive as float arrays.
      /// </summary>
      public double lon, lat;
      public int over, nog;
   }

   // Eén loopbaan van jou.
   [Serializable]
   public sealed class Loopbaan
   {
      public string id, naam;
      public int aanleg, acties, vak_xp, vakniveau, gelukt, plafond;
      public int vak_xp_niveau, vak_xp_volgend;
      public string hoofd, tweede;
      public bool actief;
      // Aangeleerd via een baan: hoeveel dagen je die inwerkt, of je hem leert
      // internaliseren (aanleg-bonus) en welke vaste effecten hij geeft.
      public int inwerk_dagen;
      public bool aanleg_bonus;
      public int bonus_buit, bonus_hitte, bonus_duur;
      public int klussen;
      public string zin, goed_voor, past, past_jou, hoger_vanaf;
      public bool vak_max;
   }

   [Serializable]
   public sealed class Rank
   {
      public int nummer;
      public string naam;
      public int niveau;
      public bool bereikt;
   }

   // De klus die nu loopt: welke, en hoelang nog.
   [Serializable]
   public sealed class LopendeKlus
   {
      public bool actief;
      public string id, naam;
      /// <summary>
      /// The remaining time can be shown as seconden_totaal minus seconden_over. A totaal of zero
      /// must be checked before dividing.
      /// </summary>
      public int seconden_totaal, seconden_over;
   }

   // Het verslag van de laatst klaargespeelde klus: wat gelukt is, wat
   // het kostte, wie er geleverd werden, en — als er iets in brak — wat.
   [Serializable]
   public sealed class Uitslag
   {
      public bool aanwezig;
      public int nummer;
      public string naam;
      public bool gelukt;
      public string tekst;
      public int buit;
      public float hitte, dossier, xp;
      public string verhaal;
      public Groei[] groei;
      public float vak_xp;
      public string loopbaan;
      /// <summary>
      /// The duration is split over two fields: 1 hour 30 minutes arrives as uren 1, minuten 30.
      /// </summary>
      public int uren, minuten;
      public string[] geleverd, kwijt;
      /// <summary>
      /// These run next to geleverd and kwijt, holding ids where those hold display names.
      /// </summary>
      public string[] geleverd_ids, kwijt_ids;
      public string keuze, gevolg, gevolg_tekst;
      public int verlies;
      /// <summary>
      /// Defaults to 1 so that an Uitslag without a breuk key still reads as a full factor rather
      /// than 0.
      /// </summary>
      public float breuk = 1f;
   }

   // Waar je bent — een deel van het spel/get shape.
   [Serializable]
   public sealed class Locatie
   {
      public string wijk;
      public string stadsdeel_id;
      public string stad_id;
      public string provincie_id;
      public string land_id;
      public string continent_id;
      public string wijk_naam;
      public string bekend;
      public string stadsdeel;
      public string stad;
      public string provincie;
      public string land;
      public string tekst;
   }

   [Serializable]
   public sealed class Opsporing
   {
      public int niveau;
      public string land, papieren;
      public bool ondergedoken;
   }
   [Serializable]
   public sealed class BendesRegel
   {
      public int niveau;
      public int aantal;
      public string naam, regel, uitleg;
   }

   // Wat Ik terugstuurt — een deel van het spel/get shape.
   [Serializable]
   public sealed class Ik
   {
      public string chauffeur;
      public string straatnaam,plaats;
      public Locatie locatie;
      public int wit, crypto;
      public float welvaart;
      public string formaat;
      public int rivaliteit, zorg, gewond_kans;
      public BendesRegel bendes;
      public string specialiteit;
      public int toezicht;
      public int anonimiteit;
      public string lokale_kennis;
      public int lokale_kennis_dagen;
      // Thuishaven — een vaste plaats.
      public string thuis;
      public string thuis_wijk;
      public bool op_reis;
      public Voorraad[] voorraad;
      public IkVoertuig voertuig;
      public int loopbaan_plekken;
      public string loopbaan_volgende_plek;
      public int geld, niveau, xp, xp_niveau, xp_volgend;
      public string rank;
      public int rank_nr;
      public string melding;
      public string volgende_stap;
      public string[] berichten;
      public int sociale_controle;
      public float bezoekers;
      public Rank[] ranks;
      public Meter[] meters;
      public Stat[] stats;
      public Klus[] klussen;
      public Loopbaan[] loopbanen;
      public string status;
      public Opsporing opsporing;
      public int status_seconden;
      public int dokter_prijs;
      public LopendeKlus klus;
      public Uitslag laatste;
      public Doelplan doelen;
      public Spelertitel titel;
      public Moment moment;
      public Aanbod aanbod;
      public Justitie justitie;
      public WereldIk wereld;
      public string[] hulp_tips;
      public AfkoelActie[] afkoelen;
      public NaamIk naam;
      public RadarIk radar;
      /// <summary>
      /// Every nested block can be null when the server leaves it out. Check before dereferencing,
      /// for example laatste or klus.
      /// </summary>
      public int zwaar_wacht;
   }

   // Het Radar-blok van /ik.
   [Serializable]
   public sealed class RadarIk
   {
      public int waarde;
      public string zone, zone_naam, zone_uitleg;
      public int[] grenzen;
      public int hitte, zicht, vrees;
      public int deel_hitte, deel_zicht, deel_vrees;
      public int vrees_hier, vrees_netwerk;
      public string vrees_uitleg;

      public int stigma, stigma_effectief, stigma_bodem;
      public string stigma_uitleg;
      public string[] gevolgen;
   }

   // Je naam: hoe bekend je bent, en waar dat vandaan komt.
   [Serializable]
   public sealed class NaamIk
   {
      public int totaal, eigen, mensen, gerucht;
      public string bron, bron_naam;
   }

   // Het seizoen dat nu loopt.
   [Serializable] public sealed class Seizoen
   {
      public int nr;
      public string naam, thema;
      public int dag, dagen, dagen_over;
      public string regel;
   }

   // Wat er in de wereld gaande is.
   [Serializable]
   public sealed class Gebeurtenis
   {
      public int id;
      public string soort, categorie, categorie_naam, bereik;
      public string land, land_naam, stad, plek, tekst;
      public double t;
      public int uur_over;
      public bool loopt, groot;
   }

   // Wat je speler te weten kon komen over de wereld.
   [Serializable]
   public sealed class WereldIk
   {
      public Seizoen seizoen;
      public Gebeurtenis[] hier;
      public int aantal;
      public string melding;
   }
   [Serializable] public sealed class Justitie
   {
      public bool actief;
      public string fase;
      public int nr;
      public string kop, tekst, standaard;
      public int seconden_over, seconden_totaal;
      public string[] regels;
      public JustitieKeuze[] keuzes;
      public bool vrij;
      public int uitspraak_nr;
      public string uitspraak;
      public bool rat;
      public int strafblad;
   }

   // Eén keuze in een justitiezaak.
   [Serializable] public sealed class JustitieKeuze
   {
      public string pad, groep, tekst, effect;
      public bool kan;
      public string reden;
   }
   [Serializable] public sealed class LopendDoel
   {
      public string id, naam, hint, fase;
      public bool klaar;
      public float voortgang;
      public string stand, beloning;
   }

   // Het stappenplan van het leven: de akte, de opname, een eigen pand,
   // een eigen zaak, een eigen plaats van vertier.
   [Serializable]
   public sealed class Doelplan
   {
      public string fase;
      public string fase_naam;
      public string fase_uitleg;
      public int fase_nr;
      public int fasen;
      public int gehaald, totaal;
      public LopendDoel[] lopend;
   }

   // Wat je draagt: wie je bent in de ogen van de populatie.
   [Serializable]
   public sealed class Spelertitel
   {
      public string id, naam, uitleg;
      public int zichtbaarheid;
      public long vermogen;
   }

   // Eén keuze uit een moment.
   [Serializable]
   public sealed class MomentKeuze
   {
      public string id, tekst, effect;
      public bool kan;
      public string reden;
      public bool standaard;
   }

   // Het moment dat nu in de klus valt.
   [Serializable]
   public sealed class Moment
   {
      public bool aanwezig;
      public string id, tekst, plek, klus;
      public int seconden_over, seconden_totaal;
      public string standaard, anders;
      public MomentKeuze[] keuzes;
   }

   // Een aanbod dat binnen is voor je loopbaan. van zegt wie het stelt.
   [Serializable]
   public sealed class Aanbod
   {
      public bool aanwezig;
      public string id, van, tekst, plek;
      public AanbodDoel doel;
      public string klus;
      public int kans, buit, seconden_over;
      public bool kan;
      public string reden;
   }

   // Waar een aanbod op mikt; Bestaat zegt of er een zaak bij hoort.
   [Serializable]
   public sealed class AanbodDoel
   {
      public string zaak, naam, soort, wijk;
      public double lon, lat;
      /// <summary>
      /// A target without a zaak id still carries a name and coordinates, but Bestaat is false.
      /// </summary>
      public bool Bestaat => !string.IsNullOrEmpty(zaak);
   }

   // Antwoord van /speler/nieuw — het token en je speler.
   [Serializable]
   public sealed class NieuwAntwoord
   {
      public string token;
      public Ik ik;
   }

   // Een foutmelding van de server.
   [Serializable]
   public sealed class Fout
   {
      public string detail;
   }

   [Serializable]
   public sealed class Logboek
   {
      public int totaal, van, gelukt;
      public long buit;
      public LogRegel[] regels;
   }

   // Antwoord van /helers — je geld en wat er te koop is.
   [Serializable]
   public sealed class HelerAntwoord
   {
      public int geld;
      public HelerWaar[] uitrusting;
      public bool bezig;
   }

   // Een voertuig van jou.
   [Serializable]
   public sealed class IkVoertuig
   {
      public int id;
      public string soort, naam, kleur, staat, staat_naam;
      public int klasse, km_u, ruimte;
      public bool lading;
      public string icoon;
      public int waarde, verkoop;
      public bool verkoop_wit;
      public int opvallen;
      public string oordeel, oordeel_tekst;
      public int ombouwen;
      public bool actief;
   }

   // Een voertuig dat je kunt kopen, bij de dealer of bij de heler.
   [Serializable]
   public sealed class GarageAanbod
   {
      public string soort, naam;
      public int klasse, km_u, ruimte;
      public bool lading;
      public string icoon;
      public int dealer, heler, heler_rank;
      public string heler_rank_naam;
      public bool heler_kan;
      public int opvallen;
      public string oordeel, oordeel_tekst;
   }

   // Iets bijzonders in je garage dat je kunt ombouwen.
   [Serializable]
   public sealed class GarageSpeciaal
   {
      public string id, naam, wordt;
      public int aantal, ombouwen;
   }

   // Antwoord van /garage — wat je voertuigen zijn en wat je kunt kopen.
   [Serializable]
   public sealed class GarageAntwoord
   {
      public int geld, wit;
      public bool bezig;
      public int plekken;
      public bool ombouwen_kan, dealer_hier;
      public float milieu;
      public IkVoertuig[] voertuigen;
      public GarageAanbod[] aanbod;
      public GarageSpeciaal[] speciaal;
      public int contant_max;
   }

   // Eén schaal uit het klussenoverzicht.
   [Serializable]
   public sealed class SchaalTelling
   {
      public int schaal;
      public string naam;
      public int aantal;
      public bool open;
      public int rank;
   }

   // Een reis naar een andere wijk: hoe lang, wat het kost en wat het je doet.
   [Serializable]
   public sealed class Reisplan
   {
      public string wijk, plaats;
      public int seconden;
      public int kosten;
      public string middel;
      public Reismiddel[] middelen;
      public string[] gevolgen;

      public bool kan;
      public string reden;
      public int pakkans;
      public string[] helpt;

      public int naam_daar;

      public int hitte_daar;

      public string thuis;

      public bool thuis_daar;
   }
   // Eén manier om er te komen, met wat die je kost — geld en kans.

   [Serializable]
   public sealed class Reismiddel
   {
      public string id, naam;
      public int seconden, kosten, pakkans;
      public bool gekozen;
   }

   // Wat er gebeurt als je je ergens vestigt.
   [Serializable]
   public sealed class Vestigplan
   {
      public string thuis;
      public string thuis_wijk;
      public string hier; // de stad waar je nu bent
      public bool op_reis;
      public int kosten;
      public bool met_pand;
      public bool kan;
      public string reden;
      public string uitleg;
   }

   [Serializable]
   public sealed class Doelen
   {
      public Doel[] doelen;
   }
}
