/// <summary>
/// Integer random source returning a value between minValue and maxValue.
/// </summary>
public interface IIntRandom
{
    int Range(int minValue, int maxValue);
}
