/*
 * Stand-in for the sign-in library's resources (not to be had): the names of the accounts that may
 * grant rights. The stand-in never signs in under these names.
 */
namespace DriveProUserAuthority.Properties
{
    public static class Resources
    {
        public static string RegEngineerAdmin => "RegEngineerAdmin";
        public static string RegTestAdmin => "RegTestAdmin";
        public static string DevelopersAdmin => "DevelopersAdmin";
    }
}
