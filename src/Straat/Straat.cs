namespace VeltaVan.Straat
{
    /// Wat een kant van een tegel is.
    public enum Kant : byte { Weg, Dicht, Steeg, Gracht, Buiten }

    /// Het soort stad.
    public enum Stadstype : byte
    {
        /// <summary>
        /// Dorp is 0, and the others count up in declaration order.
        /// </summary>
        Dorp,
        Europees,
        Amerikaans,
        Aziatisch,
        ZuidAmerikaans,
        Afrikaans,
    }
}
