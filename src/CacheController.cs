using System.Web;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>The gallery settings of a portal, from its row in LanraVexGallery_PortalSettings.</summary>
    public class GalleryPortalSettings
    {
        public bool DisableSharingButtons { get; set; }
    }

    public static class CacheController
    {
        /// <summary>
        /// The portal's gallery settings from the ASP.NET cache, loaded from the database on a
        /// miss.
        /// </summary>
        public static void GetGalleryPortalSettingsFromCache(int portalId, ref GalleryPortalSettings settings)
        {
            string cacheKey = "LanraVexGallery_GalleryPortalSettings_" + portalId;
            var cached = (GalleryPortalSettings)HttpRuntime.Cache[cacheKey];
            if (cached == null)
            {
                cached = DataAcess.SelectRow<GalleryPortalSettings>("SELECT * FROM LanraVexGallery_PortalSettings WHERE PortalID = @p0", portalId);
                HttpRuntime.Cache.Insert(cacheKey, cached);
            }
            settings = cached;
        }
    }
}
