// Stand-in for the game engine (headless): JsonUtility over public and [SerializeField] fields of [Serializable] types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Converts objects to and from JSON text by reflection over their instance fields: public
    /// fields and those marked SerializeField, on types marked Serializable, skipping readonly,
    /// const and NonSerialized fields. ToJson walks the fields through WriteObject and WriteValue.
    /// Strings and numbers are written directly, enums as integers, and one-dimensional arrays and
    /// List&lt;T&gt; of scalars or serializable types as JSON arrays; a null nested object is
    /// written as a default instance. FromJson parses the text with System.Text.Json, creates the
    /// target, and lets ReadObjectInto and TryRead fill only the fields present in the JSON,
    /// leaving a field unchanged when its value cannot be converted. Each type's field list is
    /// cached under a lock, and objects nested more than ten levels deep are written as empty and
    /// not read.
    /// </summary>
    public static class JsonUtility
    {
        private const int MaxDepth = 10;

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t.IsArray || IsList(t))
                throw new ArgumentException("JsonUtility.ToJson does not support engine types or primitives; pass an object.");
            var sb = new StringBuilder();
            WriteObject(sb, obj, t, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            JsonElement root = ParseRoot(json);
            object target = NewInstance(type);
            ReadObjectInto(root, target, type, 0);
            return target;
        }

        private static JsonElement ParseRoot(string json)
        {
            try
            {
                using var doc = JsonDocument.Parse(json);
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                return doc.RootElement.Clone();
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        // ---- field discovery ----

        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] SerializedFields(Type t)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(t, out FieldInfo[] cached)) return cached;
                var chain = new List<Type>();
                for (Type c = t; c != null && c != typeof(object) && c != typeof(ValueType) && c != typeof(Object); c = c.BaseType) chain.Add(c);
                chain.Reverse();
                var list = new List<FieldInfo>();
                foreach (Type c in chain)
                {
                    foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        bool serializeField = f.IsDefined(typeof(SerializeField), true);
                        if (!f.IsPublic && !serializeField) continue;
                        if (!IsSupported(f.FieldType)) continue;
                        list.Add(f);
                    }
                }
                FieldInfo[] result = list.ToArray();
                fieldCache[t] = result;
                return result;
            }
        }

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>
        /// Fields typed as engine objects fail this test, so this stub leaves them out of the JSON.
        /// The engine's ToJson writes such references as instance IDs instead.
        /// </summary>
        private static bool IsSerializableComposite(Type t) =>
            !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsArray && !IsList(t) && !t.IsAbstract && !t.IsInterface
            && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && !t.IsGenericTypeDefinition && !(t.IsGenericType && !t.IsValueType && t.Assembly == typeof(object).Assembly)
            && t.Assembly != typeof(object).Assembly && !t.FullName.StartsWith("System.", StringComparison.Ordinal)
            && t.IsDefined(typeof(SerializableAttribute), false);

        private static bool IsScalar(Type t) =>
            t == typeof(int) || t == typeof(float) || t == typeof(bool) || t == typeof(string) || t == typeof(double)
            || t == typeof(long) || t == typeof(short) || t == typeof(byte) || t == typeof(sbyte) || t == typeof(uint)
            || t == typeof(ulong) || t == typeof(ushort) || t == typeof(char) || t.IsEnum;

        private static bool IsSupported(Type t)
        {
            if (IsScalar(t)) return true;
            if (t.IsArray) { if (t.GetArrayRank() != 1) return false; Type e = t.GetElementType(); return !e.IsArray && !IsList(e) && (IsScalar(e) || IsSerializableComposite(e)); }
            if (IsList(t)) { Type e = t.GetGenericArguments()[0]; return !e.IsArray && !IsList(e) && (IsScalar(e) || IsSerializableComposite(e)); }
            return IsSerializableComposite(t);
        }

        private static object NewInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) return ctor.Invoke(null);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- writing ----

        private static void Newline(StringBuilder sb, bool pretty, int indent)
        {
            if (!pretty) return;
            sb.Append('\n');
            sb.Append(' ', indent * 4);
        }

        private static void WriteObject(StringBuilder sb, object obj, Type t, bool pretty, int depth)
        {
            sb.Append('{');
            FieldInfo[] fields = depth > MaxDepth ? Array.Empty<FieldInfo>() : SerializedFields(t);
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0) sb.Append(',');
                Newline(sb, pretty, depth + 1);
                WriteString(sb, fields[i].Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, fields[i].GetValue(obj), fields[i].FieldType, pretty, depth + 1);
            }
            if (fields.Length > 0) Newline(sb, pretty, depth);
            sb.Append('}');
        }

        private static void WriteValue(StringBuilder sb, object value, Type t, bool pretty, int depth)
        {
            if (t == typeof(string)) { WriteString(sb, (string)value ?? ""); return; }
            if (t == typeof(bool)) { sb.Append((bool)value ? "true" : "false"); return; }
            if (t == typeof(float)) { sb.Append(FormatFloat((float)value)); return; }
            if (t == typeof(double)) { sb.Append(FormatDouble((double)value)); return; }
            if (t == typeof(char)) { sb.Append(((int)(char)value).ToString(CultureInfo.InvariantCulture)); return; }
            if (t.IsEnum) { sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); return; }
            if (t.IsPrimitive) { sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture)); return; }
            if (t.IsArray || IsList(t))
            {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                sb.Append('[');
                if (value is IList list && list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (i > 0) sb.Append(',');
                        Newline(sb, pretty, depth + 1);
                        WriteValue(sb, list[i], e, pretty, depth + 1);
                    }
                    Newline(sb, pretty, depth);
                }
                sb.Append(']');
                return;
            }
            // Nested serializable class or struct: a null reference is written as a default instance.
            object obj = value ?? (depth > MaxDepth ? null : NewInstance(t));
            if (obj == null) { sb.Append("{}"); return; }
            WriteObject(sb, obj, t, pretty, depth);
        }

        private static string FormatFloat(float f)
        {
            if (float.IsNaN(f) || float.IsInfinity(f)) return "0.0";
            string r = f.ToString("R", CultureInfo.InvariantCulture);
            return r.IndexOf('.') < 0 && r.IndexOf('E') < 0 ? r + ".0" : r;
        }

        private static string FormatDouble(double d)
        {
            if (double.IsNaN(d) || double.IsInfinity(d)) return "0.0";
            string r = d.ToString("R", CultureInfo.InvariantCulture);
            return r.IndexOf('.') < 0 && r.IndexOf('E') < 0 ? r + ".0" : r;
        }

        private static void WriteString(StringBuilder sb, string s)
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
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // ---- reading ----

        private static void ReadObjectInto(JsonElement el, object target, Type t, int depth)
        {
            if (el.ValueKind != JsonValueKind.Object || depth > MaxDepth) return;
            foreach (FieldInfo f in SerializedFields(t))
            {
                if (!el.TryGetProperty(f.Name, out JsonElement v)) continue;
                object current = f.GetValue(target);
                if (TryRead(v, f.FieldType, current, depth + 1, out object result)) f.SetValue(target, result);
            }
        }

        private static bool TryRead(JsonElement v, Type t, object current, int depth, out object result)
        {
            result = null;
            try
            {
                if (t == typeof(string))
                {
                    if (v.ValueKind == JsonValueKind.String) { result = v.GetString(); return true; }
                    if (v.ValueKind == JsonValueKind.Null) { result = null; return true; }
                    if (v.ValueKind == JsonValueKind.Number || v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) { result = v.GetRawText(); return true; }
                    return false;
                }
                if (t == typeof(bool))
                {
                    if (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) { result = v.GetBoolean(); return true; }
                    if (v.ValueKind == JsonValueKind.Number) { result = v.GetDouble() != 0; return true; }
                    return false;
                }
                if (t.IsEnum || t.IsPrimitive)
                {
                    double d;
                    if (v.ValueKind == JsonValueKind.Number) d = v.GetDouble();
                    else if (v.ValueKind == JsonValueKind.String && double.TryParse(v.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) { }
                    else if (v.ValueKind == JsonValueKind.String && t.IsEnum && Enum.TryParse(t, v.GetString(), out object ev)) { result = ev; return true; }
                    else return false;
                    if (t == typeof(float)) result = (float)d;
                    else if (t == typeof(double)) result = d;
                    else if (t == typeof(char)) result = (char)(int)d;
                    else if (t.IsEnum) result = Enum.ToObject(t, (long)d);
                    else if (t == typeof(ulong)) result = (ulong)d;
                    else result = Convert.ChangeType((long)Math.Truncate(d), t, CultureInfo.InvariantCulture);
                    return true;
                }
                if (t.IsArray || IsList(t))
                {
                    Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    var items = new List<object>();
                    if (v.ValueKind == JsonValueKind.Array)
                    {
                        foreach (JsonElement item in v.EnumerateArray())
                        {
                            if (IsScalar(e))
                            {
                                if (TryRead(item, e, null, depth, out object r)) items.Add(r);
                                else items.Add(e.IsValueType ? Activator.CreateInstance(e) : null);
                            }
                            else
                            {
                                object o = NewInstance(e);
                                ReadObjectInto(item, o, e, depth);
                                items.Add(o);
                            }
                        }
                    }
                    else if (v.ValueKind != JsonValueKind.Null) return false;
                    if (t.IsArray)
                    {
                        Array arr = Array.CreateInstance(e, items.Count);
                        for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                        result = arr;
                    }
                    else
                    {
                        var list = (IList)Activator.CreateInstance(t);
                        foreach (object o in items) list.Add(o);
                        result = list;
                    }
                    return true;
                }
                // Nested class or struct: fields absent from the JSON keep the existing values.
                if (v.ValueKind == JsonValueKind.Object)
                {
                    object o = current ?? NewInstance(t);
                    ReadObjectInto(v, o, t, depth);
                    result = o;
                    return true;
                }
                if (v.ValueKind == JsonValueKind.Null) { result = current ?? NewInstance(t); return true; }
                return false;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException || e is InvalidOperationException)
            {
                return false;
            }
        }
    }
}
