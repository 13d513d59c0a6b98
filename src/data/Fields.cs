/*
 * Holds the key names for saved dictionaries, split across partial files by topic. Serialize and
 * Deserialize write and read under these strings. Changing a value orphans the entries in old
 * saves, and Deserialize, which uses TryGetValue, then leaves the field at its default.
 */
namespace meldenex.data
{
    public static partial class Fields
    {
        /// <summary>
        /// Area writes its kind here as the AreaType integer.
        /// </summary>
        public const string AreaType = "areaType";
        public const string Areas = "areas";
        public const string BIIDC = "biidc";
        public const string BaseLevel = "baseLevel";
        public const string BoostMultiplier = "boostMultiplier";
        public const string BoostTime = "boostTime";
        public const string Cargo = "cargo";
        /// <summary>
        /// GameSparksControl sends and reads the same "cash" string as a literal.
        /// </summary>
        public const string Cash = "cash";
        public const string CashSession = "cashSession";
        public const string CashSpecial = "cashSpecial";
        public const string Col = "col";
        public const string Cola = "cola";
        public const string Crystals = "crystals";
        public const string Earth = "earth";
        public const string Extractors = "extractors";
        public const string Fabricators = "fabricators";
        public const string Factories = "factories";
        public const string Friendliness = "friendliness";
        /// <summary>
        /// When Area loads an id, it also raises Area.IDCOUNT past that id.
        /// </summary>
        public const string Id = "id";
        public const string IsFull = "isFull";
        public const string Keys = "keys";
        public const string KeysSession = "keysSession";
        public const string LastCashSpecial = "lastCashSpecial";
        public const string LastTimeStamp = "lastTimeStamp";
        public const string LaunchPad = "launchPad";
        /// <summary>
        /// Area writes its level here.
        /// </summary>
        public const string Level = "level";
        public const string LifeTimeCash = "lifeTimeCash";
        public const string MapArea = "mapArea";
        public const string MapType = "mapType";
        public const string Mars = "mars";
        public const string MaxMapArea = "maxMapArea";
        /// <summary>
        /// Area nests its metropolis's own serialized dictionary here, and only when it has one.
        /// </summary>
        public const string Metropolis = "metropolis";
        public const string Mode = "mode";
        public const string Name = "name";
        public const string Path = "path";
        public const string RawTiles = "rawTiles";
        public const string Resets = "resets";
        public const string RocketsLaunched = "rocketsLaunched";
        public const string Route = "route";
        /// <summary>
        /// Row and Col hold an area's coordinates.
        /// </summary>
        public const string Row = "row";
        public const string Seed = "seed";
        public const string Source = "source";
        public const string StartTimeStamp = "startTimeStamp";
        public const string Stops = "stops";
        public const string Storage = "storage";
        public const string TIIDC = "tiidc";
        public const string TRIDC = "tridc";
        public const string Target = "target";
        public const string TargetTracks = "targetTracks";
        public const string TechLevel = "techLevel";
        public const string TechPoints = "techPoints";
        public const string TileId = "tileId";
        public const string TileType = "tileType";
        public const string Tiles = "tiles";
        public const string TrainStations = "trainStations";
        public const string TrainTracks = "trainTracks";
        public const string Trains = "trains";
        /// <summary>
        /// FactoryBuilding writes its product's resource type here as an integer.
        /// </summary>
        public const string Type = "type";
        /// <summary>
        /// Area keeps its explored flag under this generic key.
        /// </summary>
        public const string Value = "value";
        public const string Value2 = "value2";
        public const string Version = "version";
    }
}
