/*
 * Implements the random interfaces on top of Unity's global Random state, which all callers share.
 */
using Utils;
using UnityEngine;

public class UnityRandom : IRandom, IIntRandom, IFloatRandom
{
	public int Range(int minValue, int maxValue)
	{
		// Unity's integer Range excludes maxValue, while its float Range includes it.
		return Random.Range(minValue, maxValue);
	}

	public float Range(float minValue, float maxValue)
	{
		return Random.Range(minValue, maxValue);
	}

	public float NextFloat()
	{
		return Random.value;
	}
}
