// Stand-in for the DI library's Zenject.Internal reflection helpers (library not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Zenject.Internal
{
    internal sealed class InjectableInfo
    {
        public InjectableInfo(Type type, bool optional)
        {
            Type = type;
            Optional = optional;
        }

        public Type Type { get; }
        public bool Optional { get; }
    }

    internal sealed class InjectTypeInfo
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, InjectTypeInfo> Cache = new Dictionary<Type, InjectTypeInfo>();

        public List<FieldInfo> Fields { get; } = new List<FieldInfo>();
        public List<PropertyInfo> Properties { get; } = new List<PropertyInfo>();
        public List<MethodInfo> Methods { get; } = new List<MethodInfo>();
        public ConstructorInfo Constructor { get; private set; }

        public static InjectTypeInfo Get(Type type)
        {
            lock (Cache)
            {
                if (!Cache.TryGetValue(type, out var info))
                {
                    info = Build(type);
                    Cache[type] = info;
                }
                return info;
            }
        }

        public static bool IsOptional(ICustomAttributeProvider member)
        {
            var attribute = member.GetCustomAttributes(typeof(InjectAttribute), true).Cast<InjectAttribute>().FirstOrDefault();
            return attribute != null && attribute.Optional;
        }

        public static InjectableInfo ForParameter(ParameterInfo parameter)
        {
            return new InjectableInfo(parameter.ParameterType, IsOptional(parameter) || parameter.HasDefaultValue);
        }

        private static InjectTypeInfo Build(Type type)
        {
            var info = new InjectTypeInfo();
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            foreach (var t in chain)
            {
                info.Fields.AddRange(t.GetFields(Members).Where(f => f.IsDefined(typeof(InjectAttribute), true)));
                info.Properties.AddRange(t.GetProperties(Members).Where(p => p.IsDefined(typeof(InjectAttribute), true)));
                info.Methods.AddRange(t.GetMethods(Members).Where(m => m.IsDefined(typeof(InjectAttribute), true)));
            }
            if (!type.IsAbstract && !type.IsInterface)
            {
                var constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                info.Constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), true))
                    ?? constructors.Where(c => c.IsPublic).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                    ?? constructors.FirstOrDefault(c => c.GetParameters().Length == 0);
            }
            return info;
        }
    }

    public static class InjectedObjects
    {
        private static readonly ConditionalWeakTable<object, object> Marks = new ConditionalWeakTable<object, object>();

        public static bool IsInjected(object obj)
        {
            return obj == null || obj.GetType().IsValueType || Marks.TryGetValue(obj, out _);
        }

        public static void Mark(object obj)
        {
            if (obj != null && !obj.GetType().IsValueType && !Marks.TryGetValue(obj, out _))
            {
                Marks.Add(obj, null);
            }
        }
    }
}
