/*
 * Holds the serializable shapes that map and player server answers are read into; public fields
 * are named in lowercase with underscores to match the keys they are filled from. Nesting carries
 * the map hierarchy: KaartWereld lists continents, countries and cities, KaartLand its provinces,
 * KaartProvincie its cities and KaartStad its districts and neighbourhoods, each with a Vorm
 * outline. The only behaviour is Logstroom.Filter, which picks message lines by kind.
 */
using System;

namespace VeltaVan.Net
{
   // Een vorm op de kaart: punten, driehoeken en ringen.
   [Serializable]
   public sealed class Vorm
   {
      /// <summary>
      /// This is a flat coordinate list read in pairs, longitude first and then latitude, as
      /// Gebied.Punten projects it; n points take 2n floats.
      /// </summary>
      public float[] p;
      /// <summary>
      /// Point indices come in groups of three, one triangle per group. Index 0 means the first
      /// pair in p, so every value must stay below p.Length / 2.
      /// </summary>
      public int[] t;
      public int[] r;
   }

   [Serializable]
   public sealed class Continent
   {
      public string id, naam;
      public bool open;
      /// <summary>
      /// Projectie.Kader reads a four-value box like this as two corners, longitude then latitude
      /// for each, with the lower corner first. With fewer than four values it falls back to the
      /// whole world.
      /// </summary>
      public float[] kader;
   }

   // Eén stad als punt op de wereldkaart.
   [Serializable]
   public sealed class StadPunt
   {
      public string id, naam;
      public float[] punt;
      public string formaat;
      public int inwoners;
      /// <summary>
      /// Province, country and continent are referred to only by id strings, not by nested objects.
      /// </summary>
      public string provincie_id;
      public string land_id;
      public string continent_id;
      public string[] specialiteiten;
      public int toezicht, anonimiteit;
   }

   // Een bestaand bondgenootschap van landen.
   [Serializable]
   public sealed class Unie
   {
      public string id, naam;
      public string[] landen;
   }

   // Eén land op de politieke kaart.
   [Serializable]
   public sealed class LandVorm
   {
      public string id, naam, continent, unie;
      public bool open;
      public float[] midden;
      public float[] kader;
      public Vorm vorm;

      public int spelers;

      public int inkomen, corruptie;

      public float rivaliteit;

      public int zorg;

      public string beleid;

      public string[] productie, doorvoer, markt;

      public float toezicht, anonimiteit;
   }

   // Een code met z'n naam.
   [Serializable]
   public sealed class Code
   {
      public string code, naam;
   }

   // Heel de wereld — /kaart zonder land of provincie.
   [Serializable]
   public sealed class KaartWereld
   {
      public string bronnen;
      public Continent[] continenten;
      public Unie[] unies;
      public LandVorm[] landen;
      public StadPunt[] steden;
      public Code[] producten, beleid, formaten, specialiteiten;
      /// <summary>
      /// These counts are separate int fields next to the arrays, and nothing here ties them to the
      /// array lengths.
      /// </summary>
      public int open_landen, open_provincies, plaatsen, wijken;
      public int spelers;
   }


   // Eén provincie van een land op de kaart.
   [Serializable]
   public sealed class ProvincieVorm
   {
      public string id, naam;
      public bool open;
      public float[] midden;
      public float[] kader;
      public int km2, plaatsen;
      public Vorm vorm;
      public int spelers;
   }

   [Serializable]
   public sealed class KaartLand
   {
      public string id, naam;
      public bool open;
      public float[] kader;
      public string continent, unie;
      public long inwoners;
      public int km2;
      public int inkomen, corruptie;
      public float rivaliteit;
      public float moorden;

      public int zorg;

      public string beleid;

      public string rol;

      public string markt;

      public string lokale_kennis;
      public int spelers;
      /// <summary>
      /// Provinces are the only nested level here; a province's cities arrive in a separate
      /// KaartProvincie answer.
      /// </summary>
      public ProvincieVorm[] provincies;
   }

   // Het formaat van een stad.
   [Serializable]
   public sealed class Formaat
   {
      public string code, naam;
      public float afzet, sporen;
   }

