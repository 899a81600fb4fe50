/*
 * Declares the value types nested in the partial Straatwereld MonoBehaviour: seven structs and two
 * enums. Only Kavel is public; the others are visible only within Straatwereld. Because these are
 * structs, reading an element from an array or list yields a copy, so a changed copy has to be
 * stored back to take effect.
 */
using UnityEngine;

namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        private struct Bouwstijl
        {
            public string Naam;
            public float W0;
            public float W1;
            public float D0;
            public float D1;
            public float H0;
            public float H1;
            public float Gap;
            public float Voor;
            public bool Dicht;
            public byte Dak;
            public bool Tuin;
            public float Zaak;
            public byte Vorm;
            public float Raam;
        }

        /// <summary>
        /// A default Kavel has zeroed numbers, a zero-sized Rect, transparent black colours and
        /// null strings, so code that reads Zaak or Plek must handle null.
        /// </summary>
        public struct Kavel
        {
            public Rect R;
            public Color Dak;
            public float Hoogte;
            public byte Soort;
            public string Zaak;
            public byte Eigenaar;
            public int Pand;
            public Color Gevel;
            public byte DakVorm;
            public float Raam;
            public StraatZaak Info;
            public float Draai;
            public float Voet;
            public byte Vorm;
            public string Plek;
            public byte Verberg;
            public byte Toren;
            public byte Plint;
            public byte Voor;
        }

        private struct Laan
        {
            public Vector2 A;
            public Vector2 B;
            public Vector2 C;
            public Vector2 D;
            public float Breed;
            public byte Soort;
            public float Lus;
        }

        /// <summary>
        /// Holds both continuous positions (Vector2) and integer grid vectors (Vector2Int). A
        /// default instance has every field at zero or false, including Doelwit, which is therefore
        /// 0 unless it is set.
        /// </summary>
        private struct Npc
        {
            public Vector2 Pos;
            public Vector2 Richting;
            public float Snelheid;
            public float Vaart;
            public bool Auto;
            public bool Rivaal;
            public Color Kleur;
            public Vector2 P0;
            public Vector2 P1;
            public Vector2 P2;
            public bool Bocht;
            public float T;
            public float Lengte;
            public float BochtMax;
            public float Wacht;
            public Vector2Int Doel;
            public Vector2Int Dir;
            public Vector2Int Volgende;
            public byte Langs;
            public byte Baan;
            public byte Soort;
            public int Doelwit;
            public Vector2 Halte;
            public float Stop;
            public float Afgelegd;
        }

        private struct Poort
        {
            public Vector2 P;
            public Vector2 N;
            public int Kant;
        }

        private struct Prop
        {
            public byte Soort;
            public Vector2 P;
            public Vector2 R;
            public float Maat;
            public Color Kleur;
        }

        /// <summary>
        /// The members are numbered 0 to 4 in declaration order, so default(RijSoort) is Klus.
        /// </summary>
        private enum RijSoort
        {
            Klus,
            Reeks,
            Meer,
            Terug,
            Afkoel
        }

        /// <summary>
        /// Geen is member 0, so a field of this type that is never assigned reads as Geen.
        /// </summary>
        private enum Rit
        {
            Geen,
            Wacht,
            Komt,
            Rijdt
        }

        /// <summary>
        /// Pairs two grid coordinates with one continuous point; as a struct, it is copied whenever
        /// it is assigned.
        /// </summary>
        private struct Wegpunt
        {
            public Vector2Int K1;
            public Vector2Int K2;
            public Vector2 Punt;
        }
    }
}
