// A plain stand-in for the DNN platform API that this module calls; anonymous visitors only, no sign-in.
namespace DotNetNuke.Entities.Portals
{
    /// <summary>The portal of the current request, as the host puts it in place.</summary>
    public class PortalSettings
    {
        public int PortalId { get; set; }

        public string HomeDirectory { get; set; }

        public string AdministratorRoleName { get; set; }
    }
}