   // Eén stad in een provincie.
   [Serializable]
   public sealed class StadVorm
   {
      public string id, naam;
      public Formaat formaat;
      public int inwoners, km2;
      public float[] punt;
      public float[] kader;
      public Vorm vorm;
      public int stadsdelen, wijken;
      public int spelers;
   }

   // Antwoord van /kaart provincie= — de provincie met haar steden.
   [Serializable]
   public sealed class KaartProvincie
   {
      public string id, naam;
      public bool open;
      public float[] kader;
      public int km2;
      public string land;
      public string land_id;
      public int spelers;
      public StadVorm[] steden;
   }

   // Eén stadsdeel van een stad.
   [Serializable]
   public sealed class StadsdeelVorm
   {
      public string id, naam;
      public float[] midden;
      public int km2;
      public int wijken;
      public Vorm vorm;
      public int spelers;
   }

   // Eén wijk van een stad.
   [Serializable]
   public sealed class WijkVorm
   {
      public string id, naam, stadsdeel, stadsdeel_naam;
      public float[] midden;
      public int km2;
      public int inwoners;
      public float welvaart;

      public float rivaliteit;

      public int gewond_kans;

      public string specialiteit, specialiteit_naam;

      public string bekend;
      public int sociale_controle;
      public float bezoekers;

      public int toezicht, anonimiteit;

      public int zakkenrollen;

      // De omgevingen van deze wijk.
      public VeltaVan.Straat.WijkOmgeving omgeving;
      public Vorm vorm;
      public int spelers;
   }

   // Antwoord van /kaart stad= — de stad met stadsdelen en wijken.
   [Serializable]
   public sealed class KaartStad
   {
      public string id, naam;

      public float[] punt;
      public string continent;

      public Formaat formaat;
      public int inwoners, km2;
      public string provincie, provincie_id;
      public string land, land_id;
      public float[] kader;
      public Vorm vorm;
      public int spelers;
      public float welvaart, rivaliteit;
      /// <summary>
      /// Districts and neighbourhoods come as two flat arrays side by side. A WijkVorm names its
      /// district through its stadsdeel field rather than being nested under it.
      /// </summary>
      public StadsdeelVorm[] stadsdelen;
      public WijkVorm[] wijken;
      public int omgeving;

      // de omgevingen van deze stad
      public VeltaVan.Straat.Omgeving[] omgevingen;
   }

   // Eén plaats waar een doel kan.
   [Serializable]
   public sealed class DoelPlaats
   {
      public string id, naam;
      public string provincie, provincie_id;
      public string land, land_id;
      public string formaat;
      public int inwoners;
   }

   // Eén doel, met de plaatsen waar het kan.
   [Serializable]
   public sealed class Doel
   {
      public string id, naam, tekst, loopbaan;
      public DoelPlaats[] plaatsen;
   }
   [Serializable]
   public sealed class Voorraad
   {
      public string id, naam;
      public int aantal;
      public string groep;
   }

   // Eén ding dat een heler verkoopt.

   [Serializable]
   public sealed class HelerWaar
   {
      public bool hier_niet;
      public int basisprijs;
      public string id, naam, groep;
      public int prijs, rank;
      public string rank_naam;
      public bool kan_kopen;
      public bool verbruik;
      public int slijt;
      public int aantal;
      public int nodig_voor;
      public string[] voorbeeld, via_klus;
      public string soort;
      public int inkoop;
   }

   // Eén soort pand dat je hier kunt kopen.
   [Serializable]
   public sealed class PandSoort
   {
      public string soort, naam;
      public int plekken, npc, spelers, jij, vrij;
      public long prijs;
      public int omzet, winst;
      public string geld;
      public int rank;
      public string rank_naam;
      public bool kan;
      public string reden, vanaf;
      public long huur, onderhoud;
      public int personeel_min, personeel_max;
      public long loon_vol, netto_vol;
   }

