/*
 * Reads and writes properties by name through reflection. Each setter converts its float, int or
 * string argument to the property's declared type with Convert.ChangeType before assigning it.
 */
using System;
using System.Reflection;

namespace Assets.Scripts.Utils
{
    public class ReflectionUtil
    {
        public static object GetPropValue(object src, string propName)
        {
            // GetProperty returns null for an unknown name, so a wrong name throws
            // NullReferenceException here.
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }

        public static void SetPropValue(object dst, string propname, float value)
        {
            PropertyInfo property = dst.GetType().GetProperty(propname);
            // Conversion rounds rather than truncates: 2.7f written to an int property stores 3.
            property.SetValue(dst, Convert.ChangeType(value, property.PropertyType), null);
        }

        public static void SetPropValue(object dst, string propname, int value)
        {
            PropertyInfo property = dst.GetType().GetProperty(propname);
            property.SetValue(dst, Convert.ChangeType(value, property.PropertyType), null);
        }

        public static void SetPropValue(object dst, string propname, string value)
        {
            PropertyInfo property = dst.GetType().GetProperty(propname);
            property.SetValue(dst, Convert.ChangeType(value, property.PropertyType), null);
        }
    }
}
