// Stand-in for the Unity engine: Resources. Text assets come from the "Resources" folder beside the
// game's assembly; the project holds no textures, fonts or shaders, so those load as null.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static string Map
        {
            get
            {
                var spel = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "VeltaVan");
                string map = string.IsNullOrEmpty(spel?.Location) ? AppContext.BaseDirectory : Path.GetDirectoryName(spel.Location);
                return Path.Combine(map, "Resources");
            }
        }

        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(TextAsset) && typeof(T) != typeof(Object)) return null;
            foreach (string ext in new[] { ".json", ".txt", ".bytes" })
            {
                string bestand = Path.Combine(Map, path + ext);
                if (File.Exists(bestand)) return new TextAsset(File.ReadAllBytes(bestand)) { name = Path.GetFileName(path) } as T;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object => Array.Empty<T>();
    }
}
