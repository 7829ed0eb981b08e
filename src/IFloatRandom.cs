/// <summary>
/// Float random source: a value in a range, or a plain next float.
/// </summary>
public interface IFloatRandom
{
    float Range(float minValue, float maxValue);
    float NextFloat();
}
