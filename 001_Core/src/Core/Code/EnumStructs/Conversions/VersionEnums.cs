/*
 * Enums for requirement levels and version comparison results; ERROR is implicitly numbered after
 * the explicit values, so it is 4 in CompatibilityResult and 5 in VersionDifference.
 */
namespace Conversions
{
    public enum RequirementLevel
    {
        NotNeeded,
        Optional,
        Must
    }

    public enum CompatibilityResult
    {
        COMPATIBLE = 0,
        NOT_COMP_MAJOR = 1,
        FIRST_IS_NEWER = 2,
        FIRST_IS_OLDER = 3,
        ERROR
    }

    public enum VersionDifference
    {
        IDENTICAL = 0,
        MAJOR_DIFFER = 1,
        MINOR_DIFFER = 2,
        REVISION_DIFFER = 3,
        EXT_DIFFER = 4,
        ERROR
    }
}
