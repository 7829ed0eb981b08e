// Stand-in for the engine's serialization: Instantiate's deep copy of serialized fields and the defaults of new objects (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        private static readonly Dictionary<Type, FieldInfo[]> _cache = new Dictionary<Type, FieldInfo[]>();
        internal static readonly Assembly StubAssembly = typeof(Object).Assembly;

        internal static FieldInfo[] Of(Type type)
        {
            if (_cache.TryGetValue(type, out var fields))
            {
                return fields;
            }
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    var stub = t.Assembly == StubAssembly;
                    if (stub || !field.IsInitOnly && (field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
                    {
                        list.Add(field);
                    }
                }
            }
            fields = list.ToArray();
            _cache[type] = fields;
            return fields;
        }

        internal static bool IsSerializableClass(Type type) =>
            type.IsClass && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && type != typeof(string) &&
            type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type);
    }

    internal static class SerializedDefaults
    {
        internal static void Fill(object target) => Fill(target, 0);

        private static void Fill(object target, int depth)
        {
            if (depth > 7)
            {
                return;
            }
            foreach (var field in SerializedFields.Of(target.GetType()))
            {
                if (field.DeclaringType.Assembly == SerializedFields.StubAssembly || field.GetValue(target) != null)
                {
                    continue;
                }
                var type = field.FieldType;
                if (type == typeof(string))
                {
                    field.SetValue(target, "");
                }
                else if (type.IsArray)
                {
                    field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    field.SetValue(target, Activator.CreateInstance(type));
                }
                else if (SerializedFields.IsSerializableClass(type) && type.GetConstructor(Type.EmptyTypes) != null && type != target.GetType())
                {
                    var value = Activator.CreateInstance(type);
                    Fill(value, depth + 1);
                    field.SetValue(target, value);
                }
            }
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original is null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo is null)
            {
                return CloneAsset(original);
            }
            EngineLoop.BeginDeferAwake();
            try
            {
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                var pairs = new List<(Component source, Component clone)>();
                var cloneGo = CreateTree(sourceGo, map, pairs);
                cloneGo.name = sourceGo.name + "(Clone)";
                foreach (var (source, clone) in pairs)
                {
                    CopyFields(source, clone, map, 0);
                }
                var cloneTransform = cloneGo.transform;
                if (!(parent is null))
                {
                    cloneTransform.SetParent(parent, false);
                }
                if (position.HasValue)
                {
                    cloneTransform.position = position.Value;
                    cloneTransform.rotation = rotation ?? Quaternion.identity;
                }
                else if (parent is null || worldSpace)
                {
                    // With a parent and worldSpace true, only the world position and rotation are
                    // taken from the source while the local scale stays the source's, unlike
                    // Unity, which also keeps the source's world scale.
                    cloneTransform.position = sourceGo.transform.position;
                    cloneTransform.rotation = sourceGo.transform.rotation;
                }
                return (Object)map[original];
            }
            finally
            {
                EngineLoop.EndDeferAwake();
            }
        }

        private static GameObject CreateTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var clone = new GameObject(source.name);
            clone._activeSelf = source._activeSelf;
            clone.layer = source.layer;
            clone.tag = source.tag;
            map[source] = clone;
            map[source.transform] = clone.transform;
            pairs.Add((source.transform, clone.transform));
            var added = new List<Component>();
            foreach (var component in source._components.Skip(1))
            {
                if (component._destroyed)
                {
                    continue;
                }
                var copy = clone.AddComponentInternal(component.GetType());
                map[component] = copy;
                pairs.Add((component, copy));
                added.Add(copy);
            }
            foreach (var child in source.transform._children)
            {
                var childClone = CreateTree(child.gameObject, map, pairs);
                childClone.transform._parent = clone.transform;
                clone.transform._children.Add(childClone.transform);
            }
            foreach (var copy in added)
            {
                EngineLoop.ComponentAdded(copy);
            }
            return clone;
        }

        private static Object CloneAsset(Object original)
        {
            var copy = (Object)New(original.GetType());
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
            CopyFields(original, copy, map, 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static object New(Type type) =>
            type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);

        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (var field in SerializedFields.Of(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), map, depth, field.DeclaringType.Assembly == SerializedFields.StubAssembly));
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth, bool stub)
        {
            switch (value)
            {
                case null:
                    return null;
                case string _:
                    return value;
                case Object obj:
                    return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case Array array:
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < array.Length; i++)
                    {
                        copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1, stub), i);
                    }
                    return copy;
                }
            }
            var type = value.GetType();
            if (type.IsValueType || depth > 10)
            {
                return value;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    copy.Add(CopyValue(item, map, depth + 1, stub));
                }
                return copy;
            }
            // A Dictionary field is copied entry by entry here, unlike Unity, which does not
            // serialize dictionaries and so leaves the clone's field as the clone's own
            // constructor set it.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    copy[CopyValue(entry.Key, map, depth + 1, stub)] = CopyValue(entry.Value, map, depth + 1, stub);
                }
                return copy;
            }
            if (SerializedFields.IsSerializableClass(type) || stub && type.Assembly == SerializedFields.StubAssembly && !(value is Delegate))
            {
                var copy = New(type);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            // An instance of a class without [Serializable] that is not a stub type is shared by
            // reference with the original here, unlike Unity, which does not serialize it, so the
            // clone's field keeps what its own construction gave.
            return value;
        }
    }
}
