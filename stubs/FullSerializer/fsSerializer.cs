// Stand-in for the FullSerializer plug-in (FullSerializer.fsSerializer): reflection (de)serialization
// between objects and fsData trees, with the plug-in's default rules:
// - objects: public fields, public auto-properties with a setter, and non-public fields marked
//   [UnityEngine.SerializeField]; [NonSerialized] fields, delegates, statics and indexers are left out.
//   Deserializing fills the given instance, so members missing from the data keep their values;
//   objects without a parameterless constructor are created uninitialized.
// - enums as their names (numbers are accepted too), DateTime as round-trip ("o") text, floats
//   through decimal so 0.1f prints as 0.1, chars as one-letter strings, Nullable<T> as T or null.
// - arrays (one dimension), lists and other ICollection<T>: JSON lists; deserializing replaces
//   the content of an existing collection.
// - dictionaries: a JSON object when every key serializes to a string (string and enum keys),
//   else a list of {"Key": ..., "Value": ...}; deserializing replaces the content.
// - "$type" (the runtime type's full name) when the runtime type differs from the declared one,
//   with "$content" holding a value that is not a JSON object; "$id"/"$ref" when the same object
//   is reached twice (shared references and cycles survive a round trip).
// - engine objects (UnityEngine.Object) are references, not data: they serialize as null.
// Converters added with AddConverter take over the types they process; processors added with
// AddProcessor run around each value of their types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FullSerializer
{
	/// <summary>
	/// Each class object of the plain-object kind serialized without a converter takes the number
	/// of such objects seen so far as its id (root 0, first nested one 1), and meeting it again
	/// writes a "$ref" instead. The reference tables reset only when a public Try call starts at
	/// depth zero, so converters calling back through Serializer share them. When the outermost
	/// serialize ends, each definition some "$ref" named gets its "$id" put first. On reading, an
	/// object is registered under its "$id" before its members are read, so a later "$ref", even
	/// from its own members, resolves.
	/// </summary>
	public class fsSerializer
	{
		private const string KeyType = "$type";
		private const string KeyContent = "$content";
		private const string KeyId = "$id";
		private const string KeyRef = "$ref";

		private readonly List<fsBaseConverter> _converters = new List<fsBaseConverter>();
		private readonly List<fsObjectProcessor> _processors = new List<fsObjectProcessor>();

		// Reference tracking for one top-level call.
		private int _serializeDepth;
		private readonly Dictionary<object, int> _serializedIds = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
		private readonly Dictionary<int, fsData> _definitions = new Dictionary<int, fsData>();
		private readonly HashSet<int> _referencedIds = new HashSet<int>();
		private int _deserializeDepth;
		private readonly Dictionary<string, object> _deserializedRefs = new Dictionary<string, object>(StringComparer.Ordinal);

		private static readonly Dictionary<Type, List<Member>> _membersCache = new Dictionary<Type, List<Member>>();
		private static readonly Dictionary<string, Type> _typeCache = new Dictionary<string, Type>(StringComparer.Ordinal);

		// A later converter wins over an earlier one for the same type.
		public void AddConverter(fsBaseConverter converter)
		{
			converter.Serializer = this;
			_converters.Insert(0, converter);
		}

		public void AddProcessor(fsObjectProcessor processor)
		{
			_processors.Insert(0, processor);
		}

		public fsResult TrySerialize<T>(T instance, out fsData data)
		{
			return TrySerialize(typeof(T), instance, out data);
		}

		public fsResult TryDeserialize<T>(fsData data, ref T instance)
		{
			object boxed = instance;
			fsResult result = TryDeserialize(data, typeof(T), ref boxed);
			if (result.Succeeded)
			{
				instance = boxed == null ? default(T) : (T)boxed;
			}
			return result;
		}

		public fsResult TrySerialize(Type storageType, object instance, out fsData data)
		{
			if (_serializeDepth == 0)
			{
				_serializedIds.Clear();
				_definitions.Clear();
				_referencedIds.Clear();
			}
			_serializeDepth++;
			try
			{
				return Serialize(storageType, instance, out data);
			}
			finally
			{
				_serializeDepth--;
				if (_serializeDepth == 0)
				{
					foreach (int id in _referencedIds)
					{
						PutFirst(_definitions[id].AsDictionary, KeyId, new fsData(id.ToString(CultureInfo.InvariantCulture)));
					}
				}
			}
		}

		public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
		{
			if (_deserializeDepth == 0)
			{
				_deserializedRefs.Clear();
			}
			_deserializeDepth++;
			try
			{
				return Deserialize(data, storageType, ref result);
			}
			finally
			{
				_deserializeDepth--;
			}
		}

		// ---- serialization ----

		private fsResult Serialize(Type storageType, object instance, out fsData data)
		{
			if (instance == null || IsEngineObject(instance.GetType()))
			{
				data = fsData.Null;
				return fsResult.Success;
			}

			Type instanceType = instance.GetType();
			foreach (fsObjectProcessor processor in GetProcessors(instanceType))
			{
				processor.OnBeforeSerialize(storageType, instance);
			}

			fsBaseConverter converter = GetConverter(instanceType);
			bool tracked = converter == null && !instanceType.IsValueType && GetKind(instanceType) == Kind.Object;
			int id = 0;
			if (tracked)
			{
				if (_serializedIds.TryGetValue(instance, out id))
				{
					_referencedIds.Add(id);
					data = fsData.CreateDictionary();
					data.AsDictionary[KeyRef] = new fsData(id.ToString(CultureInfo.InvariantCulture));
					return fsResult.Success;
				}
				id = _serializedIds.Count;
				_serializedIds[instance] = id;
			}

			fsResult result = converter != null ? converter.TrySerialize(instance, out data, storageType) : SerializeBuiltIn(instanceType, instance, out data);
			if (data == null)
			{
				data = fsData.Null;
			}
			if (tracked && data.IsDictionary)
			{
				_definitions[id] = data;
			}

			Type declared = Nullable.GetUnderlyingType(storageType) ?? storageType;
			if (declared != instanceType)
			{
				if (!data.IsDictionary)
				{
					fsData wrapper = fsData.CreateDictionary();
					wrapper.AsDictionary[KeyContent] = data;
					data = wrapper;
				}
				PutFirst(data.AsDictionary, KeyType, new fsData(instanceType.FullName));
			}

			foreach (fsObjectProcessor processor in GetProcessors(instanceType))
			{
				processor.OnAfterSerialize(storageType, instance, ref data);
			}
			return result;
		}

		private fsResult SerializeBuiltIn(Type type, object instance, out fsData data)
		{
			data = fsData.Null;
			switch (GetKind(type))
			{
				case Kind.Data:
					data = (fsData)instance;
					return fsResult.Success;
				case Kind.Bool:
					data = new fsData((bool)instance);
					return fsResult.Success;
				case Kind.String:
					data = new fsData((string)instance);
					return fsResult.Success;
				case Kind.Char:
					data = new fsData(((char)instance).ToString());
					return fsResult.Success;
				case Kind.Integer:
					if (instance is ulong && (ulong)instance > long.MaxValue)
					{
						data = new fsData((double)(ulong)instance);
					}
					else
					{
						data = new fsData(Convert.ToInt64(instance, CultureInfo.InvariantCulture));
					}
					return fsResult.Success;
				case Kind.Float:
					data = new fsData(FloatToDouble((float)instance));
					return fsResult.Success;
				case Kind.Double:
					data = new fsData(Convert.ToDouble(instance, CultureInfo.InvariantCulture));
					return fsResult.Success;
				case Kind.Enum:
					data = new fsData(instance.ToString());
					return fsResult.Success;
				case Kind.DateTime:
					data = new fsData(((DateTime)instance).ToString("o", CultureInfo.InvariantCulture));
					return fsResult.Success;
				case Kind.Array:
					return SerializeCollection(type.GetElementType(), (IEnumerable)instance, out data);
				case Kind.Collection:
					return SerializeCollection(GetElementType(type), (IEnumerable)instance, out data);
				case Kind.Dictionary:
					return SerializeDictionary(type, (IDictionary)instance, out data);
				case Kind.Object:
					return SerializeObject(type, instance, out data);
				default:
					return fsResult.Fail("Cannot serialize values of type " + type.FullName);
			}
		}

		// Through decimal, so the float's shortest text survives: 0.1f gives 0.1, not 0.100000001490116.
		private static double FloatToDouble(float value)
		{
			if (float.IsNaN(value) || float.IsInfinity(value) || Math.Abs(value) > 7.9e27f)
			{
				return value;
			}
			return (double)(decimal)value;
		}

		private fsResult SerializeCollection(Type elementType, IEnumerable items, out fsData data)
		{
			fsResult result = fsResult.Success;
			var list = new List<fsData>();
			foreach (object item in items)
			{
				fsData itemData;
				result = result.Merge(Serialize(elementType, item, out itemData));
				list.Add(itemData);
			}
			data = new fsData(list);
			return result;
		}

		private fsResult SerializeDictionary(Type type, IDictionary dictionary, out fsData data)
		{
			Type keyType, valueType;
			GetKeyValueTypes(type, out keyType, out valueType);
			fsResult result = fsResult.Success;
			var keys = new List<fsData>();
			var values = new List<fsData>();
			bool allStringKeys = true;
			foreach (DictionaryEntry entry in dictionary)
			{
				fsData keyData, valueData;
				result = result.Merge(Serialize(keyType, entry.Key, out keyData));
				result = result.Merge(Serialize(valueType, entry.Value, out valueData));
				allStringKeys &= keyData.IsString;
				keys.Add(keyData);
				values.Add(valueData);
			}

			if (allStringKeys)
			{
				data = fsData.CreateDictionary();
				for (int i = 0; i < keys.Count; i++)
				{
					data.AsDictionary[keys[i].AsString] = values[i];
				}
			}
			else
			{
				var list = new List<fsData>();
				for (int i = 0; i < keys.Count; i++)
				{
					fsData pair = fsData.CreateDictionary();
					pair.AsDictionary["Key"] = keys[i];
					pair.AsDictionary["Value"] = values[i];
					list.Add(pair);
				}
				data = new fsData(list);
			}
			return result;
		}

		private fsResult SerializeObject(Type type, object instance, out fsData data)
		{
			fsResult result = fsResult.Success;
			data = fsData.CreateDictionary();
			foreach (Member member in GetMembers(type))
			{
				fsData memberData;
				fsResult memberResult = Serialize(member.Type, member.GetValue(instance), out memberData);
				result = result.Merge(memberResult);
				if (memberResult.Failed)
				{
					continue;
				}
				data.AsDictionary[member.Name] = memberData;
			}
			return result;
		}

		// ---- deserialization ----

		private fsResult Deserialize(fsData data, Type storageType, ref object result)
		{
			if (data == null)
			{
				data = fsData.Null;
			}
			foreach (fsObjectProcessor processor in GetProcessors(storageType))
			{
				processor.OnBeforeDeserialize(storageType, ref data);
			}

			if (data.IsNull)
			{
				result = storageType.IsValueType && Nullable.GetUnderlyingType(storageType) == null ? Activator.CreateInstance(storageType) : null;
				return fsResult.Success;
			}

			fsResult messages = fsResult.Success;
			Type objectType = Nullable.GetUnderlyingType(storageType) ?? storageType;
			string id = null;
			bool typed = false;
			if (data.IsDictionary)
			{
				Dictionary<string, fsData> dict = data.AsDictionary;
				fsData value;
				if (dict.TryGetValue(KeyRef, out value) && value.IsString)
				{
					object target;
					if (!_deserializedRefs.TryGetValue(value.AsString, out target))
					{
						return fsResult.Fail("No object with \"$id\" " + value.AsString + " precedes its \"$ref\"");
					}
					result = target;
					return fsResult.Success;
				}
				if (dict.TryGetValue(KeyId, out value) && value.IsString)
				{
					id = value.AsString;
				}
				if (dict.TryGetValue(KeyType, out value) && value.IsString)
				{
					Type named = FindType(value.AsString);
					if (named == null)
					{
						messages = messages.Merge(fsResult.Warn("Unable to find type " + value.AsString + "; using " + objectType.FullName));
					}
					else if (!objectType.IsAssignableFrom(named))
					{
						messages = messages.Merge(fsResult.Warn("Type " + value.AsString + " is not a " + objectType.FullName + "; using the latter"));
					}
					else
					{
						objectType = named;
						typed = true;
					}
				}
				if (dict.TryGetValue(KeyContent, out value))
				{
					data = value;
				}
			}

			if (objectType == typeof(object) && !typed)
			{
				result = ToPlainObject(data);
				return messages;
			}

			fsBaseConverter converter = GetConverter(objectType);
			fsResult outcome;
			if (converter != null)
			{
				if (result == null || result.GetType() != objectType)
				{
					result = converter.CreateInstance(data, objectType);
				}
				if (id != null && result != null)
				{
					_deserializedRefs[id] = result;
				}
				outcome = converter.TryDeserialize(data, ref result, objectType);
			}
			else
			{
				outcome = DeserializeBuiltIn(data, objectType, ref result, id);
			}

			foreach (fsObjectProcessor processor in GetProcessors(objectType))
			{
				processor.OnAfterDeserialize(storageType, result);
			}
			return messages.Merge(outcome);
		}

		private fsResult DeserializeBuiltIn(fsData data, Type type, ref object result, string id)
		{
			try
			{
				switch (GetKind(type))
				{
					case Kind.EngineObject:
						// An engine object cannot be made from data; a reference held already stays.
						return fsResult.Success;
					case Kind.Data:
						result = data;
						return fsResult.Success;
					case Kind.Bool:
						if (!data.IsBool)
						{
							return ExpectedType(data, type);
						}
						result = data.AsBool;
						return fsResult.Success;
					case Kind.String:
						if (!data.IsString)
						{
							return ExpectedType(data, type);
						}
						result = data.AsString;
						return fsResult.Success;
					case Kind.Char:
						if (!data.IsString || data.AsString.Length != 1)
						{
							return ExpectedType(data, type);
						}
						result = data.AsString[0];
						return fsResult.Success;
					case Kind.Integer:
					case Kind.Float:
					case Kind.Double:
						if (data.IsInt64)
						{
							result = Convert.ChangeType(data.AsInt64, type, CultureInfo.InvariantCulture);
						}
						else if (data.IsDouble)
						{
							result = Convert.ChangeType(data.AsDouble, type, CultureInfo.InvariantCulture);
						}
						else
						{
							return ExpectedType(data, type);
						}
						return fsResult.Success;
					case Kind.Enum:
						if (data.IsString)
						{
							result = Enum.Parse(type, data.AsString.Replace('|', ','));
						}
						else if (data.IsInt64)
						{
							result = Enum.ToObject(type, data.AsInt64);
						}
						else
						{
							return ExpectedType(data, type);
						}
						return fsResult.Success;
					case Kind.DateTime:
						if (!data.IsString)
						{
							return ExpectedType(data, type);
						}
						result = DateTime.Parse(data.AsString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
						return fsResult.Success;
					case Kind.Array:
						return DeserializeArray(data, type, ref result);
					case Kind.Collection:
						return DeserializeCollection(data, type, ref result);
					case Kind.Dictionary:
						return DeserializeDictionary(data, type, ref result);
					case Kind.Object:
						return DeserializeObject(data, type, ref result, id);
					default:
						return fsResult.Fail("Cannot deserialize values of type " + type.FullName);
				}
			}
			catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
			{
				return fsResult.Fail("Cannot read " + data + " as " + type.FullName + ": " + e.Message);
			}
		}

		private static fsResult ExpectedType(fsData data, Type type)
		{
			return fsResult.Fail("Cannot read " + data + " as " + type.FullName);
		}

		private fsResult DeserializeArray(fsData data, Type type, ref object result)
		{
			if (!data.IsList)
			{
				return ExpectedType(data, type);
			}
			Type elementType = type.GetElementType();
			List<fsData> items = data.AsList;
			Array array = Array.CreateInstance(elementType, items.Count);
			fsResult outcome = fsResult.Success;
			for (int i = 0; i < items.Count; i++)
			{
				object item = null;
				fsResult itemResult = Deserialize(items[i], elementType, ref item);
				outcome = outcome.Merge(itemResult);
				if (itemResult.Succeeded)
				{
					array.SetValue(item, i);
				}
			}
			result = array;
			return outcome;
		}

		private fsResult DeserializeCollection(fsData data, Type type, ref object result)
		{
			if (!data.IsList)
			{
				return ExpectedType(data, type);
			}
			if (result == null || !type.IsInstanceOfType(result))
			{
				result = CreateDefaultInstance(type);
				if (result == null)
				{
					return fsResult.Fail("Cannot create an instance of " + type.FullName);
				}
			}
			Type elementType = GetElementType(type);
			var list = result as IList;
			MethodInfo add = null;
			if (list != null)
			{
				list.Clear();
			}
			else
			{
				Type collection = typeof(ICollection<>).MakeGenericType(elementType);
				collection.GetMethod("Clear").Invoke(result, null);
				add = collection.GetMethod("Add");
			}

			fsResult outcome = fsResult.Success;
			foreach (fsData itemData in data.AsList)
			{
				object item = null;
				fsResult itemResult = Deserialize(itemData, elementType, ref item);
				outcome = outcome.Merge(itemResult);
				if (itemResult.Failed)
				{
					continue;
				}
				if (list != null)
				{
					list.Add(item);
				}
				else
				{
					add.Invoke(result, new object[] { item });
				}
			}
			return outcome;
		}

		private fsResult DeserializeDictionary(fsData data, Type type, ref object result)
		{
			if (!data.IsList && !data.IsDictionary)
			{
				return ExpectedType(data, type);
			}
			if (result == null || !type.IsInstanceOfType(result))
			{
				result = CreateDefaultInstance(type);
				if (result == null)
				{
					return fsResult.Fail("Cannot create an instance of " + type.FullName);
				}
			}
			Type keyType, valueType;
			GetKeyValueTypes(type, out keyType, out valueType);
			var dictionary = (IDictionary)result;
			dictionary.Clear();

			var pairs = new List<KeyValuePair<fsData, fsData>>();
			if (data.IsDictionary)
			{
				foreach (KeyValuePair<string, fsData> entry in data.AsDictionary)
				{
					if (!entry.Key.StartsWith("$", StringComparison.Ordinal))
					{
						pairs.Add(new KeyValuePair<fsData, fsData>(new fsData(entry.Key), entry.Value));
					}
				}
			}
			else
			{
				foreach (fsData entry in data.AsList)
				{
					fsData key, value;
					if (!entry.IsDictionary || !entry.AsDictionary.TryGetValue("Key", out key) || !entry.AsDictionary.TryGetValue("Value", out value))
					{
						return fsResult.Fail("Expected {\"Key\": ..., \"Value\": ...} in " + type.FullName + ", got " + entry);
					}
					pairs.Add(new KeyValuePair<fsData, fsData>(key, value));
				}
			}

			fsResult outcome = fsResult.Success;
			foreach (KeyValuePair<fsData, fsData> pair in pairs)
			{
				object key = null, value = null;
				fsResult keyResult = Deserialize(pair.Key, keyType, ref key);
				fsResult valueResult = Deserialize(pair.Value, valueType, ref value);
				outcome = outcome.Merge(keyResult).Merge(valueResult);
				if (keyResult.Failed || valueResult.Failed || key == null)
				{
					continue;
				}
				dictionary[key] = value;
			}
			return outcome;
		}

		private fsResult DeserializeObject(fsData data, Type type, ref object result, string id)
		{
			if (!data.IsDictionary)
			{
				return ExpectedType(data, type);
			}
			if (result == null || result.GetType() != type)
			{
				result = CreateDefaultInstance(type);
				if (result == null)
				{
					return fsResult.Fail("Cannot create an instance of " + type.FullName);
				}
			}
			if (id != null)
			{
				_deserializedRefs[id] = result;
			}

			fsResult outcome = fsResult.Success;
			Dictionary<string, fsData> dict = data.AsDictionary;
			foreach (Member member in GetMembers(type))
			{
				fsData memberData;
				if (!dict.TryGetValue(member.Name, out memberData))
				{
					continue;
				}
				object value = member.GetValue(result);
				fsResult memberResult = Deserialize(memberData, member.Type, ref value);
				outcome = outcome.Merge(memberResult);
				if (memberResult.Failed)
				{
					continue;
				}
				member.SetValue(result, value);
			}
			return outcome;
		}

		// A value declared as object, with no "$type": the JSON's own kinds.
		private static object ToPlainObject(fsData data)
		{
			if (data.IsNull)
			{
				return null;
			}
			if (data.IsBool)
			{
				return data.AsBool;
			}
			if (data.IsInt64)
			{
				return data.AsInt64;
			}
			if (data.IsDouble)
			{
				return data.AsDouble;
			}
			if (data.IsString)
			{
				return data.AsString;
			}
			if (data.IsList)
			{
				return data.AsList.ConvertAll(ToPlainObject);
			}
			var dict = new Dictionary<string, object>();
			foreach (KeyValuePair<string, fsData> entry in data.AsDictionary)
			{
				dict[entry.Key] = ToPlainObject(entry.Value);
			}
			return dict;
		}

		// ---- types ----

		private enum Kind
		{
			None,
			EngineObject,
			Data,
			Bool,
			String,
			Char,
			Integer,
			Float,
			Double,
			Enum,
			DateTime,
			Array,
			Collection,
			Dictionary,
			Object
		}

		private static Kind GetKind(Type type)
		{
			if (IsEngineObject(type))
			{
				return Kind.EngineObject;
			}
			if (type == typeof(fsData))
			{
				return Kind.Data;
			}
			if (type.IsEnum)
			{
				return Kind.Enum;
			}
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean:
					return Kind.Bool;
				case TypeCode.String:
					return Kind.String;
				case TypeCode.Char:
					return Kind.Char;
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
					return Kind.Integer;
				case TypeCode.Single:
					return Kind.Float;
				case TypeCode.Double:
				case TypeCode.Decimal:
					return Kind.Double;
				case TypeCode.DateTime:
					return Kind.DateTime;
			}
			if (type.IsArray)
			{
				return type.GetArrayRank() == 1 ? Kind.Array : Kind.None;
			}
			if (typeof(Delegate).IsAssignableFrom(type) || type.IsPointer || type == typeof(IntPtr))
			{
				return Kind.None;
			}
			if (IsDictionaryType(type))
			{
				return Kind.Dictionary;
			}
			if (typeof(IList).IsAssignableFrom(type) || FindGenericInterface(type, typeof(ICollection<>)) != null)
			{
				return Kind.Collection;
			}
			return Kind.Object;
		}

		private static bool IsEngineObject(Type type)
		{
			return typeof(UnityEngine.Object).IsAssignableFrom(type);
		}

		private static bool IsDictionaryType(Type type)
		{
			return typeof(IDictionary).IsAssignableFrom(type) || (type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>));
		}

		private static Type FindGenericInterface(Type type, Type definition)
		{
			if (type.IsGenericType && type.GetGenericTypeDefinition() == definition)
			{
				return type;
			}
			foreach (Type candidate in type.GetInterfaces())
			{
				if (candidate.IsGenericType && candidate.GetGenericTypeDefinition() == definition)
				{
					return candidate;
				}
			}
			return null;
		}

		private static Type GetElementType(Type type)
		{
			Type collection = FindGenericInterface(type, typeof(ICollection<>)) ?? FindGenericInterface(type, typeof(IEnumerable<>));
			return collection != null ? collection.GetGenericArguments()[0] : typeof(object);
		}

		private static void GetKeyValueTypes(Type type, out Type keyType, out Type valueType)
		{
			Type dictionary = FindGenericInterface(type, typeof(IDictionary<,>));
			if (dictionary == null)
			{
				keyType = typeof(object);
				valueType = typeof(object);
				return;
			}
			Type[] arguments = dictionary.GetGenericArguments();
			keyType = arguments[0];
			valueType = arguments[1];
		}

		// The plug-in names types by their full name; the first loaded assembly that knows it wins.
		private static Type FindType(string name)
		{
			lock (_typeCache)
			{
				Type type;
				if (_typeCache.TryGetValue(name, out type))
				{
					return type;
				}
				type = Type.GetType(name);
				if (type == null)
				{
					foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
					{
						type = assembly.GetType(name);
						if (type != null)
						{
							break;
						}
					}
				}
				if (type != null)
				{
					_typeCache[name] = type;
				}
				return type;
			}
		}

		internal static object CreateDefaultInstance(Type type)
		{
			if (type.IsArray)
			{
				return Array.CreateInstance(type.GetElementType(), 0);
			}
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			if (type.IsInterface && type.IsGenericType)
			{
				Type definition = type.GetGenericTypeDefinition();
				Type[] arguments = type.GetGenericArguments();
				if (definition == typeof(IDictionary<,>))
				{
					return Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(arguments));
				}
				if (definition == typeof(IList<>) || definition == typeof(ICollection<>) || definition == typeof(IEnumerable<>))
				{
					return Activator.CreateInstance(typeof(List<>).MakeGenericType(arguments));
				}
			}
			if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
			{
				return null;
			}
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (constructor != null)
			{
				return constructor.Invoke(null);
			}
			return RuntimeHelpers.GetUninitializedObject(type);
		}

		private fsBaseConverter GetConverter(Type type)
		{
			foreach (fsBaseConverter converter in _converters)
			{
				if (converter.CanProcess(type))
				{
					return converter;
				}
			}
			return null;
		}

		private List<fsObjectProcessor> GetProcessors(Type type)
		{
			if (_processors.Count == 0)
			{
				return _processors;
			}
			return _processors.FindAll(p => p.CanProcess(type));
		}

		private static void PutFirst(Dictionary<string, fsData> dict, string key, fsData value)
		{
			var rest = new List<KeyValuePair<string, fsData>>(dict);
			dict.Clear();
			dict[key] = value;
			foreach (KeyValuePair<string, fsData> entry in rest)
			{
				if (entry.Key != key)
				{
					dict[entry.Key] = entry.Value;
				}
			}
		}

		// ---- members ----

		private sealed class Member
		{
			public string Name;
			public Type Type;
			public FieldInfo Field;
			public PropertyInfo Property;

			public object GetValue(object instance)
			{
				return Field != null ? Field.GetValue(instance) : Property.GetValue(instance);
			}

			public void SetValue(object instance, object value)
			{
				if (Field != null)
				{
					Field.SetValue(instance, value);
				}
				else
				{
					Property.SetValue(instance, value);
				}
			}
		}

		// Base class members first; a member hidden by a derived one of the same name is left out.
		private static List<Member> GetMembers(Type type)
		{
			lock (_membersCache)
			{
				List<Member> members;
				if (_membersCache.TryGetValue(type, out members))
				{
					return members;
				}

				var chain = new List<Type>();
				for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				{
					chain.Insert(0, t);
				}

				var byName = new Dictionary<string, Member>(StringComparer.Ordinal);
				var order = new List<string>();
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				foreach (Type t in chain)
				{
					foreach (FieldInfo field in t.GetFields(flags))
					{
						if (field.Name.Contains("<") || Attribute.IsDefined(field, typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(field.FieldType) || (!field.IsPublic && !HasSerializeAttribute(field)))
						{
							continue;
						}
						Add(byName, order, new Member { Name = field.Name, Type = field.FieldType, Field = field });
					}
					foreach (PropertyInfo property in t.GetProperties(flags))
					{
						if (CanSerializeProperty(t, property))
						{
							Add(byName, order, new Member { Name = property.Name, Type = property.PropertyType, Property = property });
						}
					}
				}

				members = new List<Member>();
				foreach (string name in order)
				{
					members.Add(byName[name]);
				}
				_membersCache[type] = members;
				return members;
			}
		}

		private static void Add(Dictionary<string, Member> byName, List<string> order, Member member)
		{
			if (!byName.ContainsKey(member.Name))
			{
				order.Add(member.Name);
			}
			byName[member.Name] = member;
		}

		private static bool CanSerializeProperty(Type declaringType, PropertyInfo property)
		{
			MethodInfo getter = property.GetGetMethod(true);
			MethodInfo setter = property.GetSetMethod(true);
			if (getter == null || setter == null || getter.IsStatic || property.GetIndexParameters().Length > 0 || typeof(Delegate).IsAssignableFrom(property.PropertyType))
			{
				return false;
			}
			if (HasSerializeAttribute(property))
			{
				return true;
			}
			bool isAuto = declaringType.GetField("<" + property.Name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) != null;
			return getter.IsPublic && isAuto;
		}

		// The engine's [SerializeField], found by name so the plug-in needs nothing more of the engine.
		private static bool HasSerializeAttribute(MemberInfo member)
		{
			foreach (object attribute in member.GetCustomAttributes(true))
			{
				if (attribute.GetType().FullName == "UnityEngine.SerializeField")
				{
					return true;
				}
			}
			return false;
		}
	}
}
