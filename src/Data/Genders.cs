/*
 * Player gender; Unknown is 0, the value of an unset field.
 */
namespace Data
{
    public enum Genders
    {
        Unknown = 0,
        Male,
        Female,
    }
}
