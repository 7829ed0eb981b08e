/*
 * Static extension helpers for type names, Unity objects, value filtering, colors, hierarchy
 * paths, number conversion, bit tests and one-shot UnityEvent listening. Most methods stand alone;
 * the Component GetPath forwards to the GameObject one, the nullable ToInt forwards to the long
 * one, and WaitForEvent is built on RaiseOnce.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace Extensions
{
    public static class CommonExtensions
    {
        /// <summary>
        /// When T is Type the input itself is named, otherwise its runtime type. Generic names drop
        /// the backtick arity suffix and recurse into their arguments, so
        /// List&lt;Dictionary&lt;string, int&gt;&gt; becomes
        /// List&lt;Dictionary&lt;String,Int32&gt;&gt;.
        /// </summary>
        public static string GetRealTypeName<T>(this T input)
        {
            var type = typeof(T) == typeof(Type)
                ? input as Type
                : input.GetType();
            if (!type.IsGenericType) return type.Name;

            var stringBuilder = new StringBuilder();
            stringBuilder.Append(type.Name.Substring(0, type.Name.IndexOf('`')));
            stringBuilder.Append('<');
            var appendComma = false;
            foreach (var arg in type.GetGenericArguments())
            {
                if (appendComma) stringBuilder.Append(',');
                stringBuilder.Append(arg.GetRealTypeName());
                appendComma = true;
            }

            stringBuilder.Append('>');
            return stringBuilder.ToString();
        }

        public static string GetNameSafe(this UnityEngine.Object input)
        {
            // Unity's overloaded == also treats destroyed objects as null.
            return input == null ? "null" : input.name;
        }

        public static string GetHierarchy(this GameObject input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            // GetComponentsInParent lists the object first and the root last, inactive ones
            // included; reversing and joining gives a root-first path such as Root/Panel/Button.
            var path = input.GetComponentsInParent<Transform>(true)
                .Reverse()
                .Select(x => x.name)
                .ToArray();
            return string.Join("/", path);
        }

        public static bool IsSameName(this GameObject input, string name)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            // Every (Clone) is removed from both names, so Ship(Clone) matches Ship.
            return input.name.Replace("(Clone)", string.Empty) == name.Replace("(Clone)", string.Empty);
        }

        public static void SetActiveSafe(this GameObject gameObject, bool active)
        {
            if (gameObject != null)
            {
                gameObject.SetActive(active);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float FilterMagnitude01(this float input, float min = 0f, float max = 1f)
        {
            // Below min the result is 0 and above max it is the sign, not max: -1.5 gives -1, and
            // 0.05 with min 0.1 gives 0.
            var magnitude = Math.Abs(input);
            if (magnitude < min) return 0;
            if (magnitude > max) return Math.Sign(input);
            return input;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector2 FilterSqrMagnitude01(this Vector2 input, float min = 0f, float max = 1f)
        {
            // min and max are compared with the squared length, so min 0.01 drops vectors shorter
            // than 0.1.
            var magnitude = input.sqrMagnitude;
            if (magnitude < min) return new Vector2(0, 0);
            // Above max this returns the unit vector, clamping length to 1.
            if (magnitude > max) return input.normalized;
            return input;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector2 FilterMagnitude01(this Vector2 input, float min = 0f, float max = 1f)
        {
            var magnitude = input.magnitude;
            if (magnitude < min) return new Vector2(0, 0);
            if (magnitude > max) return input.normalized;
            return input;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool EqualTo(this Color c1, Color c2, float tolerance = 0.003921569f)
        {
            if (Mathf.Abs(c1.r - c2.r) > tolerance) return false;
            if (Mathf.Abs(c1.g - c2.g) > tolerance) return false;
            if (Mathf.Abs(c1.b - c2.b) > tolerance) return false;
            if (Mathf.Abs(c1.a - c2.a) > tolerance) return false;

            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetPath([NotNull] this Component mono)
        {
            return GetPath(mono.gameObject);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetPath([NotNull] this GameObject go)
        {
            // Prepends each parent's name while walking up, giving the same root-first path as
            // GetHierarchy.
            var t = go.transform;
            var path = t.name;
            while (t.parent != null)
            {
                t = t.parent;
                path = t.name + "/" + path;
            }

            return path;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int ToInt(this long value)
        {
            // In an unchecked context, the default, only the low 32 bits are kept, so 4294967301
            // becomes 5.
            return (int)value;
        }

        /// <summary>
        /// Localizes the text through the active locale; text that is no key comes back as it is.
        /// </summary>
        public static string Convert(this string input, params object[] args)
        {
            return BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(input, args);
        }

        public static int ToInt(this long? value)
        {
            // A null value becomes 0 before the cast.
            return (value ?? 0).ToInt();
        }

        /// <summary>
        /// True when bit number index is set, e.g. 5 has bits 0 and 2.
        /// </summary>
        public static bool HasBit(this int value, int index)
        {
            // C# masks the shift count to its low five bits, so index 32 tests bit 0.
            return (value & (1 << index)) != 0;
        }

        /// <summary>
        /// Index of the highest set bit, e.g. 8 gives 3; -1 for 0.
        /// </summary>
        public static int FloorLog2(this int value)
        {
            var result = -1;
            // Casting to uint makes the right shift fill with zeros, so negative inputs end the
            // loop too; -1 gives 31.
            for (var rest = (uint)value; rest != 0; rest >>= 1)
            {
                result++;
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SafeStop(this AudioSource input)
        {
            // The Unity null check also skips destroyed sources, and Stop is called only while
            // playing.
            if (input != null && input.isPlaying)
            {
                input.Stop();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void RaiseOnce(this UnityEvent input, Action callback)
        {
            // The listener removes itself before calling back, so only the first raise reaches
            // callback; a null callback is skipped.
            input.AddListener(OnRaised);

            void OnRaised()
            {
                input.RemoveListener(OnRaised);
                callback?.Invoke();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerator WaitForEvent(this UnityEvent input)
        {
            // An iterator body runs only when enumeration starts, so the listener is added when
            // the coroutine first steps and earlier raises are missed; if the event never fires,
            // the wait never ends.
            var fired = false;
            input.RaiseOnce(() => { fired = true; });
            yield return new WaitUntil(() => fired);
        }
    }
}
