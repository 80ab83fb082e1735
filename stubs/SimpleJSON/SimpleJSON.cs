// Stand-in for the SimpleJSON plug-in, handing on to Newtonsoft.Json: a node wraps a JSON token; a key
// that is missing gives an empty node (Value "", AsInt 0, ToString "").
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode
    {
        internal readonly JToken token;

        internal JSONNode(JToken token) { this.token = token; }

        public static JSONNode Parse(string json) { return new JSONNode(JToken.Parse(json)); }

        public JSONNode this[string key] { get { return new JSONNode((token as JObject)?[key]); } }

        public string Value
        {
            // An object or array gives its JSON text here, while SimpleJSON's Value of an object
            // or array is empty.
            get { return token == null || token.Type == JTokenType.Null ? "" : token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None); }
        }

        public int AsInt
        {
            get { return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (int)d : 0; }
        }

        public override string ToString() { return token == null ? "" : token.ToString(Formatting.None); }

        public static implicit operator JSONNode(string s) { return new JSONNode(new JValue(s)); }
    }

    public class JSONObject : JSONNode
    {
        public JSONObject() : base(new JObject()) { }

        public void Add(string key, JSONNode item) { ((JObject)token)[key] = item.token; }
    }

    public class JSONNumber : JSONNode
    {
        public JSONNumber(string number)
            : base(long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out long n) ? new JValue(n) : new JValue(double.Parse(number, CultureInfo.InvariantCulture))) { }
    }
}
