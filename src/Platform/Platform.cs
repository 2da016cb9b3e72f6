/*
 * Checks a patch version string against one fixed version, or accepts any version while the static
 * flag is set.
 */
namespace PRFDB.Platform
{
    public static class Profiler
    {
        public static bool IsAllowedAnyVersion = false;

        private static readonly string RequestedPatchVersion = "1.21.3.1";

        public static bool IsSupported(string PatchVersion)
        {
            // The comparison is exact and case-sensitive, so a null or padded version passes only
            // when the flag is set.
            return IsAllowedAnyVersion || RequestedPatchVersion == PatchVersion;
        }
    }
}
