// A plain stand-in for the DNN platform API that this module calls; anonymous visitors only, no sign-in.
namespace DotNetNuke.Entities.Users
{
    /// <summary>The anonymous visitor: no roles, not a superuser.</summary>
    public class UserInfo
    {
        public bool IsSuperUser
        {
            get { return false; }
        }

        public bool IsInRole(string role)
        {
            return false;
        }
    }
}
