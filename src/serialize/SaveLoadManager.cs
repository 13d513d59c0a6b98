/*
 * Turns the game state into one JSON string and back again. Save collects a dictionary from the
 * game data and from each map, writes the tree with a recursive writer into a UTF-8 buffer, and
 * stores the text and a few side values in ObscuredPrefs. LoadFromString parses the text into
 * plain dictionaries, lists, strings, longs, doubles and bools. It then hands them to the game
 * data and builds a new StoryMap for each area. SaveString mirrors the last text saved or loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using CodeStage.AntiCheat.ObscuredTypes;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;

namespace meldenex.serialize
{
    /// <summary>
    /// One JSON string holds the game data and every map, keyed by area name. The prefs keep it
    /// with the version, the current map's cash text and the play seconds of the save.
    /// </summary>
    public static class SaveLoadManager
    {
        const string SaveKey = "saveData";
        const string GameDataKey = "gameData";
        const string MapsKey = "maps";

        /// <summary>
        /// In LoadFromString this is set last, so a load that throws part-way leaves the previous
        /// text here.
        /// </summary>
        public static string SaveString;

        /// <summary>
        /// True once any save has stored the key; it says nothing about whether that text parses.
        /// </summary>
        public static bool hasSaved => ObscuredPrefs.HasKey(SaveKey);

        public static void Save()
        {
            GameControl game = GameControl.game;
            Dictionary<string, object> maps = new Dictionary<string, object>();
            foreach (KeyValuePair<MapAreaType, Map> entry in game.maps)
            {
                // Null maps are left out, so on load those areas keep whatever the game already
                // holds.
                if (entry.Value != null) maps[entry.Key.ToString()] = entry.Value.Serialize();
            }
            Dictionary<string, object> data = new Dictionary<string, object>();
            data[GameDataKey] = game.gameData.Serialize();
            data[MapsKey] = maps;

            MemoryStream stream = new MemoryStream();
            // The writer is disposed before the buffer is read, which flushes its pending bytes;
            // reading inside the block could give cut-off text.
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
            {
                Write(writer, data);
            }
            SaveString = Encoding.UTF8.GetString(stream.ToArray());

            ObscuredPrefs.SetString(SaveKey, SaveString);
            ObscuredPrefs.SetFloat(Fields.Version, LoadManager.VER);
            // The cash text is written only while a map is loaded; otherwise the previous cash
            // text stays.
            if (game.map != null) ObscuredPrefs.SetString(Fields.Cash, Formater.FormatNumber(game.map.cash, true));
            ObscuredPrefs.SetLong(Fields.StartTimeStamp, game.gameData.PlaySeconds());
        }

        public static void Load()
        {
            LoadFromString(ObscuredPrefs.GetString(SaveKey));
        }

        public static void LoadFromString(string saveString)
        {
            Dictionary<string, object> data;
            using (JsonDocument doc = JsonDocument.Parse(saveString))
            {
                // The root becomes a dictionary only when the JSON is an object.
                data = Read(doc.RootElement) as Dictionary<string, object>;
            }
            GameControl game = GameControl.game;

            object obj;
            if (data.TryGetValue(GameDataKey, out obj))
            {
                game.gameData.Deserialize(obj as Dictionary<string, object>);
            }
            if (data.TryGetValue(MapsKey, out obj))
            {
                foreach (KeyValuePair<string, object> entry in (Dictionary<string, object>)obj)
                {
                    MapAreaType area;
                    Dictionary<string, object> mapData = entry.Value as Dictionary<string, object>;
                    // Entries whose value is not an object, or whose key is not a MapAreaType
                    // name, are skipped. Areas absent from the save keep their current map.
                    if (mapData == null || !Enum.TryParse(entry.Key, out area)) continue;

                    object seed;
                    // Convert.ToInt32 is used because Read returns whole numbers as long. A
                    // missing seed gives 0. The map is built with its seed first, then filled from
                    // the rest of its data.
                    StoryMap storyMap = new StoryMap(mapData.TryGetValue(Fields.Seed, out seed) ? Convert.ToInt32(seed) : 0, area);
                    storyMap.Deserialize(mapData);
                    game.maps[area] = storyMap;
                }
            }
            SaveString = saveString;
        }

        static void Write(Utf8JsonWriter writer, object value)
        {
            // The order of checks matters: a string and a dictionary are both IEnumerable, so each
            // is tested before the array case. Ints and longs are both widened to Int64. Any other
            // type, float included, falls through to the end and is written as an
            // invariant-culture string.
            if (value == null) writer.WriteNullValue();
            else if (value is string) writer.WriteStringValue((string)value);
            else if (value is bool) writer.WriteBooleanValue((bool)value);
            else if (value is int || value is long) writer.WriteNumberValue(Convert.ToInt64(value));
            else if (value is double) WriteDouble(writer, (double)value);
            else if (value is IDictionary)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    // Keys become property names as invariant-culture text, so an enum key is
                    // written as its name.
                    writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    Write(writer, entry.Value);
                }
                writer.WriteEndObject();
            }
            else if (value is IEnumerable)
            {
                writer.WriteStartArray();
                foreach (object item in (IEnumerable)value) Write(writer, item);
                writer.WriteEndArray();
            }
            else writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        static void WriteDouble(Utf8JsonWriter writer, double value)
        {
            // NaN is turned into 0 first because Math.Min and Math.Max pass NaN through. The clamp
            // then maps positive and negative infinity to the largest finite values, since
            // Utf8JsonWriter rejects non-finite numbers.
            if (double.IsNaN(value)) value = 0;
            writer.WriteNumberValue(Math.Max(-double.MaxValue, Math.Min(double.MaxValue, value)));
        }

        static object Read(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    // A repeated property name keeps its last value.
                    foreach (JsonProperty property in element.EnumerateObject()) dictionary[property.Name] = Read(property.Value);
                    return dictionary;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray()) list.Add(Read(item));
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long number;
                    // Any number that fits a long comes back as long, so ints written earlier
                    // return as long, and a double with no fractional part may too. Only the
                    // remaining numbers come back as double.
                    if (element.TryGetInt64(out number)) return number;
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                // JSON null, and any other kind, map to null.
                default:
                    return null;
            }
        }
    }
}
