/// <summary>
/// Random source that combines the integer and float members and adds nothing else.
/// </summary>
public interface IRandom : IIntRandom, IFloatRandom
{
}
