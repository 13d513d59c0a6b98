/*
 * Contract for objects that save to string-keyed dictionaries and restore from them.
 */
using System.Collections.Generic;

namespace meldenex.serialize
{
    public interface ISerializable
    {
        Dictionary<string, object> Serialize();
        void Deserialize(Dictionary<string, object> data);
    }
}
