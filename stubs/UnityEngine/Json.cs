// Stand-in for Unity's JsonUtility, and the rules of Unity's serializer that Instantiate shares:
// which fields are serialized, how they are copied, and that no serialized field stays null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) => Serial.Write(obj, 0).ToJsonString(Serial.Options);

		public static T FromJson<T>(string json)
		{
			// Any type is created here, Unity Objects included. Unity's FromJson accepts only
			// plain classes and structs and throws for types such as MonoBehaviour or
			// ScriptableObject.
			var o = Serial.New(typeof(T));
			FromJsonOverwrite(json, o);
			return (T)o;
		}

		/// <summary>
		/// Malformed JSON raises System.Text.Json's exception here. Unity's JsonUtility throws an
		/// ArgumentException for a JSON parse error.
		/// </summary>
		public static void FromJsonOverwrite(string json, object objectToOverwrite) =>
			Serial.Read(JsonNode.Parse(json).AsObject(), objectToOverwrite, 0);
	}

	/// <summary>Unity's serialization rules: public or [SerializeField] fields of primitive, enum, string,
	/// Unity Object, [Serializable] class/struct types, and arrays/List&lt;T&gt; of those; 10 levels deep at most.</summary>
	static class Serial
	{
		const int MaxDepth = 10;
		internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

		static FieldInfo[] Fields(Type t)
		{
			if (t == null) return Array.Empty<FieldInfo>();
			if (!fields.TryGetValue(t, out var fs))
				fields[t] = fs = Fields(t.BaseType).Concat(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType))).ToArray();
			return fs;
		}

		static bool IsSerializable(Type t)
		{
			var e = Element(t);
			if (e != null) return Element(e) == null && IsSerializable(e);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);
		}

		/// <summary>The element type of T[] or List&lt;T&gt;, else null.</summary>
		static Type Element(Type t) => t.IsArray ? t.GetElementType()
			: t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

		static bool IsObject(Type t) => typeof(Object).IsAssignableFrom(Element(t) ?? t);

		internal static object New(Type t) => Activator.CreateInstance(t, true);

		/// <summary>What a null serialized field becomes: "", an empty array or list, a new (filled) instance.</summary>
		static object Default(Type t, int depth)
		{
			if (t == typeof(string)) return "";
			if (Element(t) != null) return Collection(t, new object[0]);
			if (typeof(Object).IsAssignableFrom(t) || depth >= MaxDepth) return null;
			var o = New(t);
			Read(null, o, depth + 1);
			return o;
		}

		static object Collection(Type t, object[] items)
		{
			var list = t.IsArray ? Array.CreateInstance(t.GetElementType(), items.Length) : (IList)Activator.CreateInstance(t);
			for (var i = 0; i < items.Length; i++)
				if (t.IsArray) list[i] = items[i];
				else list.Add(items[i]);
			return list;
		}

		internal static void Read(JsonObject j, object target, int depth)
		{
			foreach (var f in Fields(target.GetType()))
			{
				if (IsObject(f.FieldType)) continue;
				var n = j?[f.Name];
				if (n != null) f.SetValue(target, Value(n, f.FieldType, depth));
				else if (f.GetValue(target) == null) f.SetValue(target, Default(f.FieldType, depth));
			}
		}

		static object Value(JsonNode n, Type t, int depth)
		{
			if (n == null) return t.IsValueType ? New(t) : Default(t, depth);
			var e = Element(t);
			if (e != null) return Collection(t, (n as JsonArray ?? new JsonArray()).Select(x => Value(x, e, depth + 1)).ToArray());
			var raw = n is JsonValue && n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
			if (t == typeof(string)) return raw;
			if (t == typeof(bool)) return raw == "true";
			if (t.IsEnum || t.IsPrimitive)
			{
				var d = decimal.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture);
				return t.IsEnum ? Enum.ToObject(t, (long)d) : Convert.ChangeType(d, t, CultureInfo.InvariantCulture);
			}
			var o = New(t);
			if (depth < MaxDepth) Read(n as JsonObject, o, depth + 1);
			return o;
		}

		internal static JsonObject Write(object o, int depth)
		{
			var j = new JsonObject();
			foreach (var f in Fields(o.GetType()))
				if (!IsObject(f.FieldType)) j[f.Name] = Node(f.GetValue(o) ?? Default(f.FieldType, depth), depth);
			return j;
		}

		static JsonNode Node(object v, int depth) => v switch
		{
			null => null,
			string s => JsonValue.Create(s),
			bool b => JsonValue.Create(b),
			Enum => JsonValue.Create(Convert.ToInt64(v)),
			IList l => new JsonArray(l.Cast<object>().Select(x => Node(x, depth + 1)).ToArray()),
			_ when v.GetType().IsPrimitive => JsonValue.Create(Convert.ToDecimal(v)),
			_ => depth < MaxDepth ? Write(v, depth + 1) : null,
		};

		/// <summary>Instantiate's copy: Unity Objects inside the copied tree point at their copies;
		/// arrays, lists and [Serializable] values are new.</summary>
		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			foreach (var f in Fields(from.GetType()))
				f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map, depth));
		}

		static object Copy(object v, Type t, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				case null: return Default(t, depth);
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				case string: case ValueType: return v;
				case IList l: return Collection(t, l.Cast<object>().Select(x => Copy(x, Element(t), map, depth + 1)).ToArray());
			}
			var n = New(t);
			if (depth < MaxDepth) CopyFields(v, n, map, depth + 1);
			return n;
		}
	}
}
