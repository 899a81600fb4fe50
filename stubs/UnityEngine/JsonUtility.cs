// Stand-in for the Unity engine: JsonUtility with the engine's rules. Only fields take part: the
// public ones and those marked [SerializeField], of [Serializable] classes (and of the top-level
// type). After FromJson a nested serializable class and an array or list field are never null;
// fields the JSON lacks keep their values; unknown keys are ignored; enums are numbers.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public static class JsonUtility
    {
        const int Diepte = 10; // the engine's limit for nested serializable classes
        static readonly ConcurrentDictionary<Type, FieldInfo[]> _velden = new ConcurrentDictionary<Type, FieldInfo[]>();

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            Type t = typeof(T);
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t.IsArray || IsLijst(t))
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{t.Name}.'");
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                // Unity refuses types derived from MonoBehaviour or ScriptableObject here and
                // points to FromJsonOverwrite instead, while this stub builds any type it gets,
                // falling back to an uninitialized object when the type has no parameterless
                // constructor.
                object o = Nieuw(t);
                Vul(o, doc.RootElement, 0);
                return (T)o;
            }
        }

        /// <summary>
        /// Unity also has ToJson(obj, prettyPrint) for indented output; this stub writes only the
        /// compact form, with no whitespace between tokens.
        /// </summary>
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            Schrijf(sb, obj, 0);
            return sb.ToString();
        }

        static object Nieuw(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        static bool IsLijst(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        // A class or struct written as a JSON object: [Serializable] ones (not the runtime's own, such as
        // Dictionary) and the engine's structs.
        static bool IsKlasse(Type t) => !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsArray && !IsLijst(t) && !t.IsAbstract && !t.IsInterface
            && (t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace?.StartsWith("System") != true || t.IsValueType && t.Namespace == "UnityEngine");

        static Type Element(Type t) => t.IsArray ? (t.GetArrayRank() == 1 ? t.GetElementType() : null) : IsLijst(t) ? t.GetGenericArguments()[0] : null;

        static bool IsEnkel(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || IsKlasse(t);

        static bool IsVeldType(Type t)
        {
            Type e = Element(t);
            return e != null ? IsEnkel(e) : IsEnkel(t);
        }

        static FieldInfo[] Velden(Type t) => _velden.GetOrAdd(t, type =>
        {
            var lijst = new List<FieldInfo>();
            var keten = new List<Type>();
            for (Type k = type; k != null && k != typeof(object) && k != typeof(ValueType); k = k.BaseType) keten.Insert(0, k);
            foreach (Type k in keten)
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && IsVeldType(f.FieldType))
                        lijst.Add(f);
            return lijst.ToArray();
        });

        static void Vul(object o, JsonElement el, int diepte)
        {
            foreach (var f in Velden(o.GetType()))
            {
                object waarde = f.GetValue(o);
                if (el.ValueKind == JsonValueKind.Object && el.TryGetProperty(f.Name, out var v))
                {
                    if (Lees(f.FieldType, v, waarde, diepte + 1, out object nieuw)) waarde = nieuw;
                }
                else waarde = NietNull(f.FieldType, waarde, diepte + 1);
                f.SetValue(o, waarde);
            }
        }

        // A nested class or array the JSON lacks still gets an (empty) instance, as in the engine.
        static object NietNull(Type t, object waarde, int diepte)
        {
            if (t.IsArray) return waarde ?? Array.CreateInstance(t.GetElementType(), 0);
            if (IsLijst(t)) return waarde ?? Activator.CreateInstance(t);
            if (IsKlasse(t) && !t.IsValueType && diepte <= Diepte)
            {
                if (waarde == null) waarde = Nieuw(t);
                foreach (var f in Velden(t)) f.SetValue(waarde, NietNull(f.FieldType, f.GetValue(waarde), diepte + 1));
            }
            return waarde;
        }

        // Reads v as type t; false leaves the field as it was (a value of the wrong kind).
        static bool Lees(Type t, JsonElement v, object oud, int diepte, out object uit)
        {
            uit = null;
            Type e = Element(t);
            if (e != null)
            {
                var items = new List<object>();
                if (v.ValueKind == JsonValueKind.Array)
                    foreach (var item in v.EnumerateArray())
                        items.Add(Lees(e, item, null, diepte, out object w) ? w : NietNull(e, e.IsValueType ? Activator.CreateInstance(e) : null, diepte));
                else if (v.ValueKind != JsonValueKind.Null) return false;
                if (t.IsArray)
                {
                    var a = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    uit = a;
                }
                else
                {
                    var l = (IList)Activator.CreateInstance(t);
                    foreach (var i in items) l.Add(i);
                    uit = l;
                }
                return true;
            }
            if (IsKlasse(t))
            {
                if (diepte > Diepte) return false;
                object o = t.IsValueType ? (oud ?? Activator.CreateInstance(t)) : Nieuw(t);
                Vul(o, v, diepte);
                uit = o;
                return true;
            }
            switch (v.ValueKind)
            {
                case JsonValueKind.Null:
                    uit = t.IsValueType ? Activator.CreateInstance(t) : null;
                    return true;
                case JsonValueKind.String:
                    if (t != typeof(string)) return false;
                    uit = v.GetString();
                    return true;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    if (t != typeof(bool)) return false;
                    uit = v.GetBoolean();
                    return true;
                case JsonValueKind.Number:
                    if (t == typeof(bool) || t == typeof(string)) return false;
                    object getal;
                    try { getal = Getal(v, t.IsEnum ? Enum.GetUnderlyingType(t) : t); }
                    catch (OverflowException) { return false; }
                    uit = t.IsEnum ? Enum.ToObject(t, getal) : getal;
                    return true;
                default:
                    return false;
            }
        }

        // A whole number or, for an integer field, a fraction cut to its whole part (3.0 gives 3).
        static object Getal(JsonElement v, Type doel)
        {
            if (doel == typeof(float)) return (float)v.GetDouble();
            if (doel == typeof(double)) return v.GetDouble();
            if (doel == typeof(decimal)) return v.GetDecimal();
            if (v.TryGetInt64(out long l)) return Convert.ChangeType(l, doel, CultureInfo.InvariantCulture);
            if (v.TryGetUInt64(out ulong ul)) return Convert.ChangeType(ul, doel, CultureInfo.InvariantCulture);
            return Convert.ChangeType(Math.Truncate(v.GetDouble()), doel, CultureInfo.InvariantCulture);
        }

        static void Schrijf(StringBuilder sb, object o, int diepte)
        {
            sb.Append('{');
            bool eerste = true;
            foreach (var f in Velden(o.GetType()))
            {
                if (IsKlasse(f.FieldType) && diepte >= Diepte) continue;
                if (!eerste) sb.Append(',');
                eerste = false;
                Tekst(sb, f.Name);
                sb.Append(':');
                Waarde(sb, f.FieldType, f.GetValue(o), diepte + 1);
            }
            sb.Append('}');
        }

        static void Waarde(StringBuilder sb, Type t, object w, int diepte)
        {
            Type e = Element(t);
            if (e != null)
            {
                sb.Append('[');
                if (w != null)
                {
                    bool eerste = true;
                    foreach (var item in (IEnumerable)w)
                    {
                        if (!eerste) sb.Append(',');
                        eerste = false;
                        Waarde(sb, e, item, diepte);
                    }
                }
                sb.Append(']');
            }
            else if (IsKlasse(t)) Schrijf(sb, w ?? Nieuw(t), diepte);
            else if (t == typeof(string)) Tekst(sb, (string)w ?? "");
            else if (t == typeof(bool)) sb.Append((bool)w ? "true" : "false");
            else if (t.IsEnum) sb.Append(Convert.ToInt64(w, CultureInfo.InvariantCulture));
            else if (t == typeof(float)) sb.Append(((float)w).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(double)) sb.Append(((double)w).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(char)) sb.Append((int)(char)w);
            else sb.Append(Convert.ToString(w, CultureInfo.InvariantCulture));
        }

        static void Tekst(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
