<%@ Control Language="C#" AutoEventWireup="true" Inherits="LanraVex.Modules.LanraVexGallery.DesktopModules_LanraVexGallery_Controls_ChameleonGallery" %>
<div id="ChameleonGallery" runat="server"><asp:Literal ID="ltOpenImage" runat="server" /></div>
<asp:Literal ID="ltChameleonScript" runat="server" />
