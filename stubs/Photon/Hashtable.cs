// Stand-in for the Photon client library's common types (ExitGames.Client.Photon) that the game
// names: the property Hashtable (a missing key reads as null), the connection protocol and the
// debug levels Photon Chat reports with.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { return TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }

        internal Hashtable Copy()
        {
            var copy = new Hashtable();
            foreach (KeyValuePair<object, object> p in this) copy[p.Key] = p.Value;
            return copy;
        }
    }

    public enum ConnectionProtocol : byte { Udp }

    public enum DebugLevel : byte { OFF, ERROR, WARNING, INFO, ALL = 5 }
}
