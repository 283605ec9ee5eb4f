namespace LanraVex.Modules.LanraVexGallery
{
    public enum WrapperResizeDurationValues
    {
        FAST,
        SLOW
    }

    /// <summary>The lite lightbox settings of a module, from its row in LanraVexGallery_SmbLiteSettings.</summary>
    public class SmbLiteSettings
    {
        public WrapperResizeDurationValues WrapperResizeDuration { get; set; }
        public bool ShowFacbook { get; set; }
        public bool ShowGooglePlus { get; set; }
        public bool ShowTwitter { get; set; }
        public bool ShowLinkedin { get; set; }
        public bool ShowPinterst { get; set; }
    }

    public static class SmbLiteSettingsDataDB
    {
        /// <summary>The module's lite lightbox settings; the defaults where it has no row.</summary>
        public static SmbLiteSettings GetSmbLiteSettings(int portalId, int moduleId)
        {
            return DataAcess.SelectRow<SmbLiteSettings>("SELECT * FROM LanraVexGallery_SmbLiteSettings WHERE PortalID = @p0 AND ModuleID = @p1", portalId, moduleId);
        }
    }
}
