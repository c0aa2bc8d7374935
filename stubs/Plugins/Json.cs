// Stand-in for the JSON plugins JsonFx (JsonFx.Json), MiniJSON and SimpleJSON: they hand the work on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
	// Reads JSON into a type's public fields and properties; unknown members are ignored, members
	// of type object get plain values (Dictionary<string, object>, object[], int/long/double, string, bool).
	public class JsonReader
	{
		public static T Deserialize<T>(string value) { return (T)Deserialize(value, typeof(T)); }

		public static object Deserialize(string value) { return Deserialize(value, typeof(object)); }

		public static object Deserialize(string value, Type type)
		{
			if (string.IsNullOrWhiteSpace(value)) return type.IsValueType ? Activator.CreateInstance(type) : null;
			return JsonConvert.DeserializeObject(value, type, JsonFxSettings.Settings);
		}
	}

	// Writes public fields and read-write properties; enums as their names, as JsonFx does.
	public class JsonWriter
	{
		public static string Serialize(object value) { return JsonConvert.SerializeObject(value, JsonFxSettings.Settings); }
	}

	static class JsonFxSettings
	{
		public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings {
			MissingMemberHandling = MissingMemberHandling.Ignore,
			DateParseHandling = DateParseHandling.None,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			ContractResolver = new Resolver(),
			Converters = { new StringEnumConverter(), new PlainJson.ObjectConverter(false) }
		};

		class Resolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				if (member is PropertyInfo pi && !pi.CanWrite && !pi.DeclaringType.Name.Contains("AnonymousType")) p.Ignored = true;
				return p;
			}
		}
	}
}

namespace MiniJSON
{
	// Deserialize gives Dictionary<string, object>, List<object>, long, double, string, bool or null.
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try { return PlainJson.ToPlain(JToken.Parse(json), true); }
			catch (JsonReaderException) { return null; }
		}

		public static string Serialize(object obj) { return JsonConvert.SerializeObject(obj); }
	}
}

namespace SimpleJSON
{
	// A parsed JSON value; missing members read as an empty node.
	public class JSONNode
	{
		readonly JToken token;

		internal JSONNode(JToken token) { this.token = token; }

		public JSONNode this[string key] { get { return new JSONNode((token as JObject)?[key]); } }
		public JSONNode this[int index]
		{
			get { return new JSONNode(token is JArray a && index >= 0 && index < a.Count ? a[index] : null); }
		}

		public int Count { get { return token is JContainer c ? c.Count : 0; } }
		public string Value { get { return token == null || token.Type == JTokenType.Null ? "" : token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None); } }
		public int AsInt { get { int v; int.TryParse(Value, out v); return v; } }

		public override string ToString() { return token == null ? "" : token.ToString(Formatting.None); }
	}

	public static class JSON
	{
		public static JSONNode Parse(string json) { return new JSONNode(JToken.Parse(json)); }
	}
}

// JSON values as plain .NET objects, as the old Unity JSON plugins return them.
static class PlainJson
{
	public static object ToPlain(JToken t, bool miniJson)
	{
		if (t == null) return null;
		switch (t.Type)
		{
			case JTokenType.Object:
				Dictionary<string, object> d = new Dictionary<string, object>();
				foreach (JProperty p in ((JObject)t).Properties()) d[p.Name] = ToPlain(p.Value, miniJson);
				return d;
			case JTokenType.Array:
				List<object> list = t.Select(x => ToPlain(x, miniJson)).ToList();
				return miniJson ? (object)list : list.ToArray();
			case JTokenType.Integer:
				long l = (long)t;
				return miniJson || l > int.MaxValue || l < int.MinValue ? (object)l : (int)l;
			case JTokenType.Float: return (double)t;
			case JTokenType.Boolean: return (bool)t;
			case JTokenType.Null:
			case JTokenType.Undefined: return null;
			default: return (string)t;
		}
	}

	// Reads members of type object as plain values instead of JObject/JArray.
	public class ObjectConverter : JsonConverter
	{
		readonly bool miniJson;

		public ObjectConverter(bool miniJson) { this.miniJson = miniJson; }

		public override bool CanConvert(Type objectType) { return objectType == typeof(object); }
		public override bool CanWrite { get { return false; } }

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return ToPlain(JToken.Load(reader), miniJson);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { JToken.FromObject(value).WriteTo(writer); }
	}
}
