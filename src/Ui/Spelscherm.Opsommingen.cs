/*
 * Declares three private enums nested in the partial Spelscherm class, so only Spelscherm's own
 * code can use them; each member takes an implicit value counting from zero in declared order.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

namespace VeltaVan.Ui;

public sealed partial class Spelscherm : MonoBehaviour
{
    private enum Menudeel
    {
        Hoofd,
        Instellingen,
        Verwijderen,
        Bronnen
    }

    private enum Scherm
    {
        Verbinden,
        Naam,
        Achtergrond,
        Startplek,
        Spel,
        Kaart,
        Straat
    }

    private enum Sortering
    {
        Geld,
        Ervaring,
        Kans,
        Hitte,
        Loopbaan,
        Uur,
        /// <summary>
        /// Geen is declared last, so its implicit value is 6, above every other Sortering member.
        /// </summary>
        Geen
    }
}
