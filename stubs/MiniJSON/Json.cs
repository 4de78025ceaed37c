// Stand-in for the MiniJSON library (MiniJSON.Json and the copy in ElriNex.MiniJSON): Serialize and
// Deserialize hand on to Newtonsoft.Json. Deserialize gives what MiniJSON gives: Dictionary<string,object>
// for objects, List<object> for arrays, long for whole numbers, double, string, bool and null.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
			StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try {
				using (JsonTextReader reader = new JsonTextReader(new System.IO.StringReader(json))) {
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					return Plain(JToken.ReadFrom(reader));
				}
			} catch (JsonException) {
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			// Newtonsoft writes any other object's public members as a JSON object, whereas
			// MiniJSON writes such a value's ToString() as a JSON string.
			return JsonConvert.SerializeObject(obj, settings);
		}

		public static object Plain(JToken token)
		{
			switch (token.Type) {
				case JTokenType.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JProperty p in ((JObject) token).Properties())
						dict[p.Name] = Plain(p.Value);
					return dict;
				case JTokenType.Array:
					List<object> list = new List<object>();
					foreach (JToken t in (JArray) token)
						list.Add(Plain(t));
					return list;
				case JTokenType.Integer:
					return token.Value<long>();
				case JTokenType.Float:
					return token.Value<double>();
				case JTokenType.Boolean:
					return token.Value<bool>();
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return token.ToString();
			}
		}
	}
}

namespace ElriNex.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			return global::MiniJSON.Json.Deserialize(json);
		}

		public static string Serialize(object obj)
		{
			return global::MiniJSON.Json.Serialize(obj);
		}
	}
}
