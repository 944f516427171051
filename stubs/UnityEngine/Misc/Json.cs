// Stand-in for UnityEngine.JsonUtility on Newtonsoft.Json with Unity's rules: public and [SerializeField] fields
// only (no properties), Vector3 as {"x","y","z"}, enums as numbers, List<T>; a null string is written as "";
// objects are made with their parameterless constructor or, without one, no constructor at all.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		class UnityFieldsResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				List<MemberInfo> list = new List<MemberInfo>();
				Stack<Type> chain = new Stack<Type>();
				for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
				{
					chain.Push(t);
				}
				foreach (Type t in chain)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						// A field of a custom class type is written here without [Serializable],
						// and a Dictionary field is written too. Unity's serializer skips both.
						if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly)
						{
							list.Add(f);
						}
					}
				}
				return list;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = true;
				p.Writable = true;
				if (p.PropertyType == typeof(string))
				{
					IValueProvider inner = p.ValueProvider;
					p.ValueProvider = new EmptyStringProvider(inner);
				}
				return p;
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				JsonObjectContract c = base.CreateObjectContract(objectType);
				if (objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				{
					c.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
					c.DefaultCreatorNonPublic = false;
				}
				c.OverrideCreator = null;
				c.CreatorParameters.Clear();
				List<FieldInfo> strings = GetSerializableMembers(objectType).ConvertAll(m => (FieldInfo)m).FindAll(f => f.FieldType == typeof(string));
				if (strings.Count > 0)
				{
					// Unity's serializer leaves no null string behind
					c.OnDeserializedCallbacks.Add((o, ctx) =>
					{
						foreach (FieldInfo f in strings)
						{
							if (f.GetValue(o) == null)
							{
								f.SetValue(o, "");
							}
						}
					});
				}
				return c;
			}
		}

		class EmptyStringProvider : IValueProvider
		{
			readonly IValueProvider inner;

			public EmptyStringProvider(IValueProvider inner) { this.inner = inner; }
			public object GetValue(object target) { return inner.GetValue(target) ?? ""; }
			public void SetValue(object target, object value) { inner.SetValue(target, value ?? ""); }
		}

		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityFieldsResolver(),
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			Culture = System.Globalization.CultureInfo.InvariantCulture,
		};

		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
			{
				return "";
			}
			// Any value is written as Newtonsoft writes it, so a top-level array or primitive
			// becomes plain JSON text. Unity's JsonUtility handles only objects at the top level.
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
		}
		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			return JsonConvert.DeserializeObject(json, type, settings);
		}
	}
}
