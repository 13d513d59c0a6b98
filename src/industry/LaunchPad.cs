/*
 * Collects upper and lower rocket parts, using freighter parts when its map area is Mars, and
 * pairs them into rockets as they arrive, keeping any unmatched parts. It also tracks the last
 * launch time: SetLaunchDate resets it to now and ReduceLaunchTime moves it back. On load it
 * restores the counts and the launch time, then registers itself as a direct cargo target of
 * neighbouring producers of its parts.
 */
using System;
using System.Collections.Generic;
using meldenex.assets;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;

namespace meldenex.industry
{
    /// <summary>
    /// Assembles rockets: one upper and one lower part (freighter parts on Mars) make one rocket.
    /// Rockets wait until GameControl.LaunchRockets, at most once a day after lastLaunch.
    /// </summary>
    public class LaunchPad : Building
    {
        public long rockets;
        public long upperParts;
        public long lowerParts;
        /// <summary>
        /// Set to local time at construction.
        /// </summary>
        public DateTime lastLaunch;

        public LaunchPad(Tile tile) : base(tile)
        {
            rockets = 0;
            upperParts = 0;
            lowerParts = 0;
            lastLaunch = DateTime.Now;

            name = "Launch" + id;
            type = BuildingType.LaunchPad;
        }

        /// <summary>
        /// Reads the map's area at call time, so the accepted part types follow the current map.
        /// </summary>
        bool OnMars()
        {
            return tile.area.map.mapArea == MapAreaType.Mars;
        }

        public ResourceType UpperType()
        {
            return OnMars() ? ResourceType.FreighterUpper : ResourceType.Upper;
        }

        public ResourceType LowerType()
        {
            return OnMars() ? ResourceType.FreighterLower : ResourceType.Lower;
        }

        public override bool HasCraftingRequirement(ResourceType type)
        {
            return type == UpperType() || type == LowerType();
        }

        public override void AddResource(ResourceType type, long amount)
        {
            // Non-positive amounts and other types change nothing, and no pairing runs.
            if (amount <= 0) { return; }
            if (type == UpperType()) { upperParts += amount; }
            else if (type == LowerType()) { lowerParts += amount; }
            else { return; }

            // Every delivery pairs as many parts as both counts allow. Adding 5 upper parts to 3
            // stored lower parts makes 3 rockets and leaves 2 upper and 0 lower.
            long pairs = Math.Min(upperParts, lowerParts);
            rockets += pairs;
            upperParts -= pairs;
            lowerParts -= pairs;
        }

        public void SetLaunchDate()
        {
            lastLaunch = DateTime.Now;
        }

        public void ReduceLaunchTime(int seconds)
        {
            // A negative value moves lastLaunch forward instead.
            lastLaunch = lastLaunch.AddSeconds(-seconds);
        }

        public override void UpdateValues()
        {
            updateCost = Values.CalculateValueBulk(GameControl.game.values.GetLaunchPadBaseCost(0), 1.15, GameControl.game.GetBuyAmount(level), level);
        }

        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> data = base.Serialize();
            data.Add(Fields.BuildingRockets, rockets);
            data.Add(Fields.BuildingUpperParts, upperParts);
            data.Add(Fields.BuildingLowerParts, lowerParts);
            // Stored as ticks in a string; Deserialize turns it back with Convert.ToInt64, which
            // also accepts the numeric string.
            data.Add(Fields.BuildingLastLaunch, lastLaunch.Ticks.ToString());
            return data;
        }

        public override void Deserialize(Dictionary<string, object> data)
        {
            base.Deserialize(data);

            object tmp;
            if (data.TryGetValue(Fields.BuildingRockets, out tmp)) { rockets = Convert.ToInt64(tmp); }
            if (data.TryGetValue(Fields.BuildingUpperParts, out tmp)) { upperParts = Convert.ToInt64(tmp); }
            if (data.TryGetValue(Fields.BuildingLowerParts, out tmp)) { lowerParts = Convert.ToInt64(tmp); }
            if (data.TryGetValue(Fields.BuildingLastLaunch, out tmp)) { lastLaunch = new DateTime(Convert.ToInt64(tmp)); }
            // Runs after every field is loaded and needs tile.area.map to be set.
            LinkNeighbours();
        }

        /// <summary>
        /// Map.UpdateNeighboors relinks no launch pad after a load; factories load first, so the
        /// pad asks its neighbouring part factories to send to it again.
        /// </summary>
        void LinkNeighbours()
        {
            // Directions 0 to 5 cover all six neighbours; missing tiles, empty tiles and buildings
            // that are not extractors are skipped.
            for (int i = 0; i < 6; i++)
            {
                Tile t = tile.area.map.Neighboor(tile, (Direction)i);
                ExtractorBuilding producer = t != null && t.hasBuilding ? t.building as ExtractorBuilding : null;
                // Only producers whose output is the pad's current upper or lower part type are
                // linked; what a repeated link does is up to AddDirectCargo.
                if (producer != null && HasCraftingRequirement(producer.GetProductionType())) { producer.AddDirectCargo(this); }
            }
        }
    }
}
