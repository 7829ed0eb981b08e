/*
 * What a special offer's main icon comes from: a module id, a ship id or a plain icon.
 */
namespace Data.SpecialOffer
{
    public enum MainIconType
    {
        ModuleId,
        ShipId,
        SimpleIcon,
    }
}
