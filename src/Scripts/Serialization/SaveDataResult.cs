// The outcome of saving a battery or shared assessment under a name.
// BatterySerialization names the outcomes one way and BatteryCustomizationUI the other; both names share a value.
namespace Serialization
{
    public enum SaveDataResult
    {
        CREATE,
        OVERWRITE,
        NO_OVERWRITE_STANDARD,
        OVERWRITE_QUERY_NEEDED,
        NOT_FOUND,

        Success = CREATE,
        CollisionReplaced = OVERWRITE,
        AlreadyExistsStandard = NO_OVERWRITE_STANDARD,
        AlreadyExistsCustom = OVERWRITE_QUERY_NEEDED
    }
}
