/*
 * Holds one player's game state (tech points, crystals, cola, TV boost timing and multipliers, map
 * selection and per-area drill counts) and converts it to and from a string-keyed dictionary. The
 * constructor creates empty drill tables for Earth and Mars, and GetDrills, AddDrill and UseDrill
 * read and change the table for whichever area mapArea names. Serialize and Deserialize read the
 * raw-material lists from GameControl.game.values, so that object must exist before either is
 * called. The TV boost methods keep tvBoost, boostTVTime and boostGoldMultiplier in step, and
 * Deserialize recomputes tvBoost and boostGoldMultiplier from the loaded boost time.
 */
using System.Collections.Generic;
using UnityEngine;
using meldenex.serialize;
using meldenex.data;
using CodeStage.AntiCheat.ObscuredTypes;

namespace meldenex.control {
    public class GameData : ISerializable {
        public const int Max_Seconds = 43200;
        public ObscuredDouble techPoints;
        public ObscuredDouble boostTVTime;
        public ObscuredInt boostMultiplier;
        public ObscuredInt boostGoldMultiplier;
        public ObscuredInt crystals;
        public System.DateTime startTimeStamp;
        public Rect mapBounds;
        public MapType mapType;
        public MapAreaType mapArea;
        public MapAreaType maxMapArea;

        /// <summary>
        /// Outer key is the map area and inner key the resource, with the drill count as the value.
        /// Only Earth and Mars get tables here, so for any other mapArea GetDrills returns 0 and
        /// AddDrill and UseDrill change nothing.
        /// </summary>
        public Dictionary<MapAreaType, Dictionary<ResourceType, int>> drills;

        public bool tvBoost;
        public int cola;

        public System.DateTime lastPauseTime;

        public GameData() {
            techPoints = new ObscuredDouble();
            boostTVTime = new ObscuredDouble();
            cola = 0;
            crystals = new ObscuredInt();
            boostMultiplier = new ObscuredInt();
            boostGoldMultiplier = new ObscuredInt();
            mapBounds = new Rect();
            startTimeStamp = System.DateTime.Now;
            mapType = MapType.Story;

            maxMapArea = MapAreaType.Earth;
            drills = new Dictionary<MapAreaType, Dictionary<ResourceType, int>>();
            drills[MapAreaType.Earth] = new Dictionary<ResourceType, int>();
            drills[MapAreaType.Mars] = new Dictionary<ResourceType, int>();

            // Both multipliers start at 1 so that multiplying by them has no effect until a boost
            // is added.
            boostMultiplier = 1;
            boostGoldMultiplier = 1;
        }

        public void ReduceCrystals(int value) {
            // The result is clamped at zero: with 3 crystals and a value of 5, crystals becomes 0
            // rather than -2.
            crystals = Mathf.Max(0, crystals - value);
        }

        /// <summary>
        /// Time adds to whatever remains, so boosts stack. The gold multiplier is always set to 2,
        /// however many boosts are active.
        /// </summary>
        public void AddTVBoost(double amount) {
            boostTVTime = boostTVTime + amount;
            tvBoost = true;

            boostGoldMultiplier = 2;
        }

        public void DecreaseTVBoost(double seconds) {
            boostTVTime = boostTVTime - seconds;

            // Once the time runs out, it is reset to exactly 0. For example, 1 second left minus 3
            // would give -2, which would otherwise shorten the next AddTVBoost.
            if (boostTVTime <= 0) {
                tvBoost = false;
                boostTVTime = 0;
                boostGoldMultiplier = 1;
            }
        }

        public long PlaySeconds() {
            long playSeconds = 0;

            // An unset or zero-tick timestamp equals DateTime.MinValue, so it yields 0 instead of
            // the seconds since year one. The cast truncates toward zero, and a start time in the
            // future gives a negative result.
            if (startTimeStamp > System.DateTime.MinValue && startTimeStamp < System.DateTime.MaxValue) {
                playSeconds = (long) System.DateTime.Now.Subtract(startTimeStamp).TotalSeconds;
            }

            return playSeconds;
        }

        public int GetDrills(ResourceType type) {
            if (drills.ContainsKey(mapArea) && drills[mapArea].ContainsKey(type)) {
                return drills[mapArea][type];
            }

            return 0;
        }

        public void AddDrill(ResourceType type) {
            if (drills.ContainsKey(mapArea)) {
                if (drills[mapArea].ContainsKey(type)) {
                    drills[mapArea][type]++;
                } else {
                    drills[mapArea][type] = 1;
                }
            }
        }

        public void UseDrill(ResourceType type) {
            if (drills.ContainsKey(mapArea)) {
                if (drills[mapArea].ContainsKey(type)) {
                    // The count is decremented but never below zero. A resource with no entry gets
                    // an explicit 0.
                    drills[mapArea][type] = Mathf.Max(0, drills[mapArea][type] - 1);
                } else {
                    drills[mapArea][type] = 0;
                }
            }
        }

