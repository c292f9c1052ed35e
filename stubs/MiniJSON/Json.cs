// Stand-in for MiniJSON: Json.Deserialize/Serialize with Dictionary<string, object>, List<object>, long, double, string and bool, using System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        // Returns null when the text is not valid JSON, like MiniJSON.
        public static object Deserialize(string json)
        {
            if (json == null)
                return null;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                    return Convert(doc.RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject())
                        dict[p.Name] = Convert(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                        list.Add(Convert(item));
                    return list;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    if (e.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out l))
                        return l;
                    return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object obj) { return JsonSerializer.Serialize(Plain(obj)); }

        // Turns enums, chars and other objects into what JSON can hold, as MiniJSON does.
        static object Plain(object obj)
        {
            if (obj == null || obj is string || obj is bool)
                return obj;
            if (obj is IDictionary dict)
            {
                var d = new Dictionary<string, object>();
                foreach (DictionaryEntry entry in dict)
                    d[entry.Key.ToString()] = Plain(entry.Value);
                return d;
            }
            if (obj is IEnumerable list)
            {
                var l = new List<object>();
                foreach (object item in list)
                    l.Add(Plain(item));
                return l;
            }
            if (obj is char c)
                return c.ToString();
            if (obj is Enum)
                return System.Convert.ToInt64(obj, CultureInfo.InvariantCulture);
            // MiniJSON writes a float with its round-trip float text, so 0.1f gives 0.1; widening
            // to double here makes the serializer print the double's digits instead, such as
            // 0.10000000149011612.
            if (obj is float f)
                return (double)f;
            if (obj.GetType().IsPrimitive || obj is decimal)
                return obj;
            return obj.ToString();
        }
    }
}
