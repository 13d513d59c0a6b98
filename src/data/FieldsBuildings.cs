/*
 * Save keys for per-building state, part of the same partial Fields class.
 */
namespace meldenex.data
{
    public static partial class Fields
    {
        /// <summary>
        /// FactoryBuilding nests one storage dictionary per ingredient here, each keyed by the
        /// ingredient's enum integer written as a string.
        /// </summary>
        public const string BuildingFactoryStorages = "buildingFactoryStorages";
        public const string BuildingFriendliness = "buildingFriendliness";
        public const string BuildingXP = "buildingXp";
        public const string BuildingTechBoost = "buildingTechBoost";
        public const string BuildingUpgrading = "buildingUpgrading";
        public const string BuildingUpgradeEnd = "buildingUpgradeEnd";
        public const string BuildingTasksDone = "buildingTasksDone";
        public const string BuildingTaskResource = "buildingTaskResource";
        public const string BuildingTaskQuantity = "buildingTaskQuantity";
        public const string BuildingTaskDelivered = "buildingTaskDelivered";
        public const string BuildingTaskCash = "buildingTaskCash";
        public const string BuildingTaskXP = "buildingTaskXp";
        /// <summary>
        /// Fabricator's stock, keyed the same way by the enum integer as a string.
        /// </summary>
        public const string BuildingStock = "buildingStock";
        /// <summary>
        /// LaunchPad's rocket and part counts are stored as longs.
        /// </summary>
        public const string BuildingRockets = "buildingRockets";
        /// <summary>
        /// LaunchPad writes its last launch as DateTime ticks in a string.
        /// </summary>
        public const string BuildingLastLaunch = "buildingLastLaunch";
        public const string BuildingUpperParts = "buildingUpperParts";
        public const string BuildingLowerParts = "buildingLowerParts";
    }
}
