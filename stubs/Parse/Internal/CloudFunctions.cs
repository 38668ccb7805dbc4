// Stand-in for the game's Parse cloud code: its server functions and triggers, answered from the in-process store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace Parse.Internal
{
    /// <summary>
    /// Each server function the game calls, answered from the store where its name and arguments make
    /// the answer plain; anything else fails with a ParseException, as an unknown function does on a
    /// real server. Server-only settings live in the store file's "server" section: "adminPassword"
    /// (admin functions are refused while it is unset), "dailyStart" (ISO date of daily challenge day 1;
    /// unset means 2018-01-01) and "gifts" ({"CODE": {"hints": 5, "uses": 1}}). As the server's
    /// triggers did, every change of a Level keeps the classes derived from it in step: LevelPopularEntry
    /// (each live puzzle, ranked by its favourites) and Endless (each live puzzle with an EndlessId).
    /// </summary>
    public static class CloudFunctions
    {
        private const int EndlessPageSize = 20;
        private static readonly DateTime DefaultDailyStart = new DateTime(2018, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        internal static object Call(string name, IDictionary<string, object> parameters)
        {
            lock (ParseStore.Lock)
            {
                ParseStore.EnsureLoaded();
                ParseStore.CheckSession();
                switch (name)
                {
                    case "getEndlessList":
                        return EndlessList(parameters, null);
                    case "getEndlessListExcluding":
                        string exclude = Param<string>(parameters, "exclude") ?? string.Empty;
                        return EndlessList(parameters, new HashSet<string>(exclude.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)));
                    case "getDailyChallengeDay":
                        return (long)CurrentDailyDay();
                    case "addToDailyChallenge":
                        return AddToDailyChallenge(parameters);
                    case "setDailyPositions":
                        return SetDailyPositions(parameters);
                    case "incrementStarsAdmin":
                        return ChangeStars(parameters, 1);
                    case "decrementStarsAdmin":
                        return ChangeStars(parameters, -1);
                    case "redeemGift":
                        return RedeemGift(parameters);
                }
                throw new ParseException(ParseException.ErrorCode.ScriptFailed, "Invalid function: \"" + name + "\"");
            }
        }

        private static readonly string[] PopularKeys = { "Data", "createdBy", "Stars", "QualityAlg", "EndlessId", "EndlessDifficulty" };
        private static readonly string[] EndlessKeys = { "Data", "createdBy", "EndlessDifficulty" };

        /// <summary>After a Level was saved, changed or deleted (the caller holds the store's lock).</summary>
        internal static void LevelChanged(string levelId)
        {
            JsonObject level = ParseStore.Record("Level", levelId);
            bool live = level != null && level["Deleted"] == null;
            string endlessId = live && level["EndlessId"] != null ? ParseStore.Decode(level["EndlessId"]) as string : null;
            JsonObject popular = Derive("LevelPopularEntry", levelId, live ? level : null, PopularKeys);
            if (popular != null)
            {
                popular["Rank"] = Number(level, "Stars");
            }
            Derive("Endless", levelId, string.IsNullOrEmpty(endlessId) ? null : level, EndlessKeys);
        }

        /// <summary>The entry of className whose LvlID is the level, holding the level's keys; removed
        /// (and null) without a level.</summary>
        private static JsonObject Derive(string className, string levelId, JsonObject level, string[] keys)
        {
            JsonObject table = ParseStore.ClassTable(className, true);
            JsonObject entry = ParseStore.Records(className).FirstOrDefault(r => ParseStore.Decode(r["LvlID"]) as string == levelId);
            if (level == null)
            {
                if (entry != null)
                {
                    table.Remove((string)ParseStore.Decode(entry["objectId"]));
                }
                return null;
            }
            DateTime now = ParseStore.Now();
            if (entry == null)
            {
                string id = ParseStore.NewId();
                entry = new JsonObject { ["objectId"] = id, ["createdAt"] = ParseStore.Encode(now), ["LvlID"] = levelId };
                table[id] = entry;
            }
            foreach (string key in keys)
            {
                if (level[key] != null)
                {
                    entry[key] = level[key].DeepClone();
                }
                else
                {
                    entry.Remove(key);
                }
            }
            entry["updatedAt"] = ParseStore.Encode(now);
            return entry;
        }

        private static T Param<T>(IDictionary<string, object> parameters, string key)
        {
            object value;
            if (!parameters.TryGetValue(key, out value) || value == null)
            {
                return default(T);
            }
            try
            {
                return ParseConvert.To<T>(value);
            }
            catch (InvalidCastException)
            {
                throw new ParseException(ParseException.ErrorCode.InvalidQuery, "Bad value for '" + key + "'.");
            }
        }

        private static void CheckAdmin(IDictionary<string, object> parameters)
        {
            JsonNode stored = ParseStore.Server["adminPassword"];
            string password = stored == null ? null : ParseStore.Decode(stored) as string;
            if (string.IsNullOrEmpty(password) || Param<string>(parameters, "adminPassword") != password)
            {
                throw new ParseException(ParseException.ErrorCode.OperationForbidden, "Not authorised.");
            }
        }

        private static JsonObject Level(IDictionary<string, object> parameters, string key)
        {
            JsonObject level = ParseStore.Record("Level", Param<string>(parameters, key));
            if (level == null)
            {
                throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "No such puzzle.");
            }
            return level;
        }

        private static long Number(JsonObject record, string key)
        {
            object value = record[key] == null ? null : ParseStore.Decode(record[key]);
            return ParseConvert.IsNumber(value) ? Convert.ToInt64(value, CultureInfo.InvariantCulture) : 0;
        }

        private static void Touch(JsonObject record)
        {
            record["updatedAt"] = ParseStore.Encode(ParseStore.Now());
        }

        /// <summary>Endless entries of the asked difficulty (2 and up is difficult) in stored order: a page
        /// that moves on with each retry, or, with an exclude list, the first ones not in it.</summary>
        private static List<object> EndlessList(IDictionary<string, object> parameters, HashSet<string> exclude)
        {
            bool difficult = Param<bool>(parameters, "difficult");
            int retries = Param<int>(parameters, "retries");
            List<JsonObject> entries = ParseStore.Records("Endless")
                .Where(r => (Number(r, "EndlessDifficulty") >= 2) == difficult)
                .ToList();
            IEnumerable<JsonObject> page;
            if (exclude != null)
            {
                page = entries.Where(r => !exclude.Contains(ParseStore.Decode(r["LvlID"]) as string ?? string.Empty)).Take(EndlessPageSize);
            }
            else
            {
                int start = entries.Count == 0 ? 0 : (Math.Max(0, retries - 1) * EndlessPageSize) % entries.Count;
                page = entries.Skip(start).Concat(entries.Take(start)).Take(EndlessPageSize);
            }
            return page.Select(r => (object)ParseStore.ToObject("Endless", r)).ToList();
        }

        private static int CurrentDailyDay()
        {
            JsonNode stored = ParseStore.Server["dailyStart"];
            DateTime start = DefaultDailyStart;
            if (stored != null)
            {
                start = DateTime.Parse((string)ParseStore.Decode(stored), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            }
            return (DateTime.UtcNow.Date - start.Date).Days + 1;
        }

        /// <summary>Queues the puzzle after the last scheduled day (and never before tomorrow).</summary>
        private static object AddToDailyChallenge(IDictionary<string, object> parameters)
        {
            CheckAdmin(parameters);
            JsonObject level = Level(parameters, "puzzle");
            long last = ParseStore.Records("Level").Select(r => Number(r, "DailyChallengeDay")).DefaultIfEmpty(0).Max();
            long day = Math.Max(last, CurrentDailyDay()) + 1;
            level["DailyChallengeDay"] = day;
            Touch(level);
            ParseStore.Persist();
            return day;
        }

        private static object SetDailyPositions(IDictionary<string, object> parameters)
        {
            CheckAdmin(parameters);
            foreach (KeyValuePair<string, object> pair in parameters)
            {
                if (pair.Key == "adminPassword")
                {
                    continue;
                }
                JsonObject level = ParseStore.Record("Level", pair.Key);
                if (level == null || !ParseConvert.IsNumber(pair.Value))
                {
                    continue;
                }
                level["DailyChallengeDay"] = Convert.ToInt64(pair.Value, CultureInfo.InvariantCulture);
                Touch(level);
            }
            ParseStore.Persist();
            return "ok";
        }

        /// <summary>An admin's star counts both as a favourite (Stars) and as an admin star (AdminStars).</summary>
        private static object ChangeStars(IDictionary<string, object> parameters, int change)
        {
            CheckAdmin(parameters);
            JsonObject level = Level(parameters, "puzzle");
            long stars = Math.Max(0, Number(level, "Stars") + change);
            level["Stars"] = stars;
            level["AdminStars"] = Math.Max(0, Number(level, "AdminStars") + change);
            Touch(level);
            LevelChanged(Param<string>(parameters, "puzzle"));
            ParseStore.Persist();
            return stars.ToString(CultureInfo.InvariantCulture);
        }

        private static object RedeemGift(IDictionary<string, object> parameters)
        {
            string code = Param<string>(parameters, "code");
            JsonObject gifts = ParseStore.Server["gifts"] as JsonObject;
            JsonObject gift = code == null || gifts == null ? null : gifts[code] as JsonObject;
            if (gift == null || Number(gift, "uses") <= 0)
            {
                throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Invalid gift code.");
            }
            gift["uses"] = Number(gift, "uses") - 1;
            ParseStore.Persist();
            return Number(gift, "hints");
        }
    }
}
