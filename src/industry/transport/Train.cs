/*
 * Moves a train along a tile path one tile per tick. When it arrives at a station, it unloads the
 * cargo whose target tracks are that station, refreshes its stops, then loads extractor goods and
 * passengers for stations further along the route. Stops are paired lists of a source extractor
 * beside one route station and a building beside another station that requires its resource.
 * Pathfinding happens outside the class: SetPath stores a path, and StartTrip sets the train
 * moving. Track and station deletions drop affected paths and cargo, and serialization saves
 * enough to put a waiting or moving train back on its tile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;
using meldenex.serialize;

namespace meldenex.industry.transport
{
    /// <summary>
    /// Runs its route of stations in a loop, one tile per tick. At each station it unloads the cargo
    /// for that station, then loads for its stops and takes on passengers, up to its weight limit.
    /// </summary>
    public class Train : ISerializable
    {
        /// <summary>
        /// Each new Train takes the next id. Deserialize later overwrites id without touching this
        /// counter.
        /// </summary>
        public static int IDCOUNT = 0;

        public int id;
        public string name;
        public int level;
        public double updateCost;
        public long weight;
        public long weightLimit;

        public Tile currentTile;
        public TrainStation station;
        public List<TrainStation> route = new List<TrainStation>();
        public List<Tile> path;
        /// <summary>
        /// -1 means stopped. A train can hold a path and still be stopped until StartTrip sets this
        /// to 0.
        /// </summary>
        public int pathI = -1;
        public bool stopped { get { return pathI < 0; } }
        public bool hasPath { get { return path != null; } }
        public List<Cargo> cargo = new List<Cargo>();

        // The route index of the station the train is at or left last; it heads for the next one.
        int routeI;
        /// <summary>
        /// stopSources and stopTargets are parallel lists, and index i forms one stop, so they are
        /// always added and removed together.
        /// </summary>
        List<ExtractorBuilding> stopSources = new List<ExtractorBuilding>();
        List<Building> stopTargets = new List<Building>();

        public Train()
        {
            // id is taken first so name can use it.
            id = IDCOUNT++;
            name = "Train" + id;
            level = 1;
            // Without a running game, UpdateValues sets only weight, so weightLimit stays 0 until
            // it is called again.
            UpdateValues();
        }

        internal TrainStation NextStation()
        {
            // Requires a non-empty route. At routeI 2 on a three-station route, this wraps to
            // route[0].
            return route[(routeI + 1) % route.Count];
        }

        /// <summary>
        /// Without a path the train stops where it is and waits for TrainRouteControl to find one;
        /// a train not yet placed starts at the first station of the route.
        /// </summary>
        public void SetPath(List<Tile> path, List<TrainStation> route)
        {
            // A placed train between stations remembers which station of the old route it was
            // heading for, before the route is replaced.
            TrainStation heading = station == null && currentTile != null && this.route.Count > 0 ? NextStation() : null;
            // Registration lives on the first station only, so the train leaves the old first
            // station when that station changes or the route empties.
            if (this.route.Count > 0 && (route.Count == 0 || this.route[0] != route[0])) { this.route[0].RemoveTrain(this); }
            if (route.Count > 0) { route[0].AddTrain(this); }
            this.route = route;
            if (path == null || route.Count == 0)
            {
                DropPath();
                // A train never placed starts standing at the route's first station.
                if (station == null && currentTile == null && route.Count > 0) { station = route[0]; }
                // A station no longer on the route no longer counts as where the train stands.
                if (station != null && !route.Contains(station)) { station = null; }
                // routeI is set so that NextStation gives the right target: the station's own
                // index, or one before the remembered heading, or else the last index so route[0]
                // comes next. For example, a heading at index 0 of 4 gives (0+3)%4 = 3.
                routeI = station != null ? route.IndexOf(station) : route.Contains(heading) ? (route.IndexOf(heading) + route.Count - 1) % route.Count : route.Count - 1;
                return;
            }
            // With a path, station and routeI are left alone, and pathI is unchanged, so the train
            // waits for StartTrip.
            this.path = path;
        }

        public void StartTrip()
        {
            // Leaving clears station, so CheckForUnloadCargo does nothing while the train travels.
            station = null;
            pathI = 0;
            // Requires a non-empty path.
            currentTile = path[0];
        }

        public void TickUpdate()
        {
            if (stopped || !hasPath) { return; }
            // The train advances at most one tile per tick and never past the last tile.
            if (pathI < path.Count - 1)
            {
                pathI++;
                currentTile = path[pathI];
            }
            // Arrival happens on the last tile, so a one-tile path arrives on the first tick after
            // StartTrip. If the last tile holds no station, Arrive gets null and the train just
            // stops.
            if (pathI >= path.Count - 1) { Arrive(currentTile.building as TrainStation); }
        }

        void Arrive(TrainStation arrived)
        {
            // The path is dropped first, so the train is stopped while it loads and needs a new
            // path from outside to go on.
            DropPath();
            if (arrived == null) { return; }
            station = arrived;
            // A station off the route becomes station but leaves routeI unchanged.
            if (route.Contains(arrived)) { routeI = route.IndexOf(arrived); }
            // Unloading comes before loading, which frees weight for new cargo.
            CheckForUnloadCargo();
            UpdateStops();
            // n numbers every item loaded here, for the moving-cargo display.
            int n = 0;
            for (int i = 0; i < stopSources.Count; i++)
            {
                ExtractorBuilding source = stopSources[i];
                // The destination is the first station ahead on the route that lies beside the
                // target.
                TrainStation to = StationBeside(stopTargets[i].tile);
                // Only sources beside the station just reached load, and only when some station
                // ahead serves the target.
                if (Beside(source.tile, arrived.tile) && to != null)
                {
                    // The amount is capped by the source's stock and the free capacity. With 40
                    // stored, limit 100 and weight 70, 30 is loaded and removed from the source.
                    long amount = Math.Min(source.storage.stored, weightLimit - weight);
                    // The loop continues rather than breaking, because a zero may come from an
                    // empty source while the next one still has stock.
                    if (amount <= 0) { continue; }
                    source.storage.RemoveAmount(amount);
                    Load(source.resource.type, amount, source, stopTargets[i], to, n++);
                }
            }
            // Passengers board only when a city lies beside this station.
            Metropolis city = CityBeside(arrived.tile);
            for (int i = 0; city != null && i < route.Count; i++)
            {
                Metropolis other = CityBeside(route[i].tile);
                // At most one passenger batch rides per destination city, and never one for the
                // boarding city.
                if (other == null || other == city || HasPassengersFor(other)) { continue; }
                // A batch holds as many passengers as the train's level, within the free capacity.
                long amount = Math.Min(level, weightLimit - weight);
                if (amount > 0) { Load(ResourceType.Passenger, amount, city, other, route[i], n++); }
            }
        }

        void Load(ResourceType type, long amount, Building source, Building target, TrainStation to, int index)
        {
            // The cargo is matched on unloading by the destination station's tile, not by the
            // station object.
            Cargo c = new Cargo() { type = type, amount = amount, source = source, target = target, targetTracks = to.tile };
            cargo.Add(c);
            weight += amount;
            GameControl.game.AddMovingCargo(true, this, c, index);
        }

        /// <summary>
        /// Hands the cargo bound for the station the train stands at to its target; passengers
        /// count as delivered to their city. Cargo whose target is gone is dropped.
        /// </summary>
        public void CheckForUnloadCargo()
        {
            if (station == null) { return; }
            int n = 0;
            // Iterating backwards keeps RemoveAt from skipping items.
            for (int i = cargo.Count - 1; i >= 0; i--)
            {
                Cargo c = cargo[i];
                if (c.targetTracks != station.tile) { continue; }
                cargo.RemoveAt(i);
                // Weight is freed even when the target is gone, and that cargo is simply lost.
                weight -= c.amount;
                if (!Exists(c.target)) { continue; }
                // Passengers never enter city storage; the game records a delivery for that city
                // instead.
                if (c.type == ResourceType.Passenger) { GameControl.game.PassengerDelivered(c.target as Metropolis); }
                else { c.target.AddResource(c.type, c.amount); }
                GameControl.game.AddMovingCargo(false, this, c, n++);
            }
        }

        bool HasPassengersFor(Metropolis city)
        {
            for (int i = 0; i < cargo.Count; i++)
            {
                if (cargo[i].target == city && cargo[i].type == ResourceType.Passenger) { return true; }
            }
            return false;
        }

        void DropPath()
        {
            path = null;
            pathI = -1;
        }

        //
        //  Stops: an extractor beside one station of the route feeding a building beside another
        //

        public void EnableStop(ExtractorBuilding extractor, Building target)
        {
            if (extractor == null || target == null) { return; }
            // A duplicate pair is ignored, but one extractor may feed several targets.
            for (int i = 0; i < stopSources.Count; i++)
            {
                if (stopSources[i] == extractor && stopTargets[i] == target) { return; }
            }
            stopSources.Add(extractor);
            stopTargets.Add(target);
        }

        public void DisableAllStops()
        {
            stopSources.Clear();
            stopTargets.Clear();
        }

        /// <summary>
        /// Drops the stops whose extractor or target building is gone, and enables one for each
        /// extractor beside a station of the route and each building beside another station of
        /// the route that takes its resource.
        /// </summary>
        public void UpdateStops()
        {
            for (int i = stopSources.Count - 1; i >= 0; i--)
            {
                // A stop is kept only while both buildings still stand on their tiles and the
                // target still requires that resource. A city's stops therefore change with its
                // request.
                if (Exists(stopSources[i]) && Exists(stopTargets[i]) && stopTargets[i].HasCraftingRequirement(stopSources[i].resource.type)) { continue; }
                stopSources.RemoveAt(i);
                stopTargets.RemoveAt(i);
            }
            // Every extractor beside any route station is offered to the buildings beside the
            // other stations.
            for (int i = 0; i < route.Count; i++)
            {
                for (int d = 0; d < 6; d++)
                {
                    ExtractorBuilding source = BuildingAt(route[i].tile, d) as ExtractorBuilding;
                    if (source != null) { EnableStopsFrom(source, route[i]); }
                }
            }
        }

        void EnableStopsFrom(ExtractorBuilding source, TrainStation from)
        {
            for (int i = 0; i < route.Count; i++)
            {
                // Skipping the source's own station makes every stop span two different stations.
                for (int d = 0; route[i] != from && d < 6; d++)
                {
                    Building target = BuildingAt(route[i].tile, d);
                    // A target must require the source's resource and must not be the source
                    // itself.
                    if (target != null && target != source && target.HasCraftingRequirement(source.resource.type)) { EnableStop(source, target); }
                }
            }
        }

        TrainStation StationBeside(Tile tile)
        {
            // The search starts after routeI and wraps, excluding the current station. On route
            // A,B,C at routeI 0 standing at A, it checks B, then C.
            for (int i = 1; i <= route.Count; i++)
            {
                TrainStation s = route[(routeI + i) % route.Count];
                if (s != station && Beside(tile, s.tile)) { return s; }
            }
            return null;
        }

        Metropolis CityBeside(Tile tile)
        {
            for (int d = 0; d < 6; d++)
            {
                // Returns the first city found in direction order.
                Metropolis city = BuildingAt(tile, d) as Metropolis;
                if (city != null) { return city; }
            }
            return null;
        }

        static Building BuildingAt(Tile tile, int direction)
        {
            Tile next = MapOf(tile).Neighboor(tile, (Direction)direction);
            return next != null && next.hasBuilding ? next.building : null;
        }

        static bool Beside(Tile a, Tile b)
        {
            for (int d = 0; d < 6; d++)
            {
                if (MapOf(a).Neighboor(a, (Direction)d) == b) { return true; }
            }
            return false;
        }

        static bool Exists(Building building)
        {
            // A building counts only while its tile still points to it, so a demolished or
            // replaced building fails even if a reference is still held.
            return building != null && building.tile.building == building;
        }

        static Map MapOf(Tile tile)
        {
            return tile.area.map;
        }

        //
        //  Track changes: a path that uses a changed tile is dropped, so a new one is found
        //

        void DropPathThrough(Tile tile)
        {
            // Only paths through the changed tile are dropped, and the train waits for a new one.
            if (hasPath && path.Contains(tile)) { DropPath(); }
        }

        public void TrackNeighboorAdded(Tile tile)
        {
            DropPathThrough(tile);
        }

        public void TrackNeighboorDeleted(Tile tracksTile, Tile deletedTile)
        {
            DropPathThrough(deletedTile);
            // A deleted neighbour may have been a stop's source or target.
            UpdateStops();
        }

        public void TracksDeleted(Tile tile, TrainTracks tracks)
        {
            DropPathThrough(tile);
            TrainStation deleted = tracks as TrainStation;
            if (deleted != null && route.Contains(deleted))
            {
                // The route is copied so that SetPath can still see the old route when it works
                // out the heading.
                List<TrainStation> rest = new List<TrainStation>(route);
                rest.Remove(deleted);
                // Clearing station first makes SetPath keep the heading rather than the deleted
                // station.
                if (station == deleted) { station = null; }
                // path may already be null from DropPathThrough, in which case SetPath stops the
                // train on the shortened route.
                SetPath(path, rest);
            }
            // Cargo bound for the deleted tile is dropped without delivery, and UpdateValues then
            // recounts weight from what remains.
            cargo.RemoveAll(c => c.targetTracks == tile);
            UpdateValues();
            UpdateStops();
        }

        //
        //  Level and values
        //

        public void IncreaseLevel(int buyAmount)
        {
            level += buyAmount;
            UpdateValues();
        }

        public void UpdateValues()
        {
            weight = 0;
            // Weight is always recomputed as the sum of cargo amounts.
            for (int i = 0; i < cargo.Count; i++) { weight += cargo[i].amount; }
            if (GameControl.game == null) { return; }
            // Capacity grows like a storage does, so it is priced like one.
            weightLimit = GameControl.game.values.GetTrainLimit(level);
            // Upgrade cost uses the storage cost for the game's current buy amount at this level.
            updateCost = GameControl.game.values.GetStorageUpdateCost(GameControl.game.GetBuyAmount(level), level);
        }

        //
        //  Serialization: the layout Map.LoadTrains reads
        //

        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add(Fields.Id, id);
            data.Add(Fields.Name, name);
            data.Add(Fields.Level, level);
            List<int> ids = new List<int>();
            // The route is saved as the tile ids of its stations.
            for (int i = 0; i < route.Count; i++) { ids.Add(route[i].tile.id); }
            data.Add(Fields.Route, ids);
            // A train waiting for its path saves the one it would take, or else the tile it stands
            // on, because a train loaded without a path is put back on the first station alone.
            List<Tile> tiles = hasPath ? path : (route.Count >= 2 && currentTile != null ? MapOf(currentTile).FindPath(currentTile, NextStation().tile) : null);
            if (tiles == null && currentTile != null) { tiles = new List<Tile>() { currentTile }; }
            ids = new List<int>();
            for (int i = 0; tiles != null && i < tiles.Count; i++) { ids.Add(tiles[i].id); }
            data.Add(Fields.Path, ids);
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            for (int i = 0; i < cargo.Count; i++) { list.Add(cargo[i].Serialize()); }
            data.Add(Fields.Cargo, list);
            string stops = string.Empty;
            // Stops are saved as a flat comma list of source and target id pairs; two stops give
            // four numbers.
            for (int i = 0; i < stopSources.Count; i++) { stops += (i > 0 ? "," : "") + stopSources[i].id + "," + stopTargets[i].id; }
            data.Add(Fields.Stops, stops);
            data.Add(Fields.TrainPathI, pathI);
            data.Add(Fields.TrainRouteI, routeI);
            // The station is saved as its route index, or -1 when the train is between stations or
            // the station is off the route.
            data.Add(Fields.TrainAtStation, station != null ? route.IndexOf(station) : -1);
            return data;
        }

        /// <summary>
        /// Runs after Map.LoadTrains has set the route, path and cargo.
        /// </summary>
        public void Deserialize(Dictionary<string, object> data)
        {
            object tmp;
            if (data.TryGetValue(Fields.Id, out tmp)) { id = Convert.ToInt32(tmp); }
            if (data.TryGetValue(Fields.Name, out tmp)) { name = tmp.ToString(); }
            // The level is kept at 1 or more.
            if (data.TryGetValue(Fields.Level, out tmp)) { level = Mathf.Max(1, Convert.ToInt32(tmp)); }
            if (data.TryGetValue(Fields.TrainPathI, out tmp)) { pathI = Convert.ToInt32(tmp); }
            // routeI is wrapped into the loaded route and skipped when the route is empty.
            if (route.Count > 0 && data.TryGetValue(Fields.TrainRouteI, out tmp)) { routeI = Convert.ToInt32(tmp) % route.Count; }
            if (data.TryGetValue(Fields.TrainAtStation, out tmp))
            {
                int i = Convert.ToInt32(tmp);
                // An index out of range leaves the train without a station.
                station = i >= 0 && i < route.Count ? route[i] : null;
            }
            // With no usable path, the train is stopped.
            if (!hasPath || path.Count == 0)
            {
                pathI = -1;
            }
            else
            {
                // pathI is clamped to the last tile. A waiting train saved with -1 stays stopped
                // but stands on path[0].
                pathI = Mathf.Min(pathI, path.Count - 1);
                currentTile = path[Mathf.Max(0, pathI)];
            }
            UpdateValues();
        }
    }
}
