/*
 * Extension helpers that turn numbers and colors into display strings: clock-style countdowns,
 * dot-grouped thousands, days rounded up, Roman numerals and Unity rich-text color tags. The int
 * and float TimeToString overloads feed the long one. Both GetColoredString overloads reduce the
 * color to four bytes for one private builder.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Utils
{
    public static class StringUtil
    {
        /// <summary>
        /// A fixed NumberFormatInfo, so DotFormat groups by threes with a dot whatever the current
        /// culture.
        /// </summary>
        private static readonly NumberFormatInfo DotGroupFormat = new NumberFormatInfo
        {
            NumberGroupSeparator = ".",
            NumberGroupSizes = new[] {3},
            NegativeSign = "-",
        };

        private static readonly (int Value, string Numeral)[] RomanNumerals =
        {
            (1000, "M"), (900, "CM"), (500, "D"), (400, "CD"), (100, "C"), (90, "XC"),
            (50, "L"), (40, "XL"), (10, "X"), (9, "IX"), (5, "V"), (4, "IV"), (1, "I"),
        };

        /// <summary>
        /// Countdown text "hh:mm:ss"; hours are not wrapped into days, so 90061 seconds gives
        /// "25:01:01". Fractions of a second are dropped and negative times show as zero.
        /// </summary>
        public static string TimeToString(this int seconds)
        {
            return TimeToString((long)seconds);
        }

        public static string TimeToString(this float seconds)
        {
            // NaN fails the > 0 test, so it shows as 00:00:00 like negative times.
            return TimeToString(seconds > 0f ? (long)Math.Floor(seconds) : 0L);
        }

        public static string TimeToString(this long seconds)
        {
            var total = seconds > 0 ? seconds : 0L;
            var hours = total / TimeInSeconds.HOUR;
            var minutes = total % TimeInSeconds.HOUR / TimeInSeconds.MINUTE;
            var secs = total % TimeInSeconds.MINUTE;
            return $"{hours:00}:{minutes:00}:{secs:00}";
        }

        /// <summary>
        /// Groups thousands with dots: 1234567 gives "1.234.567".
        /// </summary>
        public static string DotFormat(this long value)
        {
            // "#,0" keeps at least one digit and the minus sign: 0 gives "0", -1234 gives
            // "-1.234".
            return value.ToString("#,0", DotGroupFormat);
        }

        public static string GetColoredString<T>(this T value, Color color)
        {
            return GetColoredString(value, ToByte(color.r), ToByte(color.g), ToByte(color.b), ToByte(color.a));
        }

        public static string GetColoredString<T>(this T value, Color32 color)
        {
            return GetColoredString(value, color.r, color.g, color.b, color.a);
        }

        /// <summary>
        /// Whole days in a duration, a started day counting as one: 129600 seconds (1.5 days) gives 2.
        /// </summary>
        public static int SecondsToDays(this long seconds)
        {
            if (seconds <= 0)
            {
                return 0;
            }

            // Ceiling division: adding DAY - 1 lifts any partial day, so 86400 gives 1 and 86401
            // gives 2.
            return (int)((seconds + TimeInSeconds.DAY - 1) / TimeInSeconds.DAY);
        }

        /// <summary>
        /// Roman numeral of 1..3999; other numbers are returned in digits.
        /// </summary>
        public static string ToRoman(this int number)
        {
            if (number <= 0 || number >= 4000)
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }

            var builder = new StringBuilder();
            // Greedy from the largest value down, subtractive pairs included: 1994 takes M, CM,
            // XC, IV, giving MCMXCIV.
            foreach (var (value, numeral) in RomanNumerals)
            {
                while (number >= value)
                {
                    builder.Append(numeral);
                    number -= value;
                }
            }

            return builder.ToString();
        }

        private static string GetColoredString<T>(T value, byte r, byte g, byte b, byte a)
        {
            // Builds the tag as #RRGGBBAA in hex, e.g. opaque red gives
            // <color=#FF0000FF>value</color>.
            return $"<color=#{r:X2}{g:X2}{b:X2}{a:X2}>{value}</color>";
        }

        private static byte ToByte(float channel)
        {
            // Clamping first keeps any channel within a byte. For 0.5 the product is 127.5, which
            // rounds to 128.
            return (byte)Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f);
        }
    }
}
