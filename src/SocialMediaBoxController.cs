using System.Linq;
using DotNetNuke.Services.Localization;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>The social media box settings of a module, from its row in LanraVexGallery_SmbSettings.</summary>
    public class SmbMainSettings
    {
        public bool ShowThumbnails { get; set; }
        public bool showDetailsPanel { get; set; }
        public bool ShowSocialSharing { get; set; }
        public bool ShowFacbook { get; set; }
        public bool ShowGooglePlus { get; set; }
        public bool ShowTwitter { get; set; }
        public bool ShowLinkedin { get; set; }
        public bool ShowPinterst { get; set; }
    }

    /// <summary>What the current user may do with comments in the social media box.</summary>
    public class SmbPermissions
    {
        public bool AllowToComment { get; set; }
        public bool CommentEditing { get; set; }
        public bool CommentDeleting { get; set; }
    }

    /// <summary>The full social media box lightbox: its settings, permissions and texts.</summary>
    public class SocialMediaBoxController
    {
        // The texts of the lightbox options, in the settings control's local resource file.
        private static readonly string[] localizedKeys = { "ShowThumbnails", "ShowDetailsPanel", "ShowComments", "ShowCommentForm", "CommentEdit", "CommentDelete", "ShowSharingButtons" };

        // The site's paths serve none of the members that the gallery calls.
        public SocialMediaBoxController(string applicationPath, string siteUrl)
        {
        }

        public string pageURL { get; set; }
        public string localizedValues { get; private set; }
        public SmbMainSettings smbMainSettings { get; private set; }
        public SmbPermissions smbPermissions { get; private set; }

        /// <summary>
        /// Loads the module's settings, the user's permissions (a signed-in user or an
        /// administrator may comment, an administrator may edit and delete comments) and the
        /// texts in the given culture, neutral where it is empty.
        /// </summary>
        public void loadSettingsAndPermissions(int portalId, int moduleId, int userId, bool isAdmin, string culture, string smbSettingsControl)
        {
            smbMainSettings = DataAcess.SelectRow<SmbMainSettings>("SELECT * FROM LanraVexGallery_SmbSettings WHERE PortalID = @p0 AND ModuleID = @p1", portalId, moduleId);
            smbPermissions = new SmbPermissions
            {
                AllowToComment = userId != -1 || isAdmin,
                CommentEditing = isAdmin,
                CommentDeleting = isAdmin
            };
            string resourceFile = smbSettingsControl.Replace("/Settings/", "/Settings/App_LocalResources/");
            localizedValues = string.Join(",", localizedKeys.Select(key => StringHelpers.escapeJavaScriptString(Localization.GetString(key, resourceFile, culture))));
        }
    }
}
