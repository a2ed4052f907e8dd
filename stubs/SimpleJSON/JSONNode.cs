// Stand-in for the SimpleJSON library: a lenient JSON node over System.Text.Json. Reading a missing key or index
// gives an empty node; writing through it creates the objects and arrays on the way.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON {
	public class JSONNode {
		static readonly JsonSerializerOptions _writeOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		readonly JSONNode _parent;
		readonly string _key;
		readonly int _index;
		JsonNode _node;

		JSONNode(JsonNode node, JSONNode parent, string key, int index) {
			_node = node;
			_parent = parent;
			_key = key;
			_index = index;
		}

		public static JSONNode Parse(string aJSON) {
			return new JSONNode(JsonNode.Parse(aJSON), null, null, -1);
		}

		public JSONNode this[string aKey] {
			get { return new JSONNode(_node is JsonObject o && o.TryGetPropertyValue(aKey, out JsonNode n) ? n : null, this, aKey, -1); }
			set { this[aKey].Set(value?._node); }
		}

		public JSONNode this[int aIndex] {
			get { return new JSONNode(_node is JsonArray a && aIndex >= 0 && aIndex < a.Count ? a[aIndex] : null, this, null, aIndex); }
			set { this[aIndex].Set(value?._node); }
		}

		public int Count { get { return _node is JsonArray a ? a.Count : _node is JsonObject o ? o.Count : 0; } }

		public int AsInt { get { return (int)Number; } set { Set(JsonValue.Create(value)); } }

		/// <summary>
		/// A value that is not true or false is read as a number, so "yes" and "0" both give false,
		/// whereas SimpleJSON returns true for any non-empty value it cannot parse as a bool.
		/// </summary>
		public bool AsBool { get { return bool.TryParse(Text, out bool b) ? b : Number != 0; } set { Set(JsonValue.Create(value)); } }

		string Text {
			get {
				if (_node is JsonValue v) {
					return v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString();
				}
				return _node == null ? null : "";
			}
		}

		double Number { get { return double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0; } }

		void Set(JsonNode value) {
			if (value != null && value.Parent != null) {
				value = value.DeepClone();
			}
			if (_parent is not null) {
				JsonNode container = _parent.Materialize(_index >= 0);
				if (container is JsonArray a) {
					while (a.Count <= _index) {
						a.Add(null);
					}
					a[_index] = value;
				} else {
					container[_key] = value;
				}
			}
			_node = value;
		}

		JsonNode Materialize(bool array) {
			if (array ? !(_node is JsonArray) : !(_node is JsonObject)) {
				Set(array ? new JsonArray() : new JsonObject());
			}
			return _node;
		}

		public static implicit operator string(JSONNode d) {
			return ReferenceEquals(d, null) ? null : d.Text;
		}

		public static implicit operator JSONNode(string s) {
			return new JSONNode(JsonValue.Create(s), null, null, -1);
		}

		public static bool operator ==(JSONNode a, object b) {
			JsonNode node = ReferenceEquals(a, null) ? null : a._node;
			if (b == null) {
				return node == null;
			}
			// Two nodes are compared by content and a non-node value by the node's text against
			// b.ToString(), whereas SimpleJSON compares references in both cases, so such
			// comparisons give false there.
			if (b is JSONNode other) {
				return JsonNode.DeepEquals(node, other._node);
			}
			return node != null && a.Text == b.ToString();
		}

		public static bool operator !=(JSONNode a, object b) {
			return !(a == b);
		}

		public override bool Equals(object obj) {
			return this == obj;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public override string ToString() {
			return _node == null ? "null" : _node.ToJsonString(_writeOptions);
		}
	}
}
