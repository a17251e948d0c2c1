namespace elneTo.dataLayer.dataobject
{
    /// <summary>
    /// Fixed names compared with the table names that the screens pass to Utility.
    /// </summary>
    public static class Enumeratori
    {
        public static class Tabelle
        {
            /// <summary>Species of a transshipment.</summary>
            public const string MV2JTSPE = "MV2JTSPE";
            /// <summary>Species of a landing.</summary>
            public const string MV2JLSPE = "MV2JLSPE";
        }
    }
}
