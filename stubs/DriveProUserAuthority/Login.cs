/*
 * Stand-in for the sign-in and authority library (not to be had). It has no accounts: AutoEnter and
 * the apply dialog sign in an ordinary user, the log-out dialog signs out, and higher rights are
 * neither granted nor applied for (that needs the real library). Each change raises
 * AuthorityChanged, on which DriveMaster sets its user level and the drive authority byte.
 */
using System;
using System.Windows;

namespace DriveProUserAuthority
{
    public enum AUTH_EVENT
    {
        Login,
        Logout,
    }

    public class Login
    {
        public event EventHandler<AUTH_EVENT> AuthorityChanged;

        /// <summary>
        /// The signed-in user; the same object throughout, signed out it is an ordinary user with no name.
        /// </summary>
        public User User { get; } = new User();

        /// <summary>
        /// Sign-in time, shown in the status bar; empty while nobody is signed in.
        /// </summary>
        public string AuthInfo { get; private set; } = "";

        /// <summary>
        /// Signs in the ordinary user.
        /// </summary>
        public void AutoEnter()
        {
            User.UserType     = USERTYPE.初级用户;
            User.DevAuthority = 0;
            User.InternalName = "User";
            AuthInfo          = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            AuthorityChanged?.Invoke(this, AUTH_EVENT.Login);
        }

        /// <summary>
        /// Grant rights to others: not in the stand-in.
        /// </summary>
        public void ShowAuthority(Window owner)
        {
            MessageBox.Show(owner, "Rights are granted with the real sign-in library; this stand-in grants none.", "Authority");
        }

        /// <summary>
        /// Apply for rights: the stand-in offers the ordinary user only.
        /// </summary>
        public void ShowApply(Window owner)
        {
            if (MessageBox.Show(owner, "Higher rights need the real sign-in library. Sign in as an ordinary user?", "Sign in",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                AutoEnter();
            }
        }

        /// <summary>
        /// Signs out after asking.
        /// </summary>
        public void Showlogout(Window owner)
        {
            if (MessageBox.Show(owner, "Sign out " + User.InternalName + "?", "Sign out", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            User.UserType     = USERTYPE.初级用户;
            User.DevAuthority = 0;
            User.InternalName = "";
            AuthInfo          = "";
            AuthorityChanged?.Invoke(this, AUTH_EVENT.Logout);
        }
    }
}
