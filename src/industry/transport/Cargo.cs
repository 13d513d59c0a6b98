using System;
using System.Collections.Generic;
using meldenex.data;
using meldenex.data.location;

namespace meldenex.industry.transport
{
    /// <summary>
    /// A load on a train: what it is, how much, where it came from and the building and station
    /// tile it goes to.
    /// </summary>
    public struct Cargo
    {
        public ResourceType type;
        public long amount;
        public Building source;
        public Building target;
        public Tile targetTracks;

        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add(Fields.Type, (int)type);
            data.Add(Fields.Value, amount);
            data.Add(Fields.Source, source.id);
            data.Add(Fields.Target, target.id);
            data.Add(Fields.TargetTracks, targetTracks.id);
            return data;
        }

        public void Deserialize(Dictionary<string, object> data)
        {
            object tmp;
            if (data.TryGetValue(Fields.Type, out tmp)) { type = (ResourceType)Convert.ToInt32(tmp); }
            if (data.TryGetValue(Fields.Value, out tmp)) { amount = Convert.ToInt64(tmp); }
        }
    }
}
