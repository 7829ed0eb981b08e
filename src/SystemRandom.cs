/*
 * Implements the random interfaces on top of System.Random. The seeded constructor makes the
 * sequence repeatable.
 */
using System;
using Utils;

public class SystemRandom : IRandom, IIntRandom, IFloatRandom
{
	private readonly Random _random;

	public SystemRandom()
	{
		_random = new Random();
	}

	public SystemRandom(int seed)
	{
		_random = new Random(seed);
	}

	public float Range(float minValue, float maxValue)
	{
		if (minValue > maxValue)
		{
			throw new ArgumentOutOfRangeException("minValue", $"{"minValue"} {minValue} is greater than {"maxValue"} {maxValue}");
		}
		// Scales NextDouble, which lies in [0, 1), across the span. Example: 2 to 4 with a draw of
		// 0.5 → 3.
		float range = maxValue - minValue;
		return (float)(_random.NextDouble() * range + minValue);
	}

	public int Range(int minValue, int maxValue)
	{
		// maxValue is exclusive, as in System.Random.Next.
		return _random.Next(minValue, maxValue);
	}

	public float NextFloat()
	{
		return (float)_random.NextDouble();
	}
}
