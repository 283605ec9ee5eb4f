<%@ Page Language="C#" AutoEventWireup="true" %>
<%-- Stands in for the platform's page: portal 0, one pane, the module of ?mid= on tab 1. --%>
<script runat="server">
    protected void Page_Init(object sender, EventArgs e)
    {
        Context.Items["PortalSettings"] = new DotNetNuke.Entities.Portals.PortalSettings { PortalId = 0, HomeDirectory = "/Portals/0/", AdministratorRoleName = "Administrators" };
        var module = (DotNetNuke.Entities.Modules.PortalModuleBase)LoadControl("~/DesktopModules/LanraVexGallery/Controls/ChameleonGallery.ascx");
        module.ModuleId = Convert.ToInt32(Request.QueryString["mid"]);
        module.TabId = 1;
        ContentPane.Controls.Add(module);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Gallery</title>
</head>
<body>
    <form runat="server">
        <div id="ContentPane" runat="server"></div>
    </form>
</body>
</html>
