// Replacement for SimpleJSON's JSONNode, on Newtonsoft.Json. A missing key (or JSON null, or text that is not JSON) gives a node equal to null.
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode
    {
        private readonly JToken token;

        private JSONNode(JToken token)
        {
            this.token = token;
        }

        public static JSONNode Parse(string text)
        {
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(text ?? string.Empty)) { DateParseHandling = DateParseHandling.None })
                {
                    return new JSONNode(JToken.ReadFrom(reader));
                }
            }
            catch (JsonException)
            {
                return new JSONNode(null);
            }
        }

        private bool isMissing
        {
            get { return token == null || token.Type == JTokenType.Null; }
        }

        public JSONNode this[string key]
        {
            // Read-only in this stub; SimpleJSON's indexers can also assign and add child nodes.
            get { return new JSONNode(token is JObject jsonObject ? jsonObject[key] : null); }
        }

        public JSONNode this[int index]
        {
            get { return new JSONNode(token is JArray array && index >= 0 && index < array.Count ? array[index] : null); }
        }

        public int Count
        {
            get { return token is JContainer container ? container.Count : 0; }
        }

        public string Value
        {
            get
            {
                if (isMissing)
                {
                    return string.Empty;
                }
                if (token is JValue value)
                {
                    return System.Convert.ToString(value.Value, CultureInfo.InvariantCulture);
                }
                // Objects and arrays give their compact JSON text here, while SimpleJSON's Value
                // gives an empty string for them.
                return token.ToString(Formatting.None);
            }
        }

        public int AsInt
        {
            get { return (int)AsDouble; }
        }

        public float AsFloat
        {
            get { return (float)AsDouble; }
        }

        public double AsDouble
        {
            get
            {
                double result;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
            }
        }

        public bool AsBool
        {
            get
            {
                bool result;
                // A string such as "yes" gives false here; SimpleJSON's AsBool gives true for any
                // non-empty text other than true or false.
                return bool.TryParse(Value, out result) ? result : AsDouble != 0;
            }
        }

        public override string ToString()
        {
            return isMissing ? "null" : token.ToString(Formatting.None);
        }

        public static implicit operator string(JSONNode node)
        {
            return ReferenceEquals(node, null) || node.isMissing ? null : node.Value;
        }

        public static bool operator ==(JSONNode node, object other)
        {
            if (ReferenceEquals(node, other))
            {
                return true;
            }
            bool nodeNull = ReferenceEquals(node, null) || node.isMissing;
            if (other == null || other is JSONNode otherNode && otherNode.isMissing)
            {
                return nodeNull;
            }
            return !nodeNull && other is JSONNode sameNode && JToken.DeepEquals(node.token, sameNode.token);
        }

        public static bool operator !=(JSONNode node, object other)
        {
            return !(node == other);
        }

        public override bool Equals(object other)
        {
            return this == other;
        }

        public override int GetHashCode()
        {
            return isMissing ? 0 : token.ToString(Formatting.None).GetHashCode();
        }
    }
}
