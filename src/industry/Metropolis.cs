/*
 * Runs a city building that produces Engineer through the factory base and asks for one resource
 * at a time through its MetropolisTask. LoadTask picks or keeps a request, rebuilds
 * factoryResource around it and relinks the adjacent extractors, so that only those making the
 * requested type ship here directly. Deliveries come in through AddResource, and only the
 * requested type reaches the task. XP from AddXP starts a timed upgrade, which TickUpdate finishes
 * once its deadline passes. Serialize and Deserialize keep the city's progress and the task's
 * request in one dictionary.
 */
using System;
using System.Collections.Generic;
using meldenex.control;
using meldenex.data;
using meldenex.data.location;
using meldenex.resources;
using meldenex.tasks.task;

namespace meldenex.industry
{
    /// <summary>
    /// The city at the centre of an area. It trains engineers each tick and asks for one resource
    /// at a time through its MetropolisTask; factoryResource.ingredient1 is what is still missing.
    /// Finished requests bring XP (which upgrades the city) and friendliness (which opens tiles).
    /// </summary>
    public class Metropolis : FactoryBuilding
    {
        public int friendliness;
        public int techBoost;
        public int xp;
        /// <summary>
        /// The engineer count is the amount in the building's storage, not a separate counter.
        /// </summary>
        public long engineers { get { return storage.stored; } }
        public int tasksDone;

        public MetropolisTask task;

        public bool upgrading;
        public DateTime upgradeEnd;

        /// <summary>
        /// The base gets the Engineer entry of the map's tech values, so Produce and the storage
        /// work in engineers.
        /// </summary>
        public Metropolis(Tile tile) : base(tile, tile.area.map.mapValues.techValues.resources[ResourceType.Engineer])
        {
            type = BuildingType.Metropolis;
            name = "City" + id;
            friendliness = 1;
            techBoost = 0;
            xp = 0;
            tasksDone = 0;
            upgrading = false;
            // upgradeEnd only matters while upgrading is true.
            upgradeEnd = DateTime.Now;
            // The task exists before it has any request, and HasCraftingRequirement checks
            // task.active. LoadTask must run before the city accepts deliveries.
            task = new MetropolisTask(this);
        }

        /// <summary>
        /// A new request (true) after a finished one or for a new city; false keeps the request
        /// restored from the save.
        /// </summary>
        public void LoadTask(bool newTask)
        {
            // A NULL resource type means there is no request to keep, so a new one is drawn even
            // when newTask is false.
            if (newTask || task.resourceType == ResourceType.NULL) { task.NewRequest(); }
            task.Activate();

            // The ingredient carries task.Remaining() at this moment, cast from long to int, so it
            // is rebuilt each time a request is loaded.
            factoryResource = new Resource(task.resourceType, 0, 1, 0, 0, -1, new Ingredient(task.resourceType, (int)task.Remaining()), null);
            // Relinking comes after the request change, so extractors linked for the previous type
            // are unlinked.
            LinkNeighbours();
        }

        /// <summary>
        /// Neighbouring extractors send the city only what it asks for now.
        /// </summary>
        void LinkNeighbours()
        {
            // Casting 0 to 5 to Direction visits all six hex neighbours.
            for (int i = 0; i < 6; i++)
            {
                Tile t = tile.area.map.Neighboor(tile, (Direction)i);
                // Missing tiles, empty tiles and other cities are skipped, and only extractors can
                // ship to a building directly.
                if (t == null || !t.hasBuilding || t.building is Metropolis) { continue; }
                ExtractorBuilding extractor = t.building as ExtractorBuilding;
                if (extractor == null) { continue; }

                // The else branch unlinks every non-matching extractor, which drops the links left
                // from an earlier request.
                if (extractor.GetProductionType() == task.resourceType) { extractor.AddDirectCargo(this); }
                else { extractor.RemoveDirectCargo(this); }
            }
        }

        public override void Produce()
        {
            if (mode == BuildingMode.Off) { return; }

            // Production scales linearly with level before management adjusts it. For example, a
            // base of 2 at level 3 passes 6.
            produced += management.CalculateProduction(resource.baseProduction * level);
        }

        public override void TickUpdate()
        {
            // The check runs on the first tick at or after upgradeEnd, so a deadline that passed
            // while the game was closed ends on the first tick after loading.
            if (upgrading && DateTime.Now >= upgradeEnd) { EndUpgrade(); }

            base.TickUpdate();
            GameControl.game.taskControl.CheckTasks();
        }

        public override bool HasCraftingRequirement(ResourceType type)
        {
            // Only the active request's type counts. With no task or an inactive task, nothing is
            // required, so trains and stops never target this city for anything else.
            return task != null && task.active && type == task.resourceType;
        }

        public override long CraftingRequiredAmount(ResourceType type)
        {
            // Gives the amount still missing for the requested type and 0 for every other type.
            return HasCraftingRequirement(type) ? task.Remaining() : 0;
        }

