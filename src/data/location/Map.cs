/*
 * Holds the state of one game map and drives its per-tick simulation. Tiles are stored by row and
 * column and by id, and buildings are kept in one list per type, with cached counts that the tick
 * and neighbour loops use as bounds. Placing or removing a building updates the tile, the matching
 * list and the links between adjacent buildings and trains. Saving writes everything into a
 * dictionary. Loading is split into two calls: Deserialize rebuilds tiles and buildings, then
 * DeserializeFinalize rebuilds trains, links neighbours and restores the counters and currency
 * values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using meldenex.assets.values;
using meldenex.control;
using meldenex.industry;
using meldenex.industry.transport;
using meldenex.resources;
using meldenex.serialize;
using meldenex.utils;

namespace meldenex.data.location
{
	public class Map : ITickable, ISerializable
	{
		/// <summary>
		/// Not assigned by the constructor. It must be set before CreateTile, AddBuilding or any
		/// load runs, because those call into it.
		/// </summary>
		public MapValues mapValues;

		public List<LaunchPad> launchBuildings;

		public List<Fabricator> fabricatorBuildings;

		public List<ExtractorBuilding> extractorsBuildings;

		public List<Metropolis> metropolisBuildings;

		public List<FactoryBuilding> factoryBuildings;

		public List<TrainTracks> trainTracks;

		public List<TrainStation> trainStations;

		public List<Train> trains;

		/// <summary>
		/// Grid lookup keyed first by row and then by column. Rows are created on demand by GetRow,
		/// so a row can exist and hold no tiles.
		/// </summary>
		public Dictionary<int, Dictionary<int, Tile>> tiles;

		/// <summary>
		/// Same tiles keyed by tile id. Building, track and train loaders resolve their saved tile
		/// ids through this dictionary.
		/// </summary>
		public Dictionary<int, Tile> idTiles;

		public Dictionary<int, Dictionary<int, Area>> areas;

		public Dictionary<int, Area> idAreas;

		public ObscuredDouble rocketsLaunched;

		/// <summary>
		/// AddCash raises lifeTimeCash, cashSession and cash together by the same amount. Only cash
		/// is meant to be spent from.
		/// </summary>
		public ObscuredDouble lifeTimeCash;

		public ObscuredDouble cashSession;

		public ObscuredDouble cash;

		public ObscuredDouble specialCash;

		public ObscuredDouble lastSpecialLimit;

		public ObscuredFloat boost;

		public ObscuredInt keys;

		public ObscuredInt keysSession;

		/// <summary>
		/// Local time of the last LastSaveSeconds call. While it is still the default
		/// DateTime.MinValue, that method reports zero elapsed seconds.
		/// </summary>
		public DateTime lastTimeStamp;

		public int seed;

		public int techLevel;

		public int resets;

		public int boostLevels;

		/// <summary>
		/// Recomputed on every TickUpdate as the sum of GetMoneyPS over factories and extractors.
		/// Between ticks it holds the last completed sum.
		/// </summary>
		public double moneyPS;

		public MapAreaType mapArea;

		/// <summary>
		/// Exists only during loading. Deserialize creates it, the building loaders fill it from
		/// saved building ids, LoadTrains uses it to resolve cargo and stop references, and
		/// DeserializeFinalize discards it.
		/// </summary>
		protected Dictionary<int, Building> idBuildings;

		/// <summary>
		/// Round-robin cursor into trains, used by UpdateTrainStops.
		/// </summary>
		private int trainIdx;

		/// <summary>
		/// fbL, fL, eL, sL and mL hold the Count of the fabricator, factory, extractor, station and
		/// metropolis lists. They are refreshed whenever AddBuilding or DeleteBuilding changes one
		/// of those lists, and the backward loops use them as bounds.
		/// </summary>
		protected int fbL;

		protected int fL;

		protected int eL;

		protected int sL;

		protected int mL;

		/// <summary>
		/// Index of the last train, which is trains.Count - 1. It is -1 when there are no trains,
		/// so loops of the form "for i = trL down to 0" run zero times.
		/// </summary>
		protected int trL;

		protected AStar astar;

		protected bool loading;

		public int TechPerRocket = 75;

		/// <summary>
		/// Starts an empty map at tech level 1 with boostLevels 1, so UpdateBoost leaves boost at
		/// 1.001. trL starts at -1 to mark that there are no trains yet.
		/// </summary>
		public Map(int seed, MapAreaType mapArea)
		{
			this.seed = seed;
			this.mapArea = mapArea;
			this.tiles = new Dictionary<int, Dictionary<int, Tile>>();
			this.idTiles = new Dictionary<int, Tile>();
			this.idAreas = new Dictionary<int, Area>();
			this.areas = new Dictionary<int, Dictionary<int, Area>>();
			this.launchBuildings = new List<LaunchPad>();
			this.fabricatorBuildings = new List<Fabricator>();
			this.extractorsBuildings = new List<ExtractorBuilding>();
			this.metropolisBuildings = new List<Metropolis>();
			this.factoryBuildings = new List<FactoryBuilding>();
			this.trainTracks = new List<TrainTracks>();
			this.trainStations = new List<TrainStation>();
			this.trains = new List<Train>();
			this.astar = new AStar(this);
			this.rocketsLaunched = default(ObscuredDouble);
			this.lifeTimeCash = default(ObscuredDouble);
			this.cashSession = default(ObscuredDouble);
			this.cash = default(ObscuredDouble);
			this.specialCash = default(ObscuredDouble);
			this.keys = default(ObscuredInt);
			this.techLevel = 1;
			this.boostLevels = 1;
			this.trainIdx = 0;
			this.trL = -1;
			this.UpdateBoost();
		}

		/// <summary>
		/// Counts every area in idAreas whose explored flag is set. It walks the whole dictionary
		/// on each read.
		/// </summary>
		public int unlockedAreas
		{
			get
			{
				int count = 0;
				using (Dictionary<int, Area>.Enumerator enumerator = this.idAreas.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						if (enumerator.Current.Value.explored)
						{
							count++;
						}
					}
				}
				return count;
			}
		}

		/// <summary>
		/// The base version does nothing.
		/// </summary>
		public virtual void InitMap()
		{
		}

		/// <summary>
		/// With useTVBoost on, the amount is scaled by the global gold multiplier; the map's own
		/// boost field plays no part here. For example, 100 with a multiplier of 2 adds 200 to each
		/// of the three totals.
		/// </summary>
		public void AddCash(double amount, bool useTVBoost = true)
		{
			if (useTVBoost)
			{
				amount *= GameControl.game.gameData.boostGoldMultiplier;
			}
			this.cash = this.cash + amount;
			this.cashSession = this.cashSession + amount;
			this.lifeTimeCash = this.lifeTimeCash + amount;
		}

		/// <summary>
		/// Returns the whole seconds since the previous call and restamps lastTimeStamp with the
		/// current time. Two calls in a row therefore return about 0 the second time. The first
		/// call, made while the stamp is still the default, returns 0.
		/// </summary>
		public int LastSaveSeconds()
		{
			double seconds = 0.0;
			if (this.lastTimeStamp > DateTime.MinValue && this.lastTimeStamp < DateTime.MaxValue)
			{
				seconds = DateTime.Now.Subtract(this.lastTimeStamp).TotalSeconds;
			}
			this.lastTimeStamp = DateTime.Now;
			return (int)seconds;
		}

		public void SetLoading(bool value)
		{
			this.loading = value;
		}

		/// <summary>
		/// Each boost level adds 0.1 percent. For example, boostLevels 1 gives 1.001 and
		/// boostLevels 50 gives 1.05.
		/// </summary>
		public void UpdateBoost()
		{
			this.boost = 1f + this.boostLevels * 0.001f;
		}

		/// <summary>
		/// Runs in three phases: trains start trips and unload cargo, then buildings tick, then
		/// trains tick. Each phase has its own try block, so an exception in one phase is logged
		/// locally and remotely and the later phases still run.
		/// </summary>
		public void TickUpdate()
		{
			this.moneyPS = 0.0;
			try
			{
				// A stopped train that already has a path is restarted before cargo unloading is
				// checked for every train.
				int i = this.trL;
				while (i >= 0)
				{
					Train train = this.trains[i];
					if (train.stopped && train.hasPath)
					{
						train.StartTrip();
					}
					train.CheckForUnloadCargo();
					i--;
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Error in CheckForUnloadCargo");
				Debug.LogError(ex.Message);
				Debug.LogError(ex.StackTrace);
				GameControl.game.gameSparks.LogError(ex.Message, ex.StackTrace);
			}
			try
			{
				// Order is fabricators, metropolises, factories, then extractors. Only factories
				// and extractors add to moneyPS.
				int i = this.fbL - 1;
				while (i >= 0)
				{
					this.fabricatorBuildings[i].TickUpdate();
					i--;
				}
				i = this.mL - 1;
				while (i >= 0)
				{
					this.metropolisBuildings[i].TickUpdate();
					i--;
				}
				i = this.fL - 1;
				while (i >= 0)
				{
					this.factoryBuildings[i].TickUpdate();
					this.moneyPS += this.factoryBuildings[i].management.GetMoneyPS();
					i--;
				}
				i = this.eL - 1;
				while (i >= 0)
				{
					this.extractorsBuildings[i].TickUpdate();
					this.moneyPS += this.extractorsBuildings[i].management.GetMoneyPS();
					i--;
				}
			}
			catch (Exception ex2)
			{
				Debug.LogError("Error in buildings update");
				Debug.LogError(ex2.Message);
				Debug.LogError(ex2.StackTrace);
				GameControl.game.gameSparks.LogError(ex2.Message, ex2.StackTrace);
				// After a failure the cached counts are rebuilt from the real list sizes, so the
				// next tick's loop bounds match the lists again.
				this.fbL = this.fabricatorBuildings.Count;
				this.mL = this.metropolisBuildings.Count;
				this.fL = this.factoryBuildings.Count;
				this.eL = this.extractorsBuildings.Count;
			}
			try
			{
				int i = this.trL;
				while (i >= 0)
				{
					this.trains[i].TickUpdate();
					i--;
				}
			}
			catch (Exception ex3)
			{
				Debug.LogError("Error in Train Tick");
				Debug.LogError(ex3.Message);
				Debug.LogError(ex3.StackTrace);
				GameControl.game.gameSparks.LogError(ex3.Message, ex3.StackTrace);
			}
		}

		/// <summary>
		/// Calls OnTileUpdate on every tile in the grid, including tiles in rows that GetRow
		/// created empty.
		/// </summary>
		public void UpdateTiles()
		{
			using (Dictionary<int, Dictionary<int, Tile>>.Enumerator enumerator = this.tiles.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					foreach (KeyValuePair<int, Tile> current in enumerator.Current.Value)
					{
						current.Value.OnTileUpdate();
					}
				}
			}
		}

		/// <summary>
		/// Refreshes only the trains that have a path and whose first route stop is this station.
		/// </summary>
		public void UpdateTrainValues(TrainStation station)
		{
			for (int i = this.trL; i >= 0; i--)
			{
				Train train = this.trains[i];
				if (train.hasPath && train.route[0] == station)
				{
					train.UpdateValues();
				}
			}
		}

		/// <summary>
		/// Updates stops for one train per call, cycling through the list. For example, with trL =
		/// 2 the cursor goes 1, 2, 0, 1 and so on.
		/// </summary>
		public void UpdateTrainStops()
		{
			if (this.trL == -1)
			{
				return;
			}
			try
			{
				this.trainIdx++;
				// The cursor wraps to 0 when it passes the last index, which also covers trains
				// having been removed since the last call.
				if (this.trainIdx > this.trL)
				{
					this.trainIdx = 0;
				}
				this.trains[this.trainIdx].UpdateStops();
			}
			catch (Exception)
			{
				// Any failure, such as the cursor pointing past the list end, resets the cursor to
				// the first train.
				this.trainIdx = 0;
			}
		}

		/// <summary>
		/// The base versions of these area lookups do nothing or return null. LoadTiles and
		/// LoadRawTiles call AddTile on the result of GetAreaById, so a map that loads tiles needs
		/// an override that returns an Area.
		/// </summary>
		public virtual void SetArea(Area area)
		{
		}

		public virtual Area GetAreaByLevel(int level)
		{
			return null;
		}

		public virtual Area GetArea(int row, int col)
		{
			return null;
		}

		public virtual Area GetAreaById(int aid)
		{
			return null;
		}

		/// <summary>
		/// Ignores a tile that already has a building. Otherwise it attaches the building to the
		/// tile, puts it in its type list and refreshes that list's cached count. Tracks and launch
		/// pads have no cached count. Extractors and factories also report their resource type to
		/// mapValues.
		/// </summary>
		public virtual void AddBuilding(Tile tile, Building building, bool informNeighboors = true)
		{
			if (tile.hasBuilding)
			{
				return;
			}
			tile.AddBuilding(building);
			switch (building.type)
			{
			case BuildingType.Tracks:
				this.trainTracks.Add(building as TrainTracks);
				break;
			case BuildingType.Extractor:
				this.extractorsBuildings.Add(building as ExtractorBuilding);
				this.eL = this.extractorsBuildings.Count;
				this.mapValues.SetBuilding((building as ExtractorBuilding).resource.type);
				break;
			case BuildingType.Factory:
				this.factoryBuildings.Add(building as FactoryBuilding);
				this.fL = this.factoryBuildings.Count;
				this.mapValues.SetBuilding((building as FactoryBuilding).resource.type);
				break;
			case BuildingType.Station:
				this.trainStations.Add(building as TrainStation);
				this.sL = this.trainStations.Count;
				break;
			case BuildingType.Fabricator:
				this.fabricatorBuildings.Add(building as Fabricator);
				this.fbL = this.fabricatorBuildings.Count;
				break;
			case BuildingType.Metropolis:
				this.metropolisBuildings.Add(building as Metropolis);
				this.mL = this.metropolisBuildings.Count;
				break;
			case BuildingType.LaunchPad:
				this.launchBuildings.Add(building as LaunchPad);
				break;
			}
			// Loaders pass false here, because DeserializeFinalize links every building at once
			// through UpdateNeighboors after all buildings exist.
			if (informNeighboors)
			{
				this.InformNeighboors(tile, building);
			}
		}

		/// <summary>
		/// Refreshes the tile, then visits each of the six neighbours. It creates direct cargo
		/// links in both directions: a new extractor feeds a neighbour that needs its product, and
		/// a neighbouring extractor feeds the new building if the new building needs its product.
		/// Neighbouring track is reported to every train and refreshed.
		/// </summary>
		public void InformNeighboors(Tile tile, Building building)
		{
			tile.OnTileUpdate();
			for (int i = 0; i < 6; i++)
			{
				Tile neighbour = this.Neighboor(tile, (Direction)i);
				if (neighbour != null && neighbour.hasBuilding)
				{
					Building neighbourBuilding = neighbour.building;
					ResourceType productionType = neighbourBuilding.GetProductionType();
					// productionType, read above, belongs to the neighbour, while this check uses
					// the new building's own production type.
					if (building is ExtractorBuilding && neighbourBuilding.HasCraftingRequirement(building.GetProductionType()))
					{
						(building as ExtractorBuilding).AddDirectCargo(neighbourBuilding);
					}
					if (neighbourBuilding is ExtractorBuilding && building.HasCraftingRequirement(productionType))
					{
						(neighbourBuilding as ExtractorBuilding).AddDirectCargo(building);
					}
					if (neighbour.building is TrainTracks)
					{
						for (int j = this.trL; j >= 0; j--)
						{
							this.trains[j].TrackNeighboorAdded(neighbour);
						}
						neighbour.OnTileUpdate();
					}
					if (building is TrainTracks && neighbour.building is TrainTracks)
					{
						neighbour.OnTileUpdate();
					}
				}
			}
		}

		/// <summary>
		/// Takes the building off the tile first, then unregisters it according to its type.
		/// Buildings next to track notify trains through DeleteTrackNeighboors, and track or
		/// station removal goes to every train through DeleteTracks.
		/// </summary>
		public virtual void DeleteBuilding(Tile tile)
		{
			if (!tile.hasBuilding)
			{
				return;
			}
			Building building = tile.building;
			tile.DeleteBuilding();
			switch (building.type)
			{
			case BuildingType.Tracks:
				this.trainTracks.Remove(building as TrainTracks);
				this.DeleteTracks(building as TrainTracks, building.tile);
				return;
			case BuildingType.LaunchPad:
				this.DeleteTrackNeighboors(tile);
				this.launchBuildings.Remove(building as LaunchPad);
				this.RemoveDirectNeighboors(tile, building);
				return;
			case BuildingType.Extractor:
				this.DeleteTrackNeighboors(tile);
				this.extractorsBuildings.Remove(building as ExtractorBuilding);
				this.eL = this.extractorsBuildings.Count;
				return;
			case BuildingType.Factory:
				this.DeleteTrackNeighboors(tile);
				this.factoryBuildings.Remove(building as FactoryBuilding);
				this.fL = this.factoryBuildings.Count;
				this.RemoveDirectNeighboors(tile, building);
				return;
			case BuildingType.Fabricator:
				this.DeleteTrackNeighboors(tile);
				this.fabricatorBuildings.Remove(building as Fabricator);
				this.fbL = this.fabricatorBuildings.Count;
				this.RemoveDirectNeighboors(tile, building);
				return;
			case BuildingType.Station:
				this.trainStations.Remove(building as TrainStation);
				this.sL = this.trainStations.Count;
				this.DeleteTracks(building as TrainTracks, building.tile);
				return;
			}
		}

		/// <summary>
		/// Only extractor neighbours hold direct cargo links, so only they are asked to drop the
		/// removed building.
		/// </summary>
		public void RemoveDirectNeighboors(Tile tile, Building building)
		{
			for (int i = 0; i < 6; i++)
			{
				Tile neighbour = this.Neighboor(tile, (Direction)i);
				if (neighbour != null && neighbour.hasBuilding && neighbour.building is ExtractorBuilding)
				{
					(neighbour.building as ExtractorBuilding).RemoveDirectCargo(building);
				}
			}
		}

		/// <summary>
		/// Each track tile next to the removed building is reported to every train, together with
		/// the tile that was cleared, and is then refreshed.
		/// </summary>
		public void DeleteTrackNeighboors(Tile tile)
		{
			for (int i = 0; i < 6; i++)
			{
				Tile neighbour = this.Neighboor(tile, (Direction)i);
				if (neighbour != null && neighbour.hasBuilding && neighbour.building is TrainTracks)
				{
					for (int j = this.trL; j >= 0; j--)
					{
						this.trains[j].TrackNeighboorDeleted(neighbour.building.tile, tile);
					}
					neighbour.OnTileUpdate();
				}
			}
		}

		public void AddKey()
		{
			// keys and keysSession both rise by one.
			this.keys += 1;
			this.keysSession += 1;
		}

		/// <summary>
		/// The new level is passed on so that mapValues can update what is unlocked.
		/// </summary>
		public void IncreaseTechLevel()
		{
			this.techLevel++;
			this.mapValues.UpdateUnlocked(this.techLevel);
		}

		/// <summary>
		/// Every train is told which tile and track were removed.
		/// </summary>
		public void DeleteTracks(TrainTracks tracks, Tile tile)
		{
			for (int i = this.trL; i >= 0; i--)
			{
				this.trains[i].TracksDeleted(tile, tracks);
			}
		}

		/// <summary>
		/// Rebuilds the neighbour links for all extractors, factories, fabricators and
		/// metropolises. It is run once after loading, in place of the per-building
		/// InformNeighboors calls that were skipped.
		/// </summary>
		public virtual void UpdateNeighboors()
		{
			int i = this.eL - 1;
			while (i >= 0)
			{
				this.UpdateNeighboor(this.extractorsBuildings[i]);
				i--;
			}
			i = this.fL - 1;
			while (i >= 0)
			{
				this.UpdateNeighboor(this.factoryBuildings[i]);
				i--;
			}
			i = this.fbL - 1;
			while (i >= 0)
			{
				this.UpdateNeighboor(this.fabricatorBuildings[i]);
				i--;
			}
			i = this.mL - 1;
			while (i >= 0)
			{
				this.UpdateNeighboor(this.metropolisBuildings[i]);
				i--;
			}
		}

		/// <summary>
		/// Only extractors and fabricators create links here. An extractor feeds a neighbouring
		/// factory that needs its resource, and a fabricator receives direct cargo from a
		/// neighbouring factory whose resource it needs. Every neighbour that has a building is
		/// refreshed.
		/// </summary>
		public virtual void UpdateNeighboor(Building building)
		{
			Tile tile = building.tile;
			for (int i = 0; i < 6; i++)
			{
				Tile neighbour = this.Neighboor(tile, (Direction)i);
				if (neighbour != null && neighbour.hasBuilding)
				{
					if (building is ExtractorBuilding)
					{
						if (neighbour.building is FactoryBuilding)
						{
							FactoryBuilding factoryBuilding = neighbour.building as FactoryBuilding;
							if (factoryBuilding.HasCraftingRequirement((building as ExtractorBuilding).resource.type))
							{
								(building as ExtractorBuilding).AddDirectCargo(factoryBuilding);
							}
						}
						if (building is FactoryBuilding && neighbour.building is ExtractorBuilding)
						{
							ExtractorBuilding extractorBuilding = neighbour.building as ExtractorBuilding;
							if ((building as FactoryBuilding).HasCraftingRequirement(extractorBuilding.resource.type))
							{
								extractorBuilding.AddDirectCargo(building as FactoryBuilding);
							}
						}
					}
					else if (building is Fabricator)
					{
						if (neighbour.building is FactoryBuilding)
						{
							FactoryBuilding factoryBuilding = neighbour.building as FactoryBuilding;
							if (building.HasCraftingRequirement(factoryBuilding.resource.type))
							{
								factoryBuilding.AddDirectCargo(building);
							}
						}
					}
					else if (building is TrainTracks)
					{
						// For a track building, every train is told about this tile once for each
						// neighbour that has a building.
						for (int j = this.trL; j >= 0; j--)
						{
							this.trains[j].TrackNeighboorAdded(building.tile);
						}
					}
					neighbour.OnTileUpdate();
				}
			}
		}

		/// <summary>
		/// Keeps trL equal to the last index after the list grows.
		/// </summary>
		public virtual void AddTrain(Train train)
		{
			this.trains.Add(train);
			this.trL = this.trains.Count - 1;
		}

		public virtual void RemoveTrain(Train train)
		{
			this.trains.Remove(train);
			this.trL = this.trains.Count - 1;
		}

		/// <summary>
		/// When a resource is supplied, for example from saved data, mapValues does not generate
		/// one for the tile.
		/// </summary>
		public virtual Tile CreateTile(TileType type, Coords coords, TileResource manualResource = null)
		{
			Tile tile = new Tile(type, coords, manualResource);
			if (manualResource == null)
			{
				this.mapValues.CreateResource(tile);
			}
			return tile;
		}

		public List<Tile> FindPath(Tile start, Tile end)
		{
			return this.astar.FindPath(start, end);
		}

		/// <summary>
		/// Coords.Neighboor moves row and col one step in the given direction. The result is null
		/// when no tile is stored there.
		/// </summary>
		public Tile Neighboor(Tile tile, Direction direction)
		{
			int row = tile.coords.row;
			int col = tile.coords.col;
			Coords.Neighboor(ref row, ref col, direction);
			return this.GetTile(row, col);
		}

		/// <summary>
		/// Looking up a row that does not exist adds an empty row to tiles as a side effect, so
		/// probing off-map coordinates grows the dictionary.
		/// </summary>
		public Tile GetTile(int row, int col)
		{
			Dictionary<int, Tile> tileRow = this.GetRow(row);
			if (!tileRow.ContainsKey(col))
			{
				return null;
			}
			return this.GetRow(row)[col];
		}

		public Tile GetTileById(int id)
		{
			if (this.idTiles.ContainsKey(id))
			{
				return this.idTiles[id];
			}
			return null;
		}

		public void SetTile(Tile tile)
		{
			// A slot is filled only when it is free or holds null. An existing tile is never
			// replaced, and in that case idTiles is left unchanged as well.
			if (!this.GetRow(tile.coords.row).ContainsKey(tile.coords.col) || this.GetRow(tile.coords.row)[tile.coords.col] == null)
			{
				this.GetRow(tile.coords.row)[tile.coords.col] = tile;
				this.idTiles[tile.id] = tile;
			}
		}

		/// <summary>
		/// Builds a save dictionary. It holds the global id counters, the scalar fields, one list
		/// per building type, track entries written as "tileId,trackId" strings, stations, trains
		/// and tiles. The obscured values are converted to plain numbers before they are written.
		/// </summary>
		public virtual Dictionary<string, object> Serialize()
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add(Fields.TIIDC, Tile.IDCOUNT);
			data.Add(Fields.TRIDC, Train.IDCOUNT);
			data.Add(Fields.BIIDC, Building.IDCOUNT);
			data.Add(Fields.LastTimeStamp, this.lastTimeStamp.Ticks.ToString());
			data.Add(Fields.Seed, this.seed);
			data.Add(Fields.Resets, this.resets);
			data.Add(Fields.LifeTimeCash, (double)this.lifeTimeCash);
			data.Add(Fields.RocketsLaunched, (double)this.rocketsLaunched);
			data.Add(Fields.CashSession, (double)this.cashSession);
			data.Add(Fields.Cash, (double)this.cash);
			data.Add(Fields.LastCashSpecial, (double)this.lastSpecialLimit);
			data.Add(Fields.CashSpecial, (double)this.specialCash);
			data.Add(Fields.BoostMultiplier, this.boostLevels);
			data.Add(Fields.Keys, (int)this.keys);
			data.Add(Fields.KeysSession, (int)this.keysSession);
			data.Add(Fields.TechLevel, this.techLevel);
			int count = this.extractorsBuildings.Count;
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>(count);
			for (int i = 0; i < count; i++)
			{
				list.Add(this.extractorsBuildings[i].Serialize());
			}
			data.Add(Fields.Extractors, list);
			count = this.factoryBuildings.Count;
			list = new List<Dictionary<string, object>>(count);
			for (int i = 0; i < count; i++)
			{
				list.Add(this.factoryBuildings[i].Serialize());
			}
			data.Add(Fields.Factories, list);
			count = this.fabricatorBuildings.Count;
			list = new List<Dictionary<string, object>>(count);
			for (int i = 0; i < count; i++)
			{
				list.Add(this.fabricatorBuildings[i].Serialize());
			}
			data.Add(Fields.Fabricators, list);
			count = this.launchBuildings.Count;
			list = new List<Dictionary<string, object>>(count);
			for (int i = 0; i < count; i++)
			{
				list.Add(this.launchBuildings[i].Serialize());
			}
			data.Add(Fields.LaunchPad, list);
			// Tracks store only their tile id and their own id. LoadTracks rebuilds them from
			// these two numbers.
			count = this.trainTracks.Count;
			string[] tracks = new string[count];
			for (int i = 0; i < count; i++)
			{
				tracks[i] = this.trainTracks[i].tile.id + "," + this.trainTracks[i].id;
			}
			data.Add(Fields.TrainTracks, tracks);
			count = this.trainStations.Count;
			list = new List<Dictionary<string, object>>(count);
			for (int i = 0; i < count; i++)
			{
				list.Add(this.trainStations[i].Serialize());
			}
			data.Add(Fields.TrainStations, list);
			count = this.trains.Count;
			list = new List<Dictionary<string, object>>(count);
			for (int i = 0; i < count; i++)
			{
				list.Add(this.trains[i].Serialize());
			}
			data.Add(Fields.Trains, list);
			// Modified tiles are fully serialized. Each unmodified tile becomes eight
			// comma-separated integers in the order that LoadRawTiles reads them: id, area id,
			// type, graphic variation, resource type, row, col and friendliness. For example,
			// "5,1,2,0,3,4,7,1," describes one tile.
			List<object> tiles = new List<object>();
			StringBuilder stringBuilder = new StringBuilder(string.Empty);
			foreach (KeyValuePair<int, Tile> entry in this.idTiles)
			{
				Tile tile = entry.Value;
				if (tile.modified)
				{
					tiles.Add(tile.Serialize());
				}
				else
				{
					stringBuilder.Append(tile.id + ",");
					stringBuilder.Append(tile.area.id + ",");
					stringBuilder.Append((int)tile.type + ",");
					stringBuilder.Append(tile.graphicVariation + ",");
					stringBuilder.Append((int)tile.resource.type + ",");
					stringBuilder.Append(tile.coords.row + ",");
					stringBuilder.Append(tile.coords.col + ",");
					stringBuilder.Append(tile.friendlinessLevel + ",");
				}
			}
			// The trailing comma is removed. When no unmodified tiles exist, the RawTiles key is
			// left out.
			if (stringBuilder != null && stringBuilder.Length > 2)
			{
				stringBuilder.Remove(stringBuilder.Length - 1, 1);
				data.Add(Fields.RawTiles, stringBuilder.ToString());
			}
			data.Add(Fields.Tiles, tiles);
			return data;
		}

		/// <summary>
		/// Tiles must come first, because every building loader finds its tile through idTiles. The
		/// factory, fabricator, launch pad and extractor loaders register their results in
		/// idBuildings. Trains are not loaded here, so DeserializeFinalize must be called
		/// afterwards with the same data.
		/// </summary>
		public virtual void Deserialize(Dictionary<string, object> data)
		{
			this.idBuildings = new Dictionary<int, Building>();
			this.SetLoading(true);
			object obj;
			if (data.TryGetValue(Fields.Tiles, out obj))
			{
				this.LoadTiles(obj as List<object>);
			}
			if (data.TryGetValue(Fields.RawTiles, out obj))
			{
				this.LoadRawTiles(obj as string);
			}
			if (data.TryGetValue(Fields.Factories, out obj))
			{
				this.LoadFactories(obj as List<object>);
			}
			if (data.TryGetValue(Fields.Fabricators, out obj))
			{
				this.LoadFabricators(obj as List<object>);
			}
			if (data.TryGetValue(Fields.LaunchPad, out obj))
			{
				this.LoadLaunchPads(obj as List<object>);
			}
			if (data.TryGetValue(Fields.Extractors, out obj))
			{
				this.LoadExtractors(obj as List<object>);
			}
			if (data.TryGetValue(Fields.TrainTracks, out obj))
			{
				this.LoadTracks(obj as List<object>);
			}
			if (data.TryGetValue(Fields.TrainStations, out obj))
			{
				this.LoadStations(obj as List<object>);
			}
		}

		/// <summary>
		/// Loads trains while idBuildings still exists and turns the loading flag off. It then
		/// links all neighbours and restores the counters and scalar values. At the end idBuildings
		/// is dropped, so this must run exactly once after Deserialize.
		/// </summary>
		public virtual void DeserializeFinalize(Dictionary<string, object> data)
		{
			object obj;
			if (data.TryGetValue(Fields.Trains, out obj))
			{
				this.LoadTrains(obj as List<object>);
			}
			this.trainIdx = 0;
			this.SetLoading(false);
			this.UpdateNeighboors();
			// The id counters are restored only after every tile, building and train has been
			// rebuilt, so the saved values are the ones left in place.
			if (data.TryGetValue(Fields.TIIDC, out obj))
			{
				Tile.IDCOUNT = Convert.ToInt32(obj);
			}
			if (data.TryGetValue(Fields.TRIDC, out obj))
			{
				Train.IDCOUNT = Convert.ToInt32(obj);
			}
			if (data.TryGetValue(Fields.BIIDC, out obj))
			{
				Building.IDCOUNT = Convert.ToInt32(obj);
			}
			if (data.TryGetValue(Fields.Seed, out obj))
			{
				this.seed = Convert.ToInt32(obj);
			}
			if (data.TryGetValue(Fields.Resets, out obj))
			{
				this.resets = Convert.ToInt32(obj);
			}
			if (data.TryGetValue(Fields.LastTimeStamp, out obj))
			{
				this.lastTimeStamp = new DateTime(Convert.ToInt64(obj));
			}
			// An old save without a tech level starts at 1.
			if (data.TryGetValue(Fields.TechLevel, out obj))
			{
				this.techLevel = Convert.ToInt32(obj);
			}
			else
			{
				this.techLevel = 1;
			}
			if (data.TryGetValue(Fields.LifeTimeCash, out obj))
			{
				this.lifeTimeCash = Convert.ToDouble(obj);
			}
			if (data.TryGetValue(Fields.RocketsLaunched, out obj))
			{
				this.rocketsLaunched = Convert.ToDouble(obj);
			}
			if (data.TryGetValue(Fields.CashSession, out obj))
			{
				this.cashSession = Convert.ToDouble(obj);
			}
			if (data.TryGetValue(Fields.Cash, out obj))
			{
				this.cash = Convert.ToDouble(obj);
			}
			if (data.TryGetValue(Fields.LastCashSpecial, out obj))
			{
				this.lastSpecialLimit = Convert.ToDouble(obj);
			}
			if (data.TryGetValue(Fields.CashSpecial, out obj))
			{
				this.specialCash = Convert.ToDouble(obj);
			}
			// This key stores boostLevels. Boost is recomputed from it.
			if (data.TryGetValue(Fields.BoostMultiplier, out obj))
			{
				this.boostLevels = Convert.ToInt32(obj);
				this.UpdateBoost();
			}
			if (data.TryGetValue(Fields.TechPoints, out obj))
			{
				// The value is added to the global tech points rather than replacing them.
				GameControl.game.gameData.techPoints += Convert.ToDouble(obj);
			}
			if (data.TryGetValue(Fields.Keys, out obj))
			{
				this.keys = Convert.ToInt32(obj);
			}
			if (data.TryGetValue(Fields.KeysSession, out obj))
			{
				this.keysSession = Convert.ToInt32(obj);
			}
			if (this.idBuildings != null)
			{
				this.idBuildings.Clear();
				this.idBuildings = null;
			}
		}

		/// <summary>
		/// Creates a missing row on demand, so callers always get a dictionary back.
		/// </summary>
		protected Dictionary<int, Tile> GetRow(int row)
		{
			if (!this.tiles.ContainsKey(row))
			{
				this.tiles[row] = new Dictionary<int, Tile>();
			}
			return this.tiles[row];
		}

		/// <summary>
		/// Rebuilds each fully serialized tile from its own dictionary. Any saved resource, which
		/// is nested under the Type key, is rebuilt first and passed to CreateTile. The tile is
		/// then placed in the grid, added to its area and registered in idTiles.
		/// </summary>
		private void LoadTiles(List<object> objList)
		{
			int count = objList.Count;
			for (int i = 0; i < count; i++)
			{
				Dictionary<string, object> tileData = objList[i] as Dictionary<string, object>;
				TileType type = (TileType)Convert.ToInt32(tileData[Fields.TileType]);
				int row = Convert.ToInt32(tileData[Fields.Row]);
				int col = Convert.ToInt32(tileData[Fields.Col]);
				Tile tile;
				if (tileData.ContainsKey(Fields.Type))
				{
					Dictionary<string, object> resourceData = tileData[Fields.Type] as Dictionary<string, object>;
					ResourceType resourceType = (ResourceType)Convert.ToInt32(resourceData[Fields.Type]);
					TileResource tileResource = new TileResource(resourceType, 0);
					tileResource.Deserialize(resourceData);
					tile = this.CreateTile(type, new Coords(row, col), tileResource);
				}
				else
				{
					tile = this.CreateTile(type, new Coords(row, col), null);
				}
				tile.Deserialize(tileData);
				this.SetTile(tile);
				this.GetAreaById(Convert.ToInt32(tileData[Fields.AreaType])).AddTile(tile);
				// This assignment also runs when SetTile kept an older tile at the same
				// coordinates, so idTiles can point to a tile that is not in the grid.
				this.idTiles[tile.id] = tile;
			}
		}

		/// <summary>
		/// Reads groups of eight values. Integer division drops any incomplete trailing group, so
		/// 17 values give 2 tiles.
		/// </summary>
		private void LoadRawTiles(string rawTiles)
		{
			string[] values = rawTiles.Split(',');
			int tileCount = values.Length / 8;
			for (int i = 0; i < tileCount; i++)
			{
				int start = i * 8;
				int id = int.Parse(values[start]);
				int areaId = int.Parse(values[start + 1]);
				TileType type = (TileType)Convert.ToInt32(values[start + 2]);
				int graphicVariation = int.Parse(values[start + 3]);
				ResourceType resType = (ResourceType)Convert.ToInt32(values[start + 4]);
				int row = int.Parse(values[start + 5]);
				int col = int.Parse(values[start + 6]);
				int friendlinessLevel = int.Parse(values[start + 7]);
				// CreateTile first generates a resource through mapValues, and SetBaseResource
				// then sets it to the saved type. The saved id replaces the one assigned at
				// construction.
				Tile tile = this.CreateTile(type, new Coords(row, col), null);
				this.mapValues.SetBaseResource(tile, resType);
				tile.id = id;
				tile.graphicVariation = graphicVariation;
				tile.friendlinessLevel = friendlinessLevel;
				this.SetTile(tile);
				this.GetAreaById(areaId).AddTile(tile);
				this.idTiles[tile.id] = tile;
			}
		}

		/// <summary>
		/// Entries are read from last to first, so the reloaded list is in reverse save order. A
		/// single try covers the whole loop, so one bad entry stops the remaining earlier entries
		/// of this type from loading and is only logged.
		/// </summary>
		private void LoadFactories(List<object> objs)
		{
			if (objs == null)
			{
				return;
			}
			try
			{
				int i = objs.Count - 1;
				while (i >= 0)
				{
					Dictionary<string, object> buildingData = objs[i] as Dictionary<string, object>;
					Tile tile = this.idTiles[Convert.ToInt32(buildingData[Fields.TileId])];
					ResourceType resourceType = (ResourceType)Convert.ToInt32(buildingData[Fields.Type]);
					// The factory's recipe is looked up by the saved resource type in the tech
					// values.
					Building building = new FactoryBuilding(tile, this.mapValues.techValues.resources[resourceType]);
					building.Deserialize(buildingData);
					this.AddBuilding(tile, building, false);
					tile.CraftingResource(resourceType);
					this.idBuildings[building.id] = building;
					i--;
				}
			}
			catch (Exception ex)
			{
				GameControl.game.gameSparks.LogError(ex.Message, ex.StackTrace);
			}
		}

		private void LoadFabricators(List<object> objs)
		{
			if (objs == null)
			{
				return;
			}
			try
			{
				int i = objs.Count - 1;
				while (i >= 0)
				{
					Dictionary<string, object> buildingData = objs[i] as Dictionary<string, object>;
					Tile tile = this.idTiles[Convert.ToInt32(buildingData[Fields.TileId])];
					Building building = new Fabricator(tile);
					building.Deserialize(buildingData);
					this.AddBuilding(tile, building, false);
					this.idBuildings[building.id] = building;
					i--;
				}
			}
			catch (Exception ex)
			{
				GameControl.game.gameSparks.LogError(ex.Message, ex.StackTrace);
			}
		}

		private void LoadLaunchPads(List<object> objs)
		{
			if (objs == null)
			{
				return;
			}
			try
			{
				int i = objs.Count - 1;
				while (i >= 0)
				{
					Dictionary<string, object> buildingData = objs[i] as Dictionary<string, object>;
					Tile tile = this.idTiles[Convert.ToInt32(buildingData[Fields.TileId])];
					Building building = new LaunchPad(tile);
					building.Deserialize(buildingData);
					this.AddBuilding(tile, building, false);
					this.idBuildings[building.id] = building;
					i--;
				}
			}
			catch (Exception ex)
			{
				GameControl.game.gameSparks.LogError(ex.Message, ex.StackTrace);
			}
		}

		private void LoadExtractors(List<object> objs)
		{
			if (objs == null)
			{
				return;
			}
			try
			{
				int i = objs.Count - 1;
				while (i >= 0)
				{
					Dictionary<string, object> buildingData = objs[i] as Dictionary<string, object>;
					Tile tile = this.idTiles[Convert.ToInt32(buildingData[Fields.TileId])];
					// The extracted resource comes from the tile's own resource, not from the
					// saved entry.
					ExtractorBuilding extractorBuilding = new ExtractorBuilding(tile, this.mapValues.techValues.resources[tile.resource.type]);
					extractorBuilding.Deserialize(buildingData);
					this.AddBuilding(tile, extractorBuilding, false);
					this.idBuildings[extractorBuilding.id] = extractorBuilding;
					i--;
				}
			}
			catch (Exception ex)
			{
				GameControl.game.gameSparks.LogError(ex.Message, ex.StackTrace);
			}
		}

		/// <summary>
		/// Each entry is a "tileId,trackId" string that is split back into its two ids. Tracks are
		/// not added to idBuildings, so cargo and stops cannot refer to them.
		/// </summary>
		private void LoadTracks(List<object> objs)
		{
			if (objs == null)
			{
				return;
			}
			try
			{
				int i = objs.Count - 1;
				while (i >= 0)
				{
					string[] ids = objs[i].ToString().Split(',');
					Tile tile = this.idTiles[int.Parse(ids[0])];
					Building tracks = new TrainTracks(tile);
					tracks.id = int.Parse(ids[1]);
					this.AddBuilding(tile, tracks, false);
					i--;
				}
			}
			catch (Exception ex)
			{
				GameControl.game.gameSparks.LogError(ex.Message, ex.StackTrace);
			}
		}

		/// <summary>
		/// Stations are rebuilt after tracks and are not added to idBuildings either. LoadTrains
		/// finds them through their tiles instead.
		/// </summary>
		private void LoadStations(List<object> objs)
		{
			if (objs == null)
			{
				return;
			}
			try
			{
				int i = objs.Count - 1;
				while (i >= 0)
				{
					Dictionary<string, object> buildingData = objs[i] as Dictionary<string, object>;
					Tile tile = this.idTiles[Convert.ToInt32(buildingData[Fields.TileId])];
					TrainStation building = new TrainStation(tile);
					building.Deserialize(buildingData);
					this.AddBuilding(tile, building, false);
					i--;
				}
			}
			catch (Exception ex)
			{
				GameControl.game.gameSparks.LogError(ex.Message, ex.StackTrace);
			}
		}

		/// <summary>
		/// The route, path and cargo buffers are shared across trains and cleared for each one. The
		/// route and path are copied before they are handed to a train. Each train has its own try
		/// block, so a bad train is logged and the rest still load.
		/// </summary>
		private void LoadTrains(List<object> objs)
		{
			if (objs == null)
			{
				return;
			}
			try
			{
				List<Cargo> cargo = new List<Cargo>();
				List<TrainStation> route = new List<TrainStation>();
				List<Tile> path = new List<Tile>();
				foreach (object current in objs)
				{
					Dictionary<string, object> trainData = current as Dictionary<string, object>;
					Train train = new Train();
					// The train is registered before its data is parsed, so it stays in the list
					// even if parsing fails partway through.
					this.AddTrain(train);
					try
					{
						route.Clear();
						object obj;
						// Route entries are tile ids. An id is kept only when its tile currently
						// holds a TrainStation; an unknown id is skipped without logging.
						if (trainData.TryGetValue(Fields.Route, out obj))
						{
							List<object> entries = obj as List<object>;
							int count = entries.Count;
							for (int i = 0; i < count; i++)
							{
								try
								{
									Tile tile = this.idTiles[Convert.ToInt32(entries[i])];
									if (tile.hasBuilding && tile.building is TrainStation)
									{
										route.Add(tile.building as TrainStation);
									}
								}
								catch (Exception)
								{
								}
							}
						}
						path.Clear();
						if (trainData.TryGetValue(Fields.Path, out obj))
						{
							List<object> entries = obj as List<object>;
							int count = entries.Count;
							for (int j = 0; j < count; j++)
							{
								try
								{
									path.Add(this.idTiles[Convert.ToInt32(entries[j])]);
								}
								catch (Exception)
								{
								}
							}
						}
						// A path is set only when both the tile path and the station route have at
						// least one entry.
						if (path.Count >= 1 && route.Count >= 1)
						{
							train.SetPath(new List<Tile>(path), new List<TrainStation>(route));
						}
						if (trainData.TryGetValue(Fields.Cargo, out obj))
						{
							cargo.Clear();
							List<object> entries = obj as List<object>;
							int count = entries.Count;
							for (int k = 0; k < count; k++)
							{
								try
								{
									Dictionary<string, object> cargoData = entries[k] as Dictionary<string, object>;
									Cargo item = default(Cargo);
									item.Deserialize(cargoData);
									item.targetTracks = this.idTiles[Convert.ToInt32(cargoData[Fields.TargetTracks])];
									// Source and target are building ids resolved through
									// idBuildings. An unresolved entry is dropped, and "Error" is
									// logged.
									item.source = this.idBuildings[Convert.ToInt32(cargoData[Fields.Source])];
									item.target = this.idBuildings[Convert.ToInt32(cargoData[Fields.Target])];
									cargo.Add(item);
								}
								catch (Exception)
								{
									Debug.Log("Error");
								}
							}
							train.cargo.AddRange(cargo);
						}
						train.Deserialize(trainData);
						// Stops are stored as a flat list of id pairs: an extractor id, then a
						// target building id. For example, "12,40,13,41" enables two stops. Any
						// pair that fails to resolve is skipped.
						if (trainData.TryGetValue(Fields.Stops, out obj))
						{
							train.DisableAllStops();
							string[] stopIds = (obj as string).Split(',');
							int pairCount = stopIds.Length / 2;
							for (int l = 0; l < pairCount; l++)
							{
								try
								{
									train.EnableStop(this.idBuildings[int.Parse(stopIds[l * 2])] as ExtractorBuilding, this.idBuildings[int.Parse(stopIds[l * 2 + 1])]);
								}
								catch (Exception)
								{
								}
							}
						}
						// A train without a path is placed at the first station, with that station
						// as its route. If there are no stations it goes to the first track tile
						// instead. A train with a path is placed at its saved path index, or at
						// its station when that index is out of range.
						if (!train.hasPath)
						{
							if (this.trainStations.Count > 0)
							{
								train.SetPath(null, new List<TrainStation>
								{
									this.trainStations[0]
								});
								train.currentTile = train.station.tile;
							}
							else if (this.trainTracks.Count > 0)
							{
								train.currentTile = this.trainTracks[0].tile;
							}
						}
						else if (train.pathI != -1 && train.path.Count > train.pathI)
						{
							train.currentTile = train.path[train.pathI];
						}
						else if (train.station != null)
						{
							train.currentTile = train.station.tile;
						}
					}
					catch (Exception ex)
					{
						Debug.LogError(ex.StackTrace);
						GameControl.game.gameSparks.LogError(ex.Message, ex.StackTrace);
						Debug.Log(ex.Message);
						Debug.LogError(ex.Message);
					}
				}
			}
			catch (Exception ex2)
			{
				GameControl.game.gameSparks.LogError(ex2.Message, ex2.StackTrace);
			}
		}
	}
}
