// Stand-in for the Unity engine's Instantiate: copies a GameObject tree (or a lone object) the way the
// engine does. Each script is a fresh instance (constructor and field initialisers run) that receives
// the original's serialized fields (public or [SerializeField], deep-copied); state of the engine's own
// component types is copied field by field. References to objects inside the copied tree are remapped to
// their copies. The copies then wake (Awake/OnEnable) if active.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class SerializationRules
	{
		internal static readonly Assembly EngineAssembly = typeof(Object).Assembly;

		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static bool HasAttribute(MemberInfo m, string name)
		{
			foreach (object a in m.GetCustomAttributes(true))
				if (a.GetType().Name == name) return true;
			return false;
		}

		internal static bool IsSerializableClass(Type t)
		{
			return (t.Attributes & TypeAttributes.Serializable) != 0;
		}

		// Field that the engine's serializer writes: public or [SerializeField], not static/readonly/const,
		// not [NonSerialized], of a type it can write.
		internal static bool IsSerializedField(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
			if (!f.IsPublic && !HasAttribute(f, "SerializeField") && !HasAttribute(f, "SerializeReference")) return false;
			if (f.Name.Contains("<")) return HasAttribute(f, "SerializeField");
			return IsSerializableType(f.FieldType, true);
		}

		internal static bool IsSerializableType(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Delegate).IsAssignableFrom(t)) return false;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray)
				return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
			// A [SerializeReference] field of an interface or abstract type fails this test, so
			// Instantiate leaves it as the new script's constructor set it. Unity copies the
			// object such a field refers to, whatever its concrete type.
			if (t.IsInterface || t.IsAbstract && !t.IsSealed) return false;
			if (t.Assembly == EngineAssembly) return !t.IsGenericTypeDefinition;
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
			return IsSerializableClass(t);
		}

		internal static IEnumerable<FieldInfo> FieldsDownTo(Type type, Type stop)
		{
			for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Declared))
					if (!f.IsStatic) yield return f;
		}

		// As the engine's serializer leaves them on a new script: no serialized list, array, string or
		// [Serializable] class field is null (nested classes up to the serializer's depth limit).
		internal static void FillDefaults(object obj, int depth = 0)
		{
			if (depth > 7) return;
			for (Type t = obj.GetType(); t != null && t.Assembly != EngineAssembly && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					// A [SerializeReference] field that is null gets a new instance of its
					// declared type here, if that type passes IsSerializableType. Unity leaves
					// such a field null.
					if (!IsSerializedField(f) || f.FieldType.IsValueType || typeof(Object).IsAssignableFrom(f.FieldType) || f.GetValue(obj) != null) continue;
					object value;
					if (f.FieldType == typeof(string)) value = string.Empty;
					else if (f.FieldType.IsArray) value = Array.CreateInstance(f.FieldType.GetElementType(), 0);
					else value = NewInstance(f.FieldType);
					if (!f.FieldType.IsArray && f.FieldType != typeof(string) && !(value is IList)) FillDefaults(value, depth + 1);
					f.SetValue(obj, value);
				}
			}
		}

		internal static object NewInstance(Type t)
		{
			if (t.IsValueType) return Activator.CreateInstance(t);
			ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor != null) return ctor.Invoke(null);
			return RuntimeHelpers.GetUninitializedObject(t);
		}
	}

	internal static class Cloner
	{
		const int MaxDepth = 10;

		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp != null) go = comp.gameObject;
			if (go == null) return CloneLoose(original);

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject copy = CopyTree(go, map, pairs);
			copy.name = go.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> p in pairs)
				CopyComponentFields(p.Key, p.Value, map);

			Transform ct = copy.transform;
			Transform ot = go.transform;
			if (parent == null || worldSpace)
			{
				ct.position = ot.position;
				ct.rotation = ot.rotation;
				ct.localScale = ot.lossyScale;
			}
			if (parent != null) ct.SetParent(parent, worldSpace);
			if (position.HasValue) ct.position = position.Value;
			if (rotation.HasValue) ct.rotation = rotation.Value;
			if (copy.activeInHierarchy) copy.PropagateActive(true);

			if (comp != null)
			{
				Object mapped;
				return map.TryGetValue(comp, out mapped) ? mapped : null;
			}
			return copy;
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			Transform st = src.transform;
			Transform tcopy = st is RectTransform ? new RectTransform() : new Transform();
			GameObject copy = new GameObject(src.name, tcopy);
			copy.SetActiveSelfQuiet(src.activeSelf);
			copy.tag = src.tag;
			copy.layer = src.layer;
			copy.hideFlags = src.hideFlags;
			map[src] = copy;
			map[st] = tcopy;
			pairs.Add(new KeyValuePair<Component, Component>(st, tcopy));
			foreach (Component c in src.components)
			{
				if (c is Transform || !Object.IsAlive(c)) continue;
				Component cc = (Component)SerializationRules.NewInstance(c.GetType());
				cc.hideFlags = c.hideFlags;
				Behaviour b = c as Behaviour;
				if (b != null) ((Behaviour)cc).SetEnabledQuiet(b.enabled);
				copy.AttachCopiedComponent(cc);
				map[c] = cc;
				pairs.Add(new KeyValuePair<Component, Component>(c, cc));
			}
			foreach (Transform child in st.children)
			{
				GameObject childCopy = CopyTree(child.gameObject, map, pairs);
				childCopy.transform.parentTransform = tcopy;
				tcopy.children.Add(childCopy.transform);
			}
			return copy;
		}

		static void CopyComponentFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializationRules.FieldsDownTo(src.GetType(), typeof(Component)))
			{
				if (f.DeclaringType == typeof(MonoBehaviour) || f.DeclaringType == typeof(Behaviour)) continue;
				if (f.DeclaringType.Assembly == SerializationRules.EngineAssembly)
				{
					if (f.IsInitOnly && !f.FieldType.IsValueType && IsCollection(f.FieldType)) { FillCollection(f.GetValue(src), f.GetValue(dst), map); continue; }
					if (f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (f.DeclaringType == typeof(Transform) && (f.Name == "parentTransform")) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, 0, true));
				}
				else if (SerializationRules.IsSerializedField(f))
					f.SetValue(dst, CopyValue(f.GetValue(src), map, 0, false));
			}
		}

		static bool IsCollection(Type t)
		{
			return t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>));
		}

		static void FillCollection(object src, object dst, Dictionary<Object, Object> map)
		{
			if (src == null || dst == null) return;
			Type t = src.GetType();
			if (t.GetGenericArguments().Length > 0 && typeof(Transform).IsAssignableFrom(t.GetGenericArguments()[0])) return;
			if (src is IDictionary)
			{
				IDictionary sd = (IDictionary)src, dd = (IDictionary)dst;
				dd.Clear();
				foreach (DictionaryEntry e in sd) dd[CopyValue(e.Key, map, 1, true)] = CopyValue(e.Value, map, 1, true);
			}
			else if (src is IList)
			{
				IList sl = (IList)src, dl = (IList)dst;
				dl.Clear();
				foreach (object o in sl) dl.Add(CopyValue(o, map, 1, true));
			}
		}

		// Copies one value for the clone. engineMode: state of an engine type (all fields); otherwise the
		// engine serializer's rules (serialized fields of [Serializable] classes).
		static object CopyValue(object value, Dictionary<Object, Object> map, int depth, bool engineMode)
		{
			if (value == null) return null;
			if (value is Object uo)
			{
				Object mapped;
				return map.TryGetValue(uo, out mapped) ? mapped : value;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || value is Delegate || value is Type) return value;
			if (depth >= MaxDepth) return value;
			if (t.IsArray)
			{
				Array a = (Array)value;
				if (a.Rank != 1) return a.Clone();
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1, engineMode), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				if (typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0])) return Activator.CreateInstance(t);
				IList src = (IList)value;
				IList dst = (IList)Activator.CreateInstance(t);
				foreach (object o in src) dst.Add(CopyValue(o, map, depth + 1, engineMode));
				return dst;
			}
			if (value is IDictionary)
			{
				if (!engineMode) return value;
				IDictionary src = (IDictionary)value;
				IDictionary dst;
				try { dst = (IDictionary)Activator.CreateInstance(t); }
				catch (Exception) { return value; }
				foreach (DictionaryEntry e in src) dst[e.Key] = CopyValue(e.Value, map, depth + 1, true);
				return dst;
			}
			bool engineType = t.Assembly == SerializationRules.EngineAssembly;
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return value;
			if (t.IsValueType)
			{
				object boxed = memberwiseClone.Invoke(value, null);
				foreach (FieldInfo f in SerializationRules.FieldsDownTo(t, null))
				{
					object fv = f.GetValue(boxed);
					if (fv == null || fv.GetType().IsPrimitive || fv.GetType().IsEnum) continue;
					f.SetValue(boxed, CopyValue(fv, map, depth + 1, engineMode || engineType));
				}
				return boxed;
			}
			if (engineType)
			{
				object copy = memberwiseClone.Invoke(value, null);
				foreach (FieldInfo f in SerializationRules.FieldsDownTo(t, null))
				{
					if (f.IsInitOnly && !IsCollection(f.FieldType)) continue;
					object fv = f.GetValue(copy);
					if (fv == null || fv.GetType().IsPrimitive || fv.GetType().IsEnum || fv is string) continue;
					f.SetValue(copy, CopyValue(fv, map, depth + 1, true));
				}
				return copy;
			}
			if (!SerializationRules.IsSerializableClass(t)) return engineMode ? value : null;
			// Each serialized reference becomes its own new object. So two [SerializeReference]
			// fields that shared one object in the original point to two separate objects in the
			// clone. Unity keeps that sharing within the copied object.
			object obj = SerializationRules.NewInstance(t);
			foreach (FieldInfo f in SerializationRules.FieldsDownTo(t, null))
				if (SerializationRules.IsSerializedField(f))
					f.SetValue(obj, CopyValue(f.GetValue(value), map, depth + 1, false));
			return obj;
		}

		// Instantiate of a lone object (ScriptableObject, Material, Sprite...).
		static Object CloneLoose(Object original)
		{
			Object copy;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			ScriptableObject so = original as ScriptableObject;
			if (so != null)
			{
				copy = (Object)SerializationRules.NewInstance(original.GetType());
				map[original] = copy;
				foreach (FieldInfo f in SerializationRules.FieldsDownTo(original.GetType(), typeof(ScriptableObject)))
				{
					if (f.DeclaringType.Assembly == SerializationRules.EngineAssembly)
					{
						if (!f.IsInitOnly) f.SetValue(copy, CopyValue(f.GetValue(original), map, 0, true));
					}
					else if (SerializationRules.IsSerializedField(f))
						f.SetValue(copy, CopyValue(f.GetValue(original), map, 0, false));
				}
			}
			else
			{
				copy = original.ShallowCopy();
				copy.AssignNewIdentity();
				map[original] = copy;
				foreach (FieldInfo f in SerializationRules.FieldsDownTo(original.GetType(), typeof(Object)))
				{
					if (f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					object fv = f.GetValue(copy);
					if (fv == null || fv.GetType().IsPrimitive || fv.GetType().IsEnum || fv is string) continue;
					f.SetValue(copy, CopyValue(fv, map, 0, true));
				}
			}
			copy.name = original.name + "(Clone)";
			copy.hideFlags = original.hideFlags;
			if (so != null) ((ScriptableObject)copy).Wake();
			return copy;
		}
	}
}