        public Dictionary<string, object> Serialize() {
            Dictionary<string, object> objs = new Dictionary<string, object>();
            // Ticks are written as a string, and Deserialize turns them back with Convert.ToInt64.
            objs[Fields.StartTimeStamp] = startTimeStamp.Ticks.ToString();
            objs[Fields.Crystals] = (int) crystals;
            objs[Fields.Cola] = cola;

            // tvBoost and boostGoldMultiplier are not saved, because Deserialize derives both from
            // this remaining time.
            objs[Fields.BoostTime] = (double) boostTVTime;
            objs[Fields.BoostMultiplier] = (int) boostMultiplier;

            objs[Fields.MapType] = (int) mapType;
            objs[Fields.MapArea] = (int) mapArea;
            objs[Fields.MaxMapArea] = (int) maxMapArea;

            objs[Fields.TechPoints] = (double) techPoints;

            // The pause time is written only once it has been set. When the key is absent on load,
            // lastPauseTime keeps its current value.
            if (lastPauseTime != default(System.DateTime)) {
                objs[Fields.LastTimeStamp] = lastPauseTime.Ticks.ToString();
            }

            // Only resources listed in each area's rawMaterials are saved, so drills on any other
            // resource are dropped.
            objs[Fields.Earth] = SerializeDrills(drills[MapAreaType.Earth], GameControl.game.values.earthValues.rawMaterials);
            objs[Fields.Mars] = SerializeDrills(drills[MapAreaType.Mars], GameControl.game.values.marsValues.rawMaterials);

            return objs;
        }

        /// <summary>
        /// Keys are the resource enum values cast to int. The loop order does not affect the
        /// result.
        /// </summary>
        Dictionary<int, int> SerializeDrills(Dictionary<ResourceType, int> drills, List<ResourceType> rawResources) {
            Dictionary<int, int> objs = new Dictionary<int, int>();

            for (int i = rawResources.Count - 1; i >= 0; i--) {
                if (drills.ContainsKey(rawResources[i])) {
                    objs[(int) rawResources[i]] = drills[rawResources[i]];
                }
            }

            return objs;
        }

        void DeserializeDrills(Dictionary<string, object> objs, Dictionary<ResourceType, int> drills, List<ResourceType> rawResources) {
            for (int i = rawResources.Count - 1; i >= 0; i--) {
                // The loaded table is string-keyed, so each resource's int value is looked up as
                // its decimal string, for example 3 as "3". Counts for resources missing from the
                // data stay unchanged.
                if (objs.ContainsKey(((int)rawResources[i]).ToString())) {
                    drills[rawResources[i]] = System.Convert.ToInt32(objs[((int)rawResources[i]).ToString()]);
                }
            }
        }

        public void Deserialize(Dictionary<string, object> data) {
            object obj = null;

            if (data.TryGetValue(Fields.StartTimeStamp, out obj)) {
                startTimeStamp = new System.DateTime(System.Convert.ToInt64(obj));
            }

            if (data.TryGetValue(Fields.Crystals, out obj)) {
                crystals = System.Convert.ToInt32(obj);
            }

            if (data.TryGetValue(Fields.Cola, out obj)) {
                cola = System.Convert.ToInt32(obj);
            }

            if (data.TryGetValue(Fields.BoostTime, out obj)) {
                boostTVTime = System.Convert.ToDouble(obj);
            }

            if (data.TryGetValue(Fields.BoostMultiplier, out obj)) {
                boostMultiplier = System.Convert.ToInt32(obj);
            }

            // A missing map type loads as Unlimited, not the Story value that the constructor
            // sets.
            if (data.TryGetValue(Fields.MapType, out obj)) {
                mapType = (MapType) System.Convert.ToInt32(obj);
            } else {
                mapType = MapType.Unlimited;
            }

            if (data.TryGetValue(Fields.MapArea, out obj)) {
                mapArea = (MapAreaType) System.Convert.ToInt32(obj);
            } else {
                mapArea = MapAreaType.Earth;
            }

            if (data.TryGetValue(Fields.MaxMapArea, out obj)) {
                maxMapArea = (MapAreaType) System.Convert.ToInt32(obj);
            }

            if (data.TryGetValue(Fields.TechPoints, out obj)) {
                techPoints = System.Convert.ToDouble(obj);
            }

            if (data.TryGetValue(Fields.Earth, out obj)) {
                // The Earth and Mars tables created in the constructor are filled in place rather
                // than replaced.
                DeserializeDrills(obj as Dictionary<string, object>, drills[MapAreaType.Earth], GameControl.game.values.earthValues.rawMaterials);
            }

            if (data.TryGetValue(Fields.Mars, out obj)) {
                DeserializeDrills(obj as Dictionary<string, object>, drills[MapAreaType.Mars], GameControl.game.values.marsValues.rawMaterials);
            }

            if (data.TryGetValue(Fields.LastTimeStamp, out obj)) {
                lastPauseTime = new System.DateTime(System.Convert.ToInt64(obj));
            }

            // With 30 seconds of boost loaded, tvBoost becomes true and the gold multiplier 2.
            // With 0 seconds, they become false and 1.
            tvBoost = boostTVTime > 0;
            boostGoldMultiplier = tvBoost ? 2 : 1;
        }
    }
}
