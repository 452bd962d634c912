// Stand-in for the Unity engine (UnityEngine.JsonUtility): JSON with the engine serializer's rules —
// public and [SerializeField] fields (no properties, no dictionaries) of [Serializable] types, lists,
// arrays, enums as numbers, nested objects (a null nested object or list is written as an empty one),
// references to engine objects as {"instanceID": n}. Newtonsoft.Json does the JSON text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class JsonUtility
	{
		const int MaxDepth = 10;

		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			Type t = obj.GetType();
			if (t.IsPrimitive || obj is string || t.IsArray || obj is IList || t.IsEnum) return "{}";
			JToken token = WriteObject(obj, t, 0);
			using (StringWriter sw = new StringWriter())
			using (JsonTextWriter w = new JsonTextWriter(sw))
			{
				w.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
				w.Indentation = 4;
				token.WriteTo(w);
				w.Flush();
				return sw.ToString();
			}
		}

		public static T FromJson<T>(string json)
		{
			return (T)FromJson(json, typeof(T));
		}

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (type == null) throw new ArgumentNullException(nameof(type));
			if (typeof(Object).IsAssignableFrom(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			JObject root = Parse(json);
			object target = SerializationRules.NewInstance(type);
			return ReadObject(root, type, target, 0);
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json)) return;
			if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
			if (objectToOverwrite.GetType().IsValueType)
				throw new ArgumentException("objectToOverwrite must be a reference type");
			ReadObject(Parse(json), objectToOverwrite.GetType(), objectToOverwrite, 0);
		}

		static JObject Parse(string json)
		{
			try
			{
				JToken t = JToken.Parse(json);
				JObject o = t as JObject;
				if (o == null) throw new ArgumentException("JSON must represent an object type.");
				return o;
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}

		// Fields the serializer writes for a type: declared down to the engine's script bases.
		static IEnumerable<FieldInfo> Fields(Type t)
		{
			bool engineValue = t.IsValueType && t.Assembly == SerializationRules.EngineAssembly;
			bool anyPublic = false;
			if (engineValue)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public)) { anyPublic = true; break; }
			List<Type> chain = new List<Type>();
			for (Type b = t; b != null && b != typeof(object) && b != typeof(MonoBehaviour) && b != typeof(ScriptableObject)
				&& b != typeof(Behaviour) && b != typeof(Component) && b != typeof(Object) && b != typeof(ValueType); b = b.BaseType)
				chain.Insert(0, b);
			foreach (Type b in chain)
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engineValue && !anyPublic && !f.IsStatic) { yield return f; continue; }
					if (SerializationRules.IsSerializedField(f)) yield return f;
				}
		}

		static JToken WriteObject(object obj, Type t, int depth)
		{
			ISerializationCallbackReceiver cb = obj as ISerializationCallbackReceiver;
			if (cb != null) cb.OnBeforeSerialize();
			JObject o = new JObject();
			foreach (FieldInfo f in Fields(t))
				o[f.Name] = WriteValue(f.GetValue(obj), f.FieldType, depth + 1);
			return o;
		}

		static JToken WriteValue(object value, Type type, int depth)
		{
			if (type == typeof(string)) return new JValue((string)value ?? "");
			if (type.IsEnum) return new JValue(Convert.ToInt64(value));
			if (type == typeof(bool)) return new JValue((bool)value);
			if (type == typeof(float)) return new JValue((double)(float)value);
			if (type == typeof(double)) return new JValue((double)value);
			if (type == typeof(char)) return new JValue((long)(char)value);
			if (type.IsPrimitive) return new JValue(Convert.ToInt64(value));
			if (typeof(Object).IsAssignableFrom(type))
			{
				Object uo = value as Object;
				return new JObject { ["instanceID"] = Object.IsAlive(uo) ? uo.GetInstanceID() : 0 };
			}
			Type element = ElementType(type);
			if (element != null)
			{
				JArray a = new JArray();
				if (value != null)
					foreach (object e in (IEnumerable)value) a.Add(WriteValue(e, element, depth + 1));
				return a;
			}
			if (depth > MaxDepth) return new JObject();
			if (value == null) value = SerializationRules.NewInstance(type);
			return WriteObject(value, type, depth);
		}

		static Type ElementType(Type type)
		{
			if (type.IsArray) return type.GetElementType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return type.GetGenericArguments()[0];
			return null;
		}

		static object ReadObject(JObject json, Type t, object target, int depth)
		{
			foreach (FieldInfo f in Fields(t))
			{
				JToken token = json[f.Name];
				if (token == null)
					foreach (object a in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false))
					{
						token = json[((Serialization.FormerlySerializedAsAttribute)a).oldName];
						if (token != null) break;
					}
				if (token == null) continue;
				object current = f.GetValue(target);
				object read;
				if (TryRead(token, f.FieldType, current, depth + 1, out read)) f.SetValue(target, read);
			}
			ISerializationCallbackReceiver cb = target as ISerializationCallbackReceiver;
			if (cb != null) cb.OnAfterDeserialize();
			return target;
		}

		static bool TryRead(JToken token, Type type, object current, int depth, out object value)
		{
			value = current;
			try
			{
				if (type == typeof(string))
				{
					if (token.Type == JTokenType.String) { value = (string)token; return true; }
					if (token.Type == JTokenType.Null) { value = ""; return true; }
					return false;
				}
				if (type.IsEnum)
				{
					if (token.Type != JTokenType.Integer && token.Type != JTokenType.Float) return false;
					value = Enum.ToObject(type, Convert.ToInt64((double)token));
					return true;
				}
				if (type == typeof(bool))
				{
					if (token.Type == JTokenType.Boolean) { value = (bool)token; return true; }
					if (token.Type == JTokenType.Integer) { value = (long)token != 0; return true; }
					return false;
				}
				if (type.IsPrimitive)
				{
					if (token.Type != JTokenType.Integer && token.Type != JTokenType.Float) return false;
					if (type == typeof(float) || type == typeof(double)) value = Convert.ChangeType((double)token, type);
					else value = Convert.ChangeType(token.Type == JTokenType.Integer ? (object)(long)token : Math.Truncate((double)token), type);
					return true;
				}
				if (typeof(Object).IsAssignableFrom(type)) return false;
				Type element = ElementType(type);
				if (element != null)
				{
					JArray a = token as JArray;
					if (a == null) return false;
					List<object> items = new List<object>();
					foreach (JToken e in a)
					{
						object item;
						if (!TryRead(e, element, DefaultOf(element), depth + 1, out item)) item = DefaultOf(element);
						items.Add(item);
					}
					if (type.IsArray)
					{
						Array arr = Array.CreateInstance(element, items.Count);
						for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
						value = arr;
					}
					else
					{
						IList list = (IList)Activator.CreateInstance(type);
						foreach (object item in items) list.Add(item);
						value = list;
					}
					return true;
				}
				JObject o = token as JObject;
				if (o == null || depth > MaxDepth) return false;
				object target = current ?? SerializationRules.NewInstance(type);
				value = ReadObject(o, type, target, depth);
				return true;
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
			{
				return false;
			}
		}

		static object DefaultOf(Type t)
		{
			if (t == typeof(string)) return "";
			if (t.IsValueType) return Activator.CreateInstance(t);
			if (typeof(Object).IsAssignableFrom(t)) return null;
			if (ElementType(t) != null) return null;
			return null;
		}
	}
}
