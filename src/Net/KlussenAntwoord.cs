using System;

namespace VeltaVan.Net
{
   // Het klussenoverzicht als klasse, want JsonUtility kan geen
   // losse array op het topniveau geven.
   [Serializable]
   public sealed class KlussenAntwoord
   {
      /// <summary>
      /// Wrapped in a class because JsonUtility cannot read a bare array at the top level.
      /// </summary>
      public int totaal, mogelijk;
      public int van;
      public Klus[] klussen;
      public SchaalTelling[] schalen;
   }
}
