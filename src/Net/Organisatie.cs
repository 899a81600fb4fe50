using System;

namespace VeltaVan.Net
{
   // Antwoord van /organisatie, en van elke actie op dat scherm: je mensen,
   // wie je kunt werven, en je ladingen.
   [Serializable]
   public sealed class Organisatie
   {
      public string melding;
      public int geld;
      public OrgMens[] mensen;
      public int in_dienst, max_mensen;
      public long loon_per_ronde;
      public int ronde_uur;
      /// <summary>Seconds until the next payday, counted from the moment the answer arrived.</summary>
      public int volgende_ronde;
      public OrgUitbesteed[] uitbesteedbaar;
      public OrgKandidaat[] kandidaten;
      public OrgPand[] panden;
      public OrgProduct[] producten;
      public OrgMaat[] maten;
      public OrgLading[] lopend, afgerond;
      public int max_lopend;
   }

   // Eén mens in dienst.
   [Serializable]
   public sealed class OrgMens
   {
      public int id;
      public string naam, rol, rol_naam, plaats;
      /// <summary>Id of the job this person does at a distance; empty means none.</summary>
      public string opdracht, opdracht_naam;
      public bool bezig;
      /// <summary>0 means not posted at a property.</summary>
      public int pand_id;
      public string pand_naam;
      public int vaardigheid, loyaliteit;
      public bool kan_pand;
      public long loon;
   }

   // Een klus die je een mens kunt laten doen.
   [Serializable]
   public sealed class OrgUitbesteed
   {
      public string id, naam;
      public bool kan;
      public int zelf, nodig;
   }

   // Iemand die je kunt werven.
   [Serializable]
   public sealed class OrgKandidaat
   {
      public string id, naam, rol, rol_naam, reden;
      public bool kan;
      public long loon, handgeld;
      public int vaardigheid, loyaliteit;
   }

   // Een pand van jou waar een mens kan staan. bij_* is de naam van wie die plek al heeft.
   [Serializable]
   public sealed class OrgPand
   {
      public int id;
      public string naam;
      public bool kok, boekhouder;
      public string bij_kok, bij_boekhouder, bij_spierballen;
   }

   // Een product voor een lading: waar je het koopt en waar het heen kan.
   [Serializable]
   public sealed class OrgProduct
   {
      public string code, naam, eenheid;
      public float inkoop;
      public int basis;
      public OrgLand[] bronnen, markten;
   }

   // Een land als bron of als markt, met de straatprijs daar.
   [Serializable]
   public sealed class OrgLand
   {
      public string land, naam;
      public long prijs;
   }

   // Een omvang voor een lading; factor maal de basis van het product.
   [Serializable]
   public sealed class OrgMaat
   {
      public string code, naam;
      public bool kan;
      public string rank_naam;
      public int factor;
   }

   // Een lading onderweg of afgelopen. afloop is "gelukt" als hij aankwam.
   [Serializable]
   public sealed class OrgLading
   {
      public string product_naam, eenheid, van_naam, naar_naam;
      public string[] mensen;
      public int kans;
      public long omvang, waarde, inkoop;
      /// <summary>Seconds until arrival, counted from the moment the answer arrived.</summary>
      public int resterend;
      public string afloop, afloop_tekst, dief;
      public string[] opgepakt;
   }

   // Antwoord van /ladingen/plan: wat een lading zou kosten en opleveren.
   [Serializable]
   public sealed class LadingPlan
   {
      public bool kan;
      public string reden;
      public int kans, smokkelkans, bonus;
      public long inkoop, waarde, omvang, winst;
      public int reistijd;
      /// <summary>Shown as the server writes it, e.g. "1.240 km".</summary>
      public string afstand;
   }

   // Wat je meestuurt om een lading te versturen. Mensen zijn ids; 0 is niemand.
   [Serializable]
   public sealed class NieuweLadingInvoer
   {
      public string product, maat, van, naar;
      public int koerier, chauffeur, spierballen;
   }
}
