/// <summary>
/// Three modes of loading variants; NoChange is 0, the default.
/// </summary>
public enum LoadVariantsMode
{
    NoChange,
    SingleVariant,
    AllDataVariants,
}
