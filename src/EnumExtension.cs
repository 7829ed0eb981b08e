using System;
using System.Collections.Generic;
using System.Linq;

public static class EnumExtension
{
	/// <summary>
	/// Checks if the specified variable has a specific flag set.
	/// </summary>
	/// <typeparam name="T">The target type</typeparam>
	/// <param name="variable">The variable to check the flag in</param>
	/// <param name="value">The flag to search</param>
	/// <returns>True if the flag is set, false otherwise</returns>
	public static bool HasFlag<T>(this T variable, T value) where T : Enum
	{
		// True only when every bit of value is set, so a zero flag is always reported as set.
		var bits = Convert.ToUInt64(value);

		return (Convert.ToUInt64(variable) & bits) == bits;
	}

	public static bool HasFlag(this int variable, int value)
	{
		return (variable & value) == value;
	}

	/// <summary>
	/// Checks if the specifed variable equals any of the provided values.
	/// </summary>
	/// <typeparam name="T">The target type</typeparam>
	/// <param name="variable">The variable to check in</param>
	/// <param name="values">The values to look up</param>
	/// <returns>True if there's a match, false otherwise.</returns>
	public static bool EqualsAnyOf<T>(this T variable, params T[] values)
	{
		// A null variable never matches, even when values contains null.
		if (variable == null)
		{
			return false;
		}

		for (var i = 0; i < values.Length; i++)
		{
			if (values[i].Equals(variable))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Checks if the specified variable doesn't equal any of the provided values
	/// </summary>
	/// <typeparam name="T">The target type</typeparam>
	/// <param name="variable">The variable to check in</param>
	/// <param name="values">The values to look up</param>
	/// <returns>True if there's no match, false if there's a match</returns>
	public static bool NotEqualsAnyOf<T>(this T variable, params T[] values)
	{
		// A null variable also returns false here, so this is not the negation of EqualsAnyOf for
		// null.
		if (variable == null)
		{
			return false;
		}

		return values.All(x => !x.Equals(variable));
	}

	/// <summary>
	/// Lists flags set in other but not input as "+[...]" and set in input but not other as "
	/// -[...]", or "No changes".
	/// </summary>
	public static string DiffTo<T>(this T input, T other, bool flagsOnly = true, bool excludeDefault = true) where T : Enum
	{
		var             values   = Enum.GetValues(typeof(T)).Cast<T>();
		if (excludeDefault) values = values.Where(x => !x.Equals(default(T)));
		var remaining  = values.ToList();

		if (flagsOnly)
		{
			// Drops combined members that contain another member, so with A=1, B=2, AB=3 only A
			// and B are reported.
			for(var i = 0; i < remaining.Count; ++i)
			{
				// Check if the value has flags enabled
				if (remaining.Any(x => !x.Equals(remaining[i]) && !x.Equals(default(T)) && remaining[i].HasFlag(x)))
				{
					// The value is aliased by a flag
					remaining.RemoveAt(i--);
				}
			}
		}

		var removed = new List<T>();
		var added   = new List<T>();

		foreach (var value in remaining)
		{
			var otherFlag = other.HasFlag(value);

			if(input.HasFlag(value) != otherFlag)
			{
				if(otherFlag)
				{
					// Flag added
					added.Add(value);
				}
				else
				{
					// Flag removed
					removed.Add(value);
				}
			}
		}

		// Also reached when every member was filtered out.
		if (added.Count == 0 && removed.Count == 0)
		{
			return "No changes";
		}

		var result = "";

		if (added.Count > 0) result += "+[" + string.Join(", ", added) + "]";
		if (removed.Count > 0) result += " -[" + string.Join(", ", removed) + "]";

		// Trim removes the leading space when only removals exist.
		return result.Trim();
	}
}