   // Eén pand van jou.
   [Serializable]
   public sealed class MijnPand
   {
      public int id;
      public string soort, naam, plaats;
      public bool hier;
      public int winst;
      public long onderhoud;
      public long loon, netto;
      public int onderhoud_achterstand;
      public string geld;
      public long verkopen, aankoop, waarde;
      public string[] logboek;
      /// <summary>
      /// Initialised to 100 rather than 0, so an instance where werking is never assigned reads as
      /// 100.
      /// </summary>
      public int werking = 100;

      public string werk, personeel_tekst;
      public bool personeel_mist;
   }

   // Een pand van jou elders.
   [Serializable]
   public sealed class PandElders
   {
      public string soort, naam, waar;
   }
   [Serializable]
   public sealed class VastgoedMarkt
   {
      public string stad_naam;
      public int index, procent;
      public string richting, tekst;
      public float[] verloop;
   }

   // Antwoord van /plaatsen.
   [Serializable]
   public sealed class Pandenoverzicht
   {
      public string wijk;
      public int inwoners;
      public PandSoort[] hier;
      public MijnPand[] mijn;
      public int per_ronde;
      public int ronde_uur;
      public PandElders[] elders;
      public VastgoedMarkt vastgoed;
      /// <summary>
      /// Initialised to −1 instead of 0; geld and wit stay −1 on any instance where they are never
      /// assigned, which keeps that case apart from a real balance of 0.
      /// </summary>
      public long geld = -1;
      public long wit = -1;
   }

   // Eén handelsroute voor een product.
   [Serializable]
   public sealed class Route
   {
      public string land;
      public string naam;

      public int prijs;
      public int kans;
   }

   [Serializable]
   public sealed class InvloedProduct
   {
      public string code, naam, eenheid;

      public Route[] export;
      public Route[] import;

      public int bereik;
   }

   [Serializable]
   public sealed class Bekend
   {
      public string id, naam, land;
      public float waarde;
   }
   [Serializable]
   public sealed class Bekendheid
   {
      public Bekend[] landen;
      public Bekend[] steden;
      public float totaal;
   }

   // Eén manier om in dit land iemand om te kopen.

   [Serializable]
   public sealed class Omkoop
   {
      public string soort, naam, uitleg;
      public int prijs;
      public int kans;
      public double tot;
   }

   [Serializable]
   public sealed class Invloed
   {
      public string land, land_naam;
      public Omkoop[] omkopen;
      public double nu;
      public InvloedProduct[] producten;
      /// <summary>
      /// bekendheid and naam share the Bekendheid type, each with per-country and per-city lists
      /// plus a float total.
      /// </summary>
      public Bekendheid bekendheid, naam;
   }


   // Eén regel uit je logboek.
   [Serializable]
   public sealed class LogRegel
   {
      public double tijd;
      public string klus, loopbaan, plaats;
      public string[] met;
      public string afloop, afloop_tekst;
      public int buit;
      public float hitte, xp;
      public int kans;
   }

   // Eén bericht.
   [Serializable]
   public sealed class BerichtRegel
   {
      public double tijd;
      public string soort, soort_naam, tekst;
   }

   [Serializable]
   public sealed class BerichtSoort
   {
      public string id, naam;
      public int aantal;
   }

   // Je berichten, met Filter om op soort te kiezen.
   [Serializable]
   public sealed class Logstroom
   {
      public string soort;
      public BerichtRegel[] regels;
      public BerichtSoort[] soorten;

      /// <summary>
      /// Returns the input array itself when no filter applies and a new array otherwise, so
      /// callers cannot count on getting a copy.
      /// </summary>
      public static BerichtRegel[] Filter(BerichtRegel[] regels, string soort)
      {
         // A null list gives an empty array, never null, so the result can be looped over
         // directly.
         if (regels == null) return Array.Empty<BerichtRegel>();
         // An empty soort or the word "alles" selects every kind.
         if (string.IsNullOrEmpty(soort) || soort == "alles")
            return regels;
         // Kinds must match exactly and case-sensitively: with soort "a", lines of kind "a" stay,
         // while lines of kind "A" or with a null kind are dropped.
         return Array.FindAll(regels, r => r.soort == soort);
      }
   }
}
