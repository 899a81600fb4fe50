using System.Collections.Generic;
using UnityEngine;

namespace VeltaVan.Straat
{
    public sealed class StraatGebaren
    {
        public enum Soort
        {
            Niets,
            Tik,
            Lang
        }

        public struct Uitkomst
        {
            public Soort Soort;
            public Vector2 Plek;
            public float Zoom;
            public Vector2 Schuif;
            public bool Bezig;
        }

        public float Drempel = 14f;
        public float LangNa = 0.5f;

        private int _vorigAantal;
        private bool _genegeerd;
        private bool _bewogen;
        private bool _lang;
        private bool _twee;
        private Vector2 _start;
        private Vector2 _vorigMidden;
        private float _startTijd;
        private float _vorigAfstand;

        /// <summary>
        /// Called once per frame with the current finger positions and a time that must only rise
        /// between calls; state carries over between calls, so each returned Uitkomst describes
        /// just this frame's change.
        /// </summary>
        public Uitkomst Stap(IReadOnlyList<Vector2> vingers, float tijd, bool magBeginnen)
        {
            // Zoom defaults to 1 so that frames without a pinch report no scale change.
            Uitkomst u = new Uitkomst { Zoom = 1f };
            int soortAantal = vingers.Count;

            if (soortAantal == 0)
            {
                // A tap is reported only on release, and only if the finger never passed Drempel,
                // no long press fired and a second finger never joined.
                if (_vorigAantal > 0 && !_genegeerd && !_bewogen && !_lang && !_twee)
                {
                    u.Soort = Soort.Tik;
                    u.Plek = _start;
                }
                _vorigAantal = 0;
                _genegeerd = _bewogen = _lang = _twee = false;
                return u;
            }

            if (_vorigAantal == 0)
            {
                // When a touch starts while magBeginnen is false, every frame is ignored until all
                // fingers lift.
                _genegeerd = !magBeginnen;
                _start = vingers[0];
                _startTijd = tijd;
                _bewogen = _lang = _twee = false;
                _vorigMidden = vingers[0];
            }

            if (_genegeerd)
            {
                _vorigAantal = soortAantal;
                return u;
            }

            u.Bezig = true;

            if (soortAantal == 1)
            {
                Vector2 nu = vingers[0];
                // Dropping from two fingers to one re-bases the pan point so it does not jump, and
                // marks the gesture as moved so no tap follows.
                if (_vorigAantal >= 2)
                {
                    _vorigMidden = nu;
                    _bewogen = true;
                }
                else if (!_bewogen)
                {
                    if ((nu - _start).magnitude > Drempel)
                    {
                        _bewogen = true;
                        // Panning measures from the start point, so the first pan covers the full
                        // distance: start (0,0) and now (15,0) give Schuif (15,0).
                        _vorigMidden = _start;
                    }
                }

                // Lang fires once, only while the finger stays within Drempel for at least LangNa.
                if (_bewogen)
                {
                    u.Schuif = nu - _vorigMidden;
                }
                else if (!_lang && !_twee && tijd - _startTijd >= LangNa)
                {
                    _lang = true;
                    u.Soort = Soort.Lang;
                    u.Plek = _start;
                }

                _vorigMidden = nu;
            }
            else
            {
                _twee = true;
                Vector2 midden = (vingers[0] + vingers[1]) * 0.5f;
                float afstand = (vingers[0] - vingers[1]).magnitude;
                // The first frame with two fingers only records the midpoint and distance as a
                // baseline.
                if (_vorigAantal >= 2)
                {
                    if (afstand > 1f && _vorigAfstand > 1f)
                    {
                        // Previous distance over current distance: spreading the fingers from 100
                        // to 200 gives Zoom 0.5, and the guards above 1 keep the divisor from
                        // being near zero.
                        u.Zoom = _vorigAfstand / afstand;
                    }
                    u.Schuif = midden - _vorigMidden;
                }
                _vorigMidden = midden;
                _vorigAfstand = afstand;
            }

            _vorigAantal = soortAantal;
            return u;
        }
    }
}
