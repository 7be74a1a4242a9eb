/*
 * Numbers start at 1, so zero matches no type; Unknown is 7, mid-list.
 */
namespace GartaDex
{
    enum SettingsType
    {
        String = 1,
        Integer = 2,
        Boolean = 3,
        Enum = 4,
        NullableInteger = 5,
        Double = 6,
        Unknown = 7,
        Long = 8,
        UnsignedShort = 9,
        Guid = 10
    }
}
