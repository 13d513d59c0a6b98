/*
 * Tracks the stored amount of one resource type against a limit that depends on level; the level
 * also sets the upgrade cost. The limit and cost come from GameControl.game.values, which must be
 * available whenever a Storage is built or leveled. The unlimited flag, which the UnlimitedStorage
 * card effect sets, lifts the limit.
 */
using System;
using System.Collections.Generic;
using meldenex.control;
using meldenex.data;
using meldenex.resources;
using meldenex.serialize;

namespace meldenex.industry.buildings
{
    public class Storage : ISerializable
    {
        public ResourceType type;

        public int level;
        public double updateCost;

        public long limit;
        public long stored;

        public bool isFull;
        public bool unlimited;

        public Storage(ResourceType type)
        {
            this.type = type;

            limit = 0;
            stored = 0;

            SetLevel(1);
        }

        public void SetLevel(int level)
        {
            this.level = level;
            // Changing the level clears the full flag and recomputes the limit and cost.
            this.isFull = false;
            this.limit = GameControl.game.values.GetStorageLimit(level);
            UpdateValues();
        }

        public void UpdateValues()
        {
            updateCost = GameControl.game.values.GetStorageUpdateCost(GameControl.game.GetBuyAmount(level), level);
            // A negative cost is replaced by long.MaxValue.
            if (updateCost < 0)
            {
                updateCost = long.MaxValue;
            }
        }

        public void IncreaseLevel(int buyAmount)
        {
            SetLevel(level + buyAmount);
        }

        public void StoreAmount(long amount)
        {
            if (!unlimited)
            {
                // Once full, further amounts are dropped until RemoveAmount frees space. An amount
                // that would pass the limit fills storage to the limit and the excess is lost;
                // limit 100, stored 95, amount 10 ends at 100 with 5 lost. Callers that need the
                // excess must compute it first.
                if (isFull)
                {
                    return;
                }
                else
                {
                    if (stored + amount > limit)
                    {
                        stored = limit;
                        isFull = true;
                        return;
                    }
                }
            }

            stored += amount;
        }

        public void RemoveAmount(long amount)
        {
            // Removal is all or nothing: asking for more than is stored changes nothing.
            if (stored >= amount)
            {
                isFull = false;
                stored -= amount;
            }
        }

        //
        //  Serialization
        //

        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            data.Add(Fields.Level, level);
            data.Add(Fields.Value, stored);

            return data;
        }

        public void Deserialize(Dictionary<string, object> data)
        {
            object tmp = null;

            if (data.TryGetValue(Fields.Level, out tmp))
            {
                // The level is restored first, which resets the limit and the full flag. The
                // stored amount is then set directly, without a limit check.
                SetLevel(Convert.ToInt32(tmp));
            }
            if (data.TryGetValue(Fields.Value, out tmp))
            {
                stored = Convert.ToInt64(tmp);
            }
        }
    }
}
