/*
 * Serializable carriers for help content: HulpBoek bundles chapter and tip arrays with a flag,
 * HulpVraag pairs a question with a chapter string, and HulpAntwoord returns an answer with a
 * source and chapter strings.
 */
using System;

namespace VeltaVan.Ui
{
    [Serializable]
    public sealed class HulpHoofdstuk
    {
        public string id;
        public string titel;
        public string kort;
        public string knop;
        public string tekst;
    }

    [Serializable]
    public sealed class HulpTip
    {
        public string id;
        public string hoofdstuk;
        public string tekst;
    }

    [Serializable]
    public sealed class HulpBoek
    {
        public HulpHoofdstuk[] hoofdstukken;
        public HulpTip[] tips;
        public bool llm;
    }

    [Serializable]
    public sealed class HulpVraag
    {
        public string vraag;
        public string hoofdstuk;
    }

    [Serializable]
    public sealed class HulpAntwoord
    {
        public string antwoord;
        public string bron;
        public string[] hoofdstukken;
    }
}
