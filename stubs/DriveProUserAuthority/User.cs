/*
 * Stand-in for the sign-in and authority library (not to be had): the signed-in user and the user
 * types. The value of a user type is the column of the authority tables (Online_0..15,
 * Offline_0..15) that applies to the user. The stand-in only ever signs in 初级用户 (column 0);
 * the other members are the ones DriveMaster names, their real values are not known here.
 */
namespace DriveProUserAuthority
{
    public enum USERTYPE
    {
        初级用户 = 0,
        高级工程师 = 4,
        R_D = 9,
        大族internal = 11,
        代理商internal = 12,
        普通OEM用户 = 13,
    }

    public static class Authority
    {
        /// <summary>
        /// The user types under the name DriveMaster compares them with.
        /// </summary>
        public static class UserTypes
        {
            public const USERTYPE 高级工程师 = USERTYPE.高级工程师;
        }
    }

    public class User
    {
        public USERTYPE UserType { get; internal set; } = USERTYPE.初级用户;

        /// <summary>
        /// The authority byte DriveMaster sends to the drive with every request (0 = ordinary).
        /// </summary>
        public int DevAuthority { get; internal set; } = 0;

        /// <summary>
        /// Account name, empty while nobody is signed in.
        /// </summary>
        public string InternalName { get; internal set; } = "";
    }
}
