// Stand-in for the Unity engine: Object with the engine's null semantics, HideFlags.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Object
    {
        string _naam = "";
        internal bool _vernietigd;

        public string name
        {
            get => this is Component c ? c.gameObject.name : _naam;
            set { if (this is Component c) c.gameObject.name = value; else _naam = value; }
        }

        public HideFlags hideFlags { get; set; }

        // Marks the object; it goes at the end of the frame, as in the engine.
        public static void Destroy(Object obj)
        {
            if (obj) Speellus.Vernietig(obj);
        }

        // There are no scene loads here; every object lives until it is destroyed.
        public static void DontDestroyOnLoad(Object target) { }

        static bool Weg(Object o) => o is null || o._vernietigd;

        public static implicit operator bool(Object o) => !Weg(o);

        public static bool operator ==(Object a, Object b)
        {
            bool an = Weg(a), bn = Weg(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object o) => o is Object ob ? this == ob : o is null && Weg(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => _vernietigd ? "null" : $"{name} ({GetType().FullName})";
    }
}
