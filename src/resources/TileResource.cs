/*
 * Tracks how much of one resource a tile still holds. DepleteResource takes from the deposit and
 * flags the tile depleted when it reaches zero. Serialize and Deserialize keep the type, the
 * deposit and the depleted flag.
 */
using System;
using System.Collections.Generic;
using meldenex.data;
using meldenex.serialize;

namespace meldenex.resources
{
    /// <summary>
    /// The deposit on a tile. A deposit of -1, or the unlimited flag, never runs out.
    /// </summary>
    public class TileResource : ISerializable
    {
        public ResourceType type;
        public long deposits;
        public bool depleted;
        public bool unlimited;

        public TileResource(ResourceType type, long deposits)
        {
            this.type = type;
            this.deposits = deposits;
            depleted = false;
            unlimited = false;
        }

        public bool DepleteResource(int amount)
        {
            // Nothing is taken here, and the current flag is returned unchanged.
            if (unlimited || deposits < 0) { return depleted; }

            deposits -= amount;
            // The deposit is clamped at zero: 5 left minus 8 gives 0 and sets depleted.
            if (deposits <= 0)
            {
                deposits = 0;
                depleted = true;
            }
            return depleted;
        }

        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add(Fields.Type, (int)type);
            data.Add(Fields.Value, deposits);
            // The unlimited flag is not among the stored values, so a loaded deposit keeps the
            // constructor's false.
            data.Add(Fields.Value2, depleted);
            return data;
        }

        public void Deserialize(Dictionary<string, object> data)
        {
            object tmp;
            if (data.TryGetValue(Fields.Type, out tmp)) { type = (ResourceType)Convert.ToInt32(tmp); }
            if (data.TryGetValue(Fields.Value, out tmp)) { deposits = Convert.ToInt64(tmp); }
            if (data.TryGetValue(Fields.Value2, out tmp)) { depleted = Convert.ToBoolean(tmp); }
        }
    }
}
