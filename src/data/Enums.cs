/*
 * Shared enumerations. Area, Fabricator and FactoryBuilding save several of them as integers, so
 * reordering or inserting members changes what stored numbers mean.
 */
namespace meldenex.data
{
    public enum ResourceType
    {
        NULL, None, Engineer, Passenger,
        Wood, Coal, Iron, Copper, Sand, Oil,
        Steel, Glass, Plastic, BasicCircuitBoard, PrintedCircuitBoard, Upper, Lower,
        Regolith, Ice, Titanium, FreighterUpper, FreighterLower
    }

    public enum BuildingType { Extractor, Factory, Metropolis, Fabricator, LaunchPad, Station, Tracks, Unlock }

    public enum BuildingMode { Store, Sell, Off }

    public enum WarningType { None, Red, Off }

    public enum MapAreaType { Earth, Mars }

    public enum MapType { Story, FreePlay, Unlimited }

    public enum BoosterType
    {
        /// <summary>
        /// Only the three TimeCrystals packs go through the paid store; GameSparksControl lists the
        /// crystal prices for the others.
        /// </summary>
        TimeCrystal, TimeCrystals2, TimeCrystals24, TimeCrystals100,
        DoubleProduction4, DoubleProduction24, ResetKeep, InstaReplenish, InstaUpgrade, ProductionBoost, ChangeTile,
        Coins1, Coins2, Coins3, SpecialPack1, CoinsAssist
    }

    public enum TechSpecialType { Boost, Gold, Key, Colonists }
}