        public override void AddResource(ResourceType type, long amount)
        {
            // Other types are not stored anywhere; the amount is simply not kept.
            if (HasCraftingRequirement(type)) { task.Deliver(amount); }
        }

        //
        //  Progress
        //

        public int XPForNextLevel()
        {
            // The threshold grows by 50 XP per level; level 3 needs 150.
            return 50 * level;
        }

        public int UpgradeSeconds()
        {
            // The duration uses the level before the upgrade; going up from level 3 takes 180
            // seconds.
            return 60 * level;
        }

        public void AddXP(int amount)
        {
            xp += amount;
            CheckUpgrade();
        }

        void CheckUpgrade()
        {
            // Only one upgrade runs at a time. XP gained in the meantime builds up and is checked
            // again by EndUpgrade.
            if (upgrading || xp < XPForNextLevel()) { return; }

            // The cost is paid up front and any surplus carries over. At level 2 with 130 XP, 100
            // is spent, 30 remains, and the upgrade takes 120 seconds.
            xp -= XPForNextLevel();
            upgrading = true;
            upgradeEnd = DateTime.Now.AddSeconds(UpgradeSeconds());
            tile.OnTileUpdate();
        }

        public void EndUpgrade()
        {
            // This guard makes repeated calls harmless.
            if (!upgrading) { return; }

            upgrading = false;
            // The level rises before the recheck, so the next threshold uses the new level: 30 XP
            // left at level 3 must reach 150.
            IncreaseLevel(1);
            tile.OnBuildingUpgrade();
            tile.OnTileUpdate();
            // Leftover XP can start the next upgrade right away.
            CheckUpgrade();
        }

        public void IncreaseFriendliness()
        {
            friendliness++;
            tile.area.FriendlinessChanged();
        }

        public void IncreaseTechBoost(int amount)
        {
            techBoost += amount;
            tile.area.UpdateBoost();
        }

        //
        //  Data
        //

        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> data = base.Serialize();
            data.Add(Fields.BuildingFriendliness, friendliness);
            data.Add(Fields.BuildingXP, xp);
            data.Add(Fields.BuildingTechBoost, techBoost);
            data.Add(Fields.BuildingTasksDone, tasksDone);
            data.Add(Fields.BuildingUpgrading, upgrading);
            // The end time is saved as a tick count in text form and is read back with
            // Convert.ToInt64 into a DateTime.
            data.Add(Fields.BuildingUpgradeEnd, upgradeEnd.Ticks.ToString());
            // The task's request and rewards go into the building's own dictionary, with no
            // separate task record.
            data.Add(Fields.BuildingTaskResource, (int)task.resourceType);
            data.Add(Fields.BuildingTaskQuantity, task.quantity);
            data.Add(Fields.BuildingTaskDelivered, task.delivered);
            data.Add(Fields.BuildingTaskCash, task.cashReward);
            data.Add(Fields.BuildingTaskXP, task.xpReward);
            return data;
        }

        public override void Deserialize(Dictionary<string, object> data)
        {
            base.Deserialize(data);

            object tmp;
            // Every key is optional. A missing key keeps the constructor's default, such as
            // friendliness 1.
            if (data.TryGetValue(Fields.BuildingFriendliness, out tmp)) { friendliness = Convert.ToInt32(tmp); }
            if (data.TryGetValue(Fields.BuildingXP, out tmp)) { xp = Convert.ToInt32(tmp); }
            if (data.TryGetValue(Fields.BuildingTechBoost, out tmp)) { techBoost = Convert.ToInt32(tmp); }
            if (data.TryGetValue(Fields.BuildingTasksDone, out tmp)) { tasksDone = Convert.ToInt32(tmp); }
            if (data.TryGetValue(Fields.BuildingUpgrading, out tmp)) { upgrading = Convert.ToBoolean(tmp); }
            if (data.TryGetValue(Fields.BuildingUpgradeEnd, out tmp)) { upgradeEnd = new DateTime(Convert.ToInt64(tmp)); }
            // The restored request stays inactive until LoadTask(false) activates it. That call
            // keeps this request unless its type is NULL.
            if (data.TryGetValue(Fields.BuildingTaskResource, out tmp)) { task.resourceType = (ResourceType)Convert.ToInt32(tmp); }
            if (data.TryGetValue(Fields.BuildingTaskQuantity, out tmp)) { task.quantity = Convert.ToInt32(tmp); }
            if (data.TryGetValue(Fields.BuildingTaskDelivered, out tmp)) { task.delivered = Convert.ToInt64(tmp); }
            if (data.TryGetValue(Fields.BuildingTaskCash, out tmp)) { task.cashReward = Convert.ToDouble(tmp); }
            if (data.TryGetValue(Fields.BuildingTaskXP, out tmp)) { task.xpReward = Convert.ToInt32(tmp); }
        }
    }
}
