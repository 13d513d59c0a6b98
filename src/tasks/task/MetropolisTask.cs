using System;
using System.Collections.Generic;
using meldenex.assets.values;
using meldenex.data;
using meldenex.data.location;
using meldenex.industry;
using meldenex.resources;

namespace meldenex.tasks.task
{
    /// <summary>
    /// The current request of one city: a quantity of one resource for cash and XP. The same
    /// object is refilled by NewRequest after each completion. A city's first request is a raw
    /// material, if possible one lying next to it.
    /// </summary>
    public class MetropolisTask : TaskBase
    {
        public Metropolis metropolis;

        public ResourceType resourceType;
        public int quantity;
        public long delivered;

        public double cashReward;
        public int xpReward;

        public MetropolisTask(Metropolis metropolis) : base(TaskType.Metropolis, "City request", "")
        {
            this.metropolis = metropolis;
            resourceType = ResourceType.NULL;
        }

        public long Remaining()
        {
            return Math.Max(0, quantity - delivered);
        }

        /// <summary>
        /// The n-th request (from 0) of a city in an area of level L asks for (20 + 10n) x L of a
        /// raw material, half as many of a product, and pays 10 times their value.
        /// </summary>
        public void NewRequest()
        {
            MapValues values = metropolis.tile.area.map.mapValues;
            int n = metropolis.tasksDone;
            int areaLevel = Math.Max(1, metropolis.tile.area.level);

            resourceType = (n == 0) ? PickRaw(values) : PickAny(values);

            Resource resource;
            bool raw = values.rawMaterials.Contains(resourceType);
            quantity = (20 + 10 * n) * areaLevel;
            if (!raw) { quantity = Math.Max(5, quantity / 2); }
            delivered = 0;

            double value = values.techValues.resources.TryGetValue(resourceType, out resource) ? resource.baseValue : 1;
            cashReward = quantity * value * 10;
            xpReward = 10 + 2 * n;

            description = "Deliver " + quantity + " " + resourceType.ToString();
            completed = false;
        }

        /// <summary>
        /// Takes what is still missing and completes the task when nothing is.
        /// </summary>
        public void Deliver(long amount)
        {
            if (!active || amount <= 0) { return; }

            delivered += Math.Min(amount, Remaining());
            metropolis.factoryResource.ingredient1.quantity = (int)Remaining();
            if (Remaining() == 0) { Complete(); }
        }

        public override void Complete()
        {
            if (active && !completed) { metropolis.tasksDone++; }
            base.Complete();
        }

        ResourceType PickRaw(MapValues values)
        {
            List<ResourceType> raws = new List<ResourceType>();
            foreach (ResourceType t in values.rawMaterials)
            {
                if (values.resourcesAvailable.Contains(t)) { raws.Add(t); }
            }
            if (raws.Count == 0) { raws.AddRange(values.rawMaterials); }
            if (raws.Count == 0) { return ResourceType.None; }

            // A new start city is given friendliness 2 only after its first request is picked.
            Tile tile = metropolis.tile;
            int reach = (tile.area != null && tile.area.type == AreaType.StartArea) ? Math.Max(2, metropolis.friendliness) : metropolis.friendliness;
            if (tile.area != null && tile.area.map != null)
            {
                // An extractor can be built on any reachable neighbour, so its raw material is
                // asked for even before the tech tree makes it available.
                foreach (List<ResourceType> kinds in new List<ResourceType>[] { raws, values.rawMaterials })
                {
                    for (int i = 0; i < 6; i++)
                    {
                        Tile t = tile.area.map.Neighboor(tile, (Direction)i);
                        if (t != null && t.baseResource != null && t.friendlinessLevel <= reach && kinds.Contains(t.baseResource.type)) { return t.baseResource.type; }
                    }
                }
                foreach (Tile t in tile.area.tiles)
                {
                    if (t != tile && t.baseResource != null && t.friendlinessLevel <= reach && raws.Contains(t.baseResource.type)) { return t.baseResource.type; }
                }
            }
            return raws[0];
        }

        ResourceType PickAny(MapValues values)
        {
            List<ResourceType> choices = new List<ResourceType>();
            foreach (ResourceType t in values.resourcesAvailable)
            {
                if (t == ResourceType.Engineer || t == ResourceType.Passenger) { continue; }
                if (!values.techValues.resources.ContainsKey(t)) { continue; }
                choices.Add(t);
            }
            if (choices.Count > 1) { choices.Remove(resourceType); }
            if (choices.Count == 0) { return PickRaw(values); }
            return choices[UnityEngine.Random.Range(0, choices.Count)];
        }
    }
}
