// A plain stand-in for the DNN platform API that this module calls; anonymous visitors only, no sign-in.
using System.Web;
using System.Web.UI;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Entities.Modules
{
    /// <summary>
    /// Base of a module control. The host sets ModuleId and TabId, and puts the request's portal
    /// into HttpContext.Items["PortalSettings"].
    /// </summary>
    public class PortalModuleBase : UserControl
    {
        public int ModuleId { get; set; }

        public int TabId { get; set; }

        public PortalSettings PortalSettings
        {
            get { return (PortalSettings)HttpContext.Current.Items["PortalSettings"]; }
        }

        public int PortalId
        {
            get { return PortalSettings.PortalId; }
        }

        // The anonymous visitor.
        public int UserId
        {
            get { return -1; }
        }

        public UserInfo UserInfo
        {
            get { return new UserInfo(); }
        }

        public string ControlPath
        {
            get { return TemplateSourceDirectory + "/"; }
        }
    }
}
