// Stand-in for the GameSparks backend (no longer exists): request API and an in-process game server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using GameSparks.Core;

namespace GameSparks
{
    public static class GameServer
    {
        public const string SAVE_GAME = "SAVE_GAME";
        public const string LOAD_GAME = "LOAD_GAME";
        public const string DAILY_CHECK = "DAILY_CHECK";
        public const string DAILY_CLAIM = "DAILY_CLAIM";

        public static List<string> events = new List<string>();
        public static Func<DateTime> today = () => DateTime.Today;

        const string DateFormat = "yyyy-MM-dd";
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        class Stored
        {
            public bool hasData;
            public string save;
            public string cash;
            public long playTime;
            public string version;
            public string lastClaim;
            public int days;
        }

        static string FilePath()
        {
            return Path.Combine(UnityEngine.Application.persistentDataPath ?? "", "gameserver.json");
        }

        static Stored Read()
        {
            string path = FilePath();
            if (!File.Exists(path))
                return new Stored();
            return JsonSerializer.Deserialize<Stored>(File.ReadAllText(path), options) ?? new Stored();
        }

        static void Write(Stored stored)
        {
            string path = FilePath();
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllText(path, JsonSerializer.Serialize(stored, options));
        }

        static string Text(Dictionary<string, object> attributes, string key)
        {
            object value;
            if (!attributes.TryGetValue(key, out value) || value == null)
                return null;
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // 0 = claimed today, 1 = claimed yesterday, -1 = never or earlier
        static int DaysSinceClaim(Stored stored)
        {
            DateTime last;
            if (stored.lastClaim == null || !DateTime.TryParseExact(stored.lastClaim, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out last))
                return -1;
            int diff = (int)(today().Date - last.Date).TotalDays;
            return diff == 0 || diff == 1 ? diff : -1;
        }

        internal static GSData Handle(string eventKey, Dictionary<string, object> attributes)
        {
            events.Add(eventKey);
            Dictionary<string, object> result = new Dictionary<string, object>();
            Stored stored;
            switch (eventKey)
            {
                case SAVE_GAME:
                    stored = Read();
                    stored.hasData = true;
                    stored.save = Text(attributes, "save");
                    stored.cash = Text(attributes, "cash");
                    stored.playTime = attributes.ContainsKey("playTime") ? Convert.ToInt64(attributes["playTime"], CultureInfo.InvariantCulture) : 0;
                    stored.version = Text(attributes, "version");
                    Write(stored);
                    result["message"] = "Saved";
                    break;
                case LOAD_GAME:
                    stored = Read();
                    result["hasData"] = stored.hasData;
                    if (stored.hasData)
                    {
                        result["save"] = stored.save;
                        result["cash"] = stored.cash;
                        result["playTime"] = stored.playTime;
                        result["version"] = stored.version;
                    }
                    break;
                case DAILY_CHECK:
                    stored = Read();
                    int since = DaysSinceClaim(stored);
                    result["due"] = since != 0;
                    result["days"] = since < 0 ? 0L : (stored.days + 1) % 8;
                    break;
                case DAILY_CLAIM:
                    stored = Read();
                    int last = DaysSinceClaim(stored);
                    if (last == 1)
                        stored.days = (stored.days + 1) % 8;
                    else if (last < 0)
                        stored.days = 0;
                    stored.lastClaim = today().Date.ToString(DateFormat, CultureInfo.InvariantCulture);
                    Write(stored);
                    result["days"] = (long)stored.days;
                    break;
            }
            return new GSData(result);
        }
    }
}

namespace GameSparks.Core
{
    public class GSData
    {
        Dictionary<string, object> data;

        public GSData(Dictionary<string, object> data)
        {
            this.data = data ?? new Dictionary<string, object>();
        }

        object Get(string key)
        {
            object value;
            data.TryGetValue(key, out value);
            return value;
        }

        public string GetString(string key)
        {
            object value = Get(key);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public long? GetLong(string key)
        {
            object value = Get(key);
            if (value == null) return null;
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public bool? GetBoolean(string key)
        {
            object value = Get(key);
            if (value == null) return null;
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }
    }
}

namespace GameSparks.Api
{
    public abstract class GSRequest<TResponse>
    {
        protected abstract TResponse Answer();

        public void Send(Action<TResponse> callback)
        {
            // The answer is computed and the callback runs before Send returns, unlike GameSparks,
            // which answers asynchronously after a server round trip.
            TResponse response = Answer();
            if (callback != null)
                callback(response);
        }
    }
}

namespace GameSparks.Api.Requests
{
    using GameSparks.Api.Responses;

    public class AuthenticationRequest : GSRequest<AuthenticationResponse>
    {
        public AuthenticationRequest SetPlayerId(string playerId)
        {
            return this;
        }

        protected override AuthenticationResponse Answer()
        {
            return new AuthenticationResponse();
        }
    }

    public class LogEventRequest : GSRequest<LogEventResponse>
    {
        string eventKey;
        Dictionary<string, object> attributes = new Dictionary<string, object>();

        public LogEventRequest SetEventKey(string eventKey)
        {
            this.eventKey = eventKey;
            return this;
        }

        public LogEventRequest SetEventAttribute(string key, object value)
        {
            attributes[key] = value;
            return this;
        }

        protected override LogEventResponse Answer()
        {
            // The event is handled in-process by GameServer, which keeps its data in a local JSON
            // file, rather than by scripts on the GameSparks backend.
            return new LogEventResponse(GameServer.Handle(eventKey, attributes));
        }
    }
}

namespace GameSparks.Api.Responses
{
    public class AuthenticationResponse
    {
        /// <summary>
        /// HasErrors is never set, so it is always false in this stub.
        /// </summary>
        public bool HasErrors { get; private set; }
    }

    public class LogEventResponse
    {
        public bool HasErrors { get; private set; }
        public GSData ScriptData { get; private set; }

        public LogEventResponse(GSData scriptData)
        {
            ScriptData = scriptData;
        }
    }
}
