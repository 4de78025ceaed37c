// Stand-in for the FullSerializer library (fsSerializer, fsData, fsResult, fsJsonParser, fsJsonPrinter,
// [fsProperty]), handing on to Newtonsoft.Json. As FullSerializer does, it writes public fields, public
// auto-properties and members marked [fsProperty] or [SerializeField] (private ones too), skips
// [NonSerialized], builds objects without a default constructor uninitialized, and reads values
// declared as object back as Dictionary<string,object>, List<object>, long, double, string or bool.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace FullSerializer
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class fsPropertyAttribute : Attribute
	{
		public string Name;

		public fsPropertyAttribute()
		{}

		public fsPropertyAttribute(string name)
		{
			Name = name;
		}
	}

	public sealed class fsData
	{
		internal readonly JToken token;

		internal fsData(JToken token)
		{
			this.token = token;
		}
	}

	public struct fsResult
	{
		/// <summary>
		/// FullSerializer's fsResult also carries warnings, which Succeeded ignores and
		/// AssertSuccessWithoutWarnings throws on; this stub has none, so only an error set by Fail
		/// makes it fail or throw.
		/// </summary>
		public static readonly fsResult Success = new fsResult();
		string error;

		public bool Succeeded { get { return error == null; } }
		public bool Failed { get { return error != null; } }

		public static fsResult Fail(string message)
		{
			return new fsResult { error = message };
		}

		public fsResult AssertSuccessWithoutWarnings()
		{
			if (error != null)
				throw new Exception(error);
			return this;
		}
	}

	public static class fsJsonParser
	{
		public static fsData Parse(string json)
		{
			using (JsonTextReader reader = new JsonTextReader(new System.IO.StringReader(json))) {
				reader.DateParseHandling = DateParseHandling.None;
				return new fsData(JToken.ReadFrom(reader));
			}
		}
	}

	public static class fsJsonPrinter
	{
		public static string CompressedJson(fsData data)
		{
			return data.token.ToString(Formatting.None);
		}
	}

	public class fsSerializer
	{
		/// <summary>
		/// With loops ignored, a reference that leads back to an object already being written is
		/// left out. FullSerializer instead records such cycles with "$id" and "$ref" and restores
		/// them.
		/// </summary>
		static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings {
			ContractResolver = new Resolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			DateParseHandling = DateParseHandling.None,
			DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			Converters = { new PlainObjectConverter() },
		});

		public fsResult TrySerialize(Type type, object instance, out fsData data)
		{
			try {
				data = new fsData(instance == null ? JValue.CreateNull() : JToken.FromObject(instance, serializer));
				return fsResult.Success;
			} catch (Exception e) {
				data = null;
				return fsResult.Fail(e.Message);
			}
		}

		public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
		{
			try {
				// A non-null result passed in is not filled but replaced by a new object, unlike
				// FullSerializer, which deserializes into the instance it is given.
				result = data.token.ToObject(storageType, serializer);
				return fsResult.Success;
			} catch (Exception e) {
				return fsResult.Fail(e.Message);
			}
		}

		class Resolver : DefaultContractResolver
		{
			static bool Marked(MemberInfo m)
			{
				return m.GetCustomAttributes(true).Any(a => a is fsPropertyAttribute || a.GetType().Name.StartsWith("SerializeField"));
			}

			protected override List<MemberInfo> GetSerializableMembers(Type type)
			{
				List<MemberInfo> members = new List<MemberInfo>();
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(flags)) {
						if (f.IsNotSerialized || f.Name.Contains("k__BackingField"))
							continue;
						if (f.IsPublic || Marked(f))
							members.Add(f);
					}
					foreach (PropertyInfo p in t.GetProperties(flags)) {
						if (p.GetIndexParameters().Length > 0 || p.GetGetMethod(true) == null || p.GetSetMethod(true) == null)
							continue;
						bool auto = t.GetField("<" + p.Name + ">k__BackingField", flags) != null;
						if ((auto && p.GetGetMethod() != null) || Marked(p))
							members.Add(p);
					}
				}
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				property.Readable = true;
				property.Writable = true;
				fsPropertyAttribute attr = (fsPropertyAttribute) member.GetCustomAttributes(typeof(fsPropertyAttribute), true).FirstOrDefault();
				if (attr != null && attr.Name != null)
					property.PropertyName = attr.Name;
				// As FullSerializer, a value of another type than the declared abstract one keeps its type ("$type").
				Type mt = member is FieldInfo ? ((FieldInfo) member).FieldType : ((PropertyInfo) member).PropertyType;
				Type it = mt.IsArray ? mt.GetElementType() : mt.IsGenericType ? mt.GetGenericArguments().Last() : null;
				// Only abstract declared types (and abstract item types) get a type name here.
				// FullSerializer writes "$type" whenever the instance's type differs from the
				// declared one, so a subclass stored in a field of a concrete base type comes back
				// as the base type in this stub.
				if (mt.IsAbstract && mt != typeof(object))
					property.TypeNameHandling = TypeNameHandling.Auto;
				if (it != null && it.IsAbstract)
					property.ItemTypeNameHandling = TypeNameHandling.Auto;
				return property;
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				JsonObjectContract contract = base.CreateObjectContract(objectType);
				if (!objectType.IsValueType && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) {
					contract.DefaultCreator = () => FormatterServices.GetUninitializedObject(objectType);
					contract.OverrideCreator = null;
				}
				return contract;
			}
		}

		class PlainObjectConverter : JsonConverter
		{
			public override bool CanWrite { get { return false; } }

			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(object);
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				return MiniJSON.Json.Plain(JToken.ReadFrom(reader));
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{}
		}
	}
}
