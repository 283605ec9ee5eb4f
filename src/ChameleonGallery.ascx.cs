/*
 * Renders a DotNetNuke gallery module. On each request it reads a per-module XML settings file,
 * fills in defaults for optional entries, and derives pixel positions for the overlay buttons,
 * arrows, trims and panels. It then joins all of these values into one literal that is placed in
 * the page. Page_Init runs first: when the query string targets this module, it prepares a hidden
 * input carrying a view count, which Page_Load appends near the end of its output. OnPreRender
 * runs after Page_Load and registers stylesheets and scripts, choosing the lightbox files from the
 * lightboxLibrary value that Page_Load set. Exceptions in Page_Init and Page_Load are logged
 * rather than rethrown, so any field not yet assigned keeps its initial value.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Inherits PortalModuleBase for ModuleId, PortalId, TabId, UserId, ControlPath and the portal
    /// settings. The private fields below carry state from Page_Load to OnPreRender, so the
    /// lifecycle order matters.
    /// </summary>
    public class DesktopModules_LanraVexGallery_Controls_ChameleonGallery : PortalModuleBase
    {
        /// <summary>
        /// Receives the single concatenated string built at the end of Page_Load; it is left at its
        /// markup value when the mobile skin is active or loading fails.
        /// </summary>
        protected Literal ltChameleonScript;
        protected HtmlGenericControl ChameleonGallery;
        /// <summary>
        /// Set to a styled div for the three known skins when height follows width, or to localized
        /// text when the mobile skin is on; otherwise it keeps its markup value.
        /// </summary>
        protected Literal ltOpenImage;

        /// <summary>
        /// Filled field by field in Page_Load from the XML file; OnPreRender later reads TGCSSFile
        /// and Qtip2Show from it.
        /// </summary>
        private SSSettings settings = new SSSettings();
        /// <summary>
        /// Loaded once per request from the module-specific settings file; every setting lookup
        /// goes through its document element.
        /// </summary>
        private XmlDocument settingsXml = new XmlDocument();
        private string jQueryVersion;
        /// <summary>
        /// Stays empty unless Page_Init matched this module's id in the query string; it is
        /// appended to the output near the end.
        /// </summary>
        private string galleryViewsInput = "";
        private bool isMultiCultural;
        /// <summary>
        /// Holds the thread culture name only on portals with more than one locale, and is empty
        /// otherwise, so single-language output carries no culture.
        /// </summary>
        private string cultureCode = "";
        /// <summary>
        /// Becomes "KQALA2" or "PHOTOSWIPE" in Page_Load, or stays empty when neither lightbox
        /// branch runs; OnPreRender picks its script set from this value.
        /// </summary>
        private string lightboxLibrary = "";
        /// <summary>
        /// Built only in the KOELN4 branch and appended to the output; it stays empty for every
        /// other lightbox choice.
        /// </summary>
        private string lightboxOptionsScript = "";
        /// <summary>
        /// Built only in the KQALA2/COLORBOX branch and appended to the output after
        /// lightboxOptionsScript.
        /// </summary>
        private string lightboxExtraScript = "";
        /// <summary>
        /// Set to "ChameleonGallery" followed by the module id; for module 412 this gives
        /// "ChameleonGallery412", which starts the output string.
        /// </summary>
        public string ModulNr = "";
        /// <summary>
        /// Either the skin path alone or the skin path followed by "/" and the display style; it is
        /// the last value in the output.
        /// </summary>
        public string CSSThemeDisplayStyle = "";
        /// <summary>
        /// Starts false and is set to true when the user agent contains any of three substrings;
        /// nothing in Page_Load resets it.
        /// </summary>
        private bool isTouchDevice;
        private string linkText = "";
        private string hintText = "";
        private string hintText2 = "";
        /// <summary>
        /// Derived from Qtip2ShowPosition by the switch in Page_Load; both the raw and the mapped
        /// value are written to the output.
        /// </summary>
        private string tooltipPosition = "";
        /// <summary>
        /// These layout flags and directions are kept as lowercase strings because they are
        /// appended to the output as text; they keep these defaults unless the height-follows-width
        /// path changes them.
        /// </summary>
        private string stretchHeight = "false";
        private string arrowPositionXResponsive = "false";
        private string arrowPositionYResponsive = "false";
        private string arrowDirection = "tb";
        private string categoryDirection = "tb";
        private string stretchWidth = "false";
        private string imagePanelDirection = "tb";
        private string thumbPanelDirection = "tb";
        private string captionTitleY;
        private string layoutResponsive;
        /// <summary>
        /// Vertical position of the gallery title. It starts as the gallery caption Y and is moved
        /// when a title row is reserved or when panels stack above the caption.
        /// </summary>
        private string galleryTitleY = "";
        /// <summary>
        /// Both arrow offsets start at zero and grow by the widths of thumb or category panels
        /// placed inside the image area on that side.
        /// </summary>
        private int arrowPositionXleft;
        public int arrowPositionXright;
        /// <summary>
        /// Left arrow offset plus half the image panel width; it is computed in Page_Load but not
        /// written to the output.
        /// </summary>
        public int playPositionXleft;
        /// <summary>
        /// The share, download, fullscreen and email buttons share one X value and are stacked
        /// vertically from sharingPositionY in Page_Load.
        /// </summary>
        private int sharingPositionX;
        public int sharingPositionY;
        private int downloadPositionX;
        public int downloadPositionY;
        private int fullscreenPositionX;
        public int fullscreenPositionY;
        private int emailPositionX;
        public int emailPositionY;
        /// <summary>
        /// Pixel trims used only on the height-follows-width path; they start at zero and are added
        /// to from thumb and category sizes.
        /// </summary>
        public int trimTop;
        public int trimBottom;
        public int trimRight;
        public int trimLeft;
        /// <summary>
        /// Created only when the lightbox selection is KOELN4; OnPreRender reads its settings only
        /// when lightboxLibrary is "KQALA2", which is set in that same branch.
        /// </summary>
        private SocialMediaBoxController socialMediaBox;
        /// <summary>
        /// Filled from the portal-level cache in Page_Load; its DisableSharingButtons flag
        /// overrides every module-level sharing option.
        /// </summary>
        private GalleryPortalSettings galleryPortalSettings = new GalleryPortalSettings();
        /// <summary>
        /// Replaced by a database read in the KQALA2/COLORBOX branch; OnPreRender reads its sharing
        /// flags for the PHOTOSWIPE scripts.
        /// </summary>
        private SmbLiteSettings smbLiteSettings = new SmbLiteSettings();

        // On a file manager page the gallery views are updated.
        protected void Page_Init()
        {
            // Any failure in this block, such as a non-numeric gallery id, is logged and leaves
            // galleryViewsInput empty.
            try
            {
                // Both query keys must be present; the module id key then decides which gallery
                // module on the page responds, so other instances ignore the request.
                if (Request.QueryString[Constants.ia3GalleryViewsDataGalleryID] != null && Request.QueryString[Constants.ia3GalleryViewsGalleryModuleId] != null)
                {
                    int galleryId;
                    int galleryViews;
                    // This is an exact string comparison, so for module 412 only "412" matches; a
                    // value such as "0412" does not.
                    if (Request.QueryString[Constants.ia3GalleryViewsGalleryModuleId] == base.ModuleId.ToString())
                    {
                        // Convert.ToInt32 throws on non-numeric text, which sends control to the
                        // catch below before any input is built.
                        galleryId = Convert.ToInt32(Request.QueryString[Constants.ia3GalleryViewsDataGalleryID]);
                        // The returned number is the view count embedded in the hidden input's id
                        // below.
                        galleryViews = DataAcess.SelectGallery(galleryId);
                        // The id joins a fixed prefix, the view count, the raw gallery id text
                        // from the query string, and a fixed suffix. For 57 views and gallery 9,
                        // the middle reads "_57_9_".
                        galleryViewsInput = "<input id=\"G1eobvd_" + galleryViews.ToString() + "_" + Request.QueryString[Constants.ia3GalleryViewsDataGalleryID] + "_v01\" type=\"hidden\" value=\"\" />";
                    }
                }
            }
            catch (Exception exc)
            {
                // The method name passed in tags the log entry so it can be told apart from
                // Page_Load failures.
                DataAcess.LogException(exc, "DesktopModules_LanraVexGallery_Controls_ChameleonGallery:Page_Init", base.UserId, PortalSettings);
            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // Nearly the whole render is inside this try, so a missing required XML node stops
            // everything after it and is only logged.
            try
            {

                // Maps the control folder to its local resource file; for
                // "/DesktopModules/Gallery/Controls/" this gives
                // "/DesktopModules/Gallery/Controls/App_LocalResources/ChameleonGallery.ascx.resx".
                string locfilePath = base.ControlPath.Replace("/Controls/", "/Controls/App_LocalResources/ChameleonGallery.ascx.resx");
                // A portal counts as multicultural only with two or more locales; with one locale
                // cultureCode stays empty.
                if (new LocaleController().GetLocales(base.PortalId).Count > 1)
                {
                    isMultiCultural = true;
                    // CultureInfo.ToString returns the culture name, for example "de-DE", which is
                    // passed to the social media settings and written to the output.
                    cultureCode = Thread.CurrentThread.CurrentCulture.ToString();
                }
                else
                {
                    isMultiCultural = false;
                    cultureCode = "";
                }

                // Ties the generated output to this module instance so several galleries on one
                // page stay distinct.
                ModulNr = "ChameleonGallery" + base.ModuleId;
                // Check for touch devices
                if (Request.UserAgent != null && Request.UserAgent.ToLower().Contains("blackberry"))
                {
                    // The three checks are independent and lowercase the agent first; any single
                    // match sets the flag to true.
                    isTouchDevice = true;
                }
                if (Request.UserAgent != null && Request.UserAgent.ToLower().Contains("ipad"))
                {
                    isTouchDevice = true;
                }
                if (Request.UserAgent != null && Request.UserAgent.ToLower().Contains("android"))
                {
                    isTouchDevice = true;
                }
                // These three strings are read from the module's own resx file and are appended to
                // the output later, linkText twice.
                linkText = Localization.GetString("yourLinkTxt", locfilePath);
                hintText = Localization.GetString("htt3Safgbe", locfilePath);
                hintText2 = Localization.GetString("htt3Safgbe2", locfilePath);

                // Fills galleryPortalSettings in place through the ref argument; it must run
                // before the sharing override and the lightbox script building.
                CacheController.GetGalleryPortalSettingsFromCache(base.PortalId, ref galleryPortalSettings);


                // For module 412 under "/DesktopModules/Gallery/Controls/", this loads
                // "DesktopModules/Gallery/Controls/Settings/ChameleonGallerySETTINGS412.xml", a
                // relative path that Server.MapPath resolves against the current request. If the
                // file is missing, the load throws and nothing is rendered.
                settingsXml.Load(Server.MapPath(string.Format("DesktopModules/{0}Settings/ChameleonGallerySETTINGS{1}.xml", base.ControlPath.Replace("/DesktopModules/", ""), base.ModuleId)));

                // Every later lookup reads a direct child of this root element by name.
                XmlNode root = settingsXml.DocumentElement;

                // Stays false when the node is missing, empty or unparsable, because TryParse
                // leaves false on failure.
                bool mobileSkin = false;

                // Check for mobile skin
                if (root.SelectSingleNode("MobileSkin") != null && root.SelectSingleNode("MobileSkin").HasChildNodes)
                {
                    Boolean.TryParse(root.SelectSingleNode("MobileSkin").ChildNodes[0].Value, out mobileSkin);
                }
                // Required entries use SelectSingleNode(...).ChildNodes[0] with no guard, so a
                // missing or empty element throws a NullReferenceException or
                // ArgumentOutOfRangeException and ends the load.
                settings.GalleryID = root.SelectSingleNode("GalleryID").ChildNodes[0].Value.ToString();
                bool thumbsBeside = false;
                bool categoryBesideThumbs = false;
                // On a file manager page the gallery to show comes from the query string.
                if (Request.QueryString[Constants.ia3GalleryViewsDataGalleryID] != null && Request.QueryString[Constants.ia3GalleryViewsGalleryModuleId] != null)
                {
                    // Uses the same module id match as Page_Init, so the query string can swap the
                    // displayed gallery only for the targeted module.
                    if (Request.QueryString[Constants.ia3GalleryViewsGalleryModuleId] == base.ModuleId.ToString())
                    {
                        settings.GalleryID = Request.QueryString[Constants.ia3GalleryViewsDataGalleryID];
                    }
                }

                // Load settings
                settings.DisplayType = root.SelectSingleNode("DisplayType").ChildNodes[0].Value.ToString();
                // These required values are copied as raw text with their original case; later
                // comparisons such as == "true" are case-sensitive for the ones not lowercased
                // here.
                settings.LightboxType = root.SelectSingleNode("LightboxType").ChildNodes[0].Value.ToString();
                settings.LightboxPadding = root.SelectSingleNode("LightboxPadding").ChildNodes[0].Value.ToString();
                settings.LightboxOpacity = root.SelectSingleNode("LightboxOpacity").ChildNodes[0].Value.ToString();
                settings.ShowMediaTitle = root.SelectSingleNode("ShowMediaTitle").ChildNodes[0].Value.ToString();
                settings.ShowMediaDescription = root.SelectSingleNode("ShowMediaDescription").ChildNodes[0].Value.ToString();
                settings.ShowMediaTitleThumbnail = root.SelectSingleNode("ShowMediaTitleThumbnail").ChildNodes[0].Value.ToString();
                settings.ShowPlayPause = root.SelectSingleNode("ShowPlayPause").ChildNodes[0].Value.ToString();
                settings.ShowNavigation = root.SelectSingleNode("ShowNavigation").ChildNodes[0].Value.ToString();
                settings.DisplayNestedGalleries = root.SelectSingleNode("DisplayNestedGalleries").ChildNodes[0].Value.ToString();
                settings.ShowGalleryTitle = root.SelectSingleNode("ShowGalleryTitle").ChildNodes[0].Value.ToString();
                settings.ShowGalleryDescription = root.SelectSingleNode("ShowGalleryDescription").ChildNodes[0].Value.ToString();
                settings.SliderEffect = root.SelectSingleNode("SliderEffect").ChildNodes[0].Value.ToString();
                // These three are lowercased at read time, so later "true" checks accept any
                // casing in the file.
                settings.ASSInterval = root.SelectSingleNode("ASSInterval").ChildNodes[0].Value.ToString().ToLower();
                settings.NGShowName = root.SelectSingleNode("NGShowName").ChildNodes[0].Value.ToString().ToLower();
                settings.NGShowdescription = root.SelectSingleNode("NGShowdescription").ChildNodes[0].Value.ToString().ToLower();
                // TGCSSFile names the skin folder. It picks the button height, the open-image
                // markup and the stylesheet path in OnPreRender.
                settings.TGCSSFile = root.SelectSingleNode("CSSFile").ChildNodes[0].Value.ToString();
                settings.OpenMediaUrl = root.SelectSingleNode("OpenMediaUrl").ChildNodes[0].Value.ToString();
                settings.NewWindow = root.SelectSingleNode("NewWindow").ChildNodes[0].Value.ToString();
                settings.SSImageHeight = root.SelectSingleNode("SSImageHeight").ChildNodes[0].Value.ToString();
                settings.SSImageWidth = root.SelectSingleNode("SSImageWidth").ChildNodes[0].Value.ToString();
                settings.NothngOnClick = root.SelectSingleNode("NothngOnClick").ChildNodes[0].Value.ToString();
                settings.TGImageHeight = root.SelectSingleNode("TGImageHeight").ChildNodes[0].Value.ToString();
                settings.TGImageWidth = root.SelectSingleNode("TGImageWidth").ChildNodes[0].Value.ToString();


                // Optional entries follow one pattern: use the first child's text when the node
                // exists and has children, and otherwise fall back to a default. Most defaults are
                // "false", but each default below is chosen per entry.
                if (root.SelectSingleNode("LightboxTitle") != null && root.SelectSingleNode("LightboxTitle").HasChildNodes)
                {
                    settings.LightboxTitle = root.SelectSingleNode("LightboxTitle").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.LightboxTitle = "false";
                }
                if (root.SelectSingleNode("LightboxDescription") != null && root.SelectSingleNode("LightboxDescription").HasChildNodes)
                {
                    settings.LightboxDescription = root.SelectSingleNode("LightboxDescription").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.LightboxDescription = "false";
                }

                if (root.SelectSingleNode("ChameleonFullscreen") != null && root.SelectSingleNode("ChameleonFullscreen").HasChildNodes)
                {
                    settings.ChameleonFullscreen = root.SelectSingleNode("ChameleonFullscreen").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.ChameleonFullscreen = "false";
                }

                if (root.SelectSingleNode("Qtip2Show") != null && root.SelectSingleNode("Qtip2Show").HasChildNodes)
                {
                    // The tooltip flags default to "true" when absent, unlike most optional flags.
                    settings.Qtip2Show = root.SelectSingleNode("Qtip2Show").ChildNodes[0].Value.ToString();
                }
                else
                {
                    settings.Qtip2Show = "true";
                }

                if (root.SelectSingleNode("Qtip2ShowTitle") != null && root.SelectSingleNode("Qtip2ShowTitle").HasChildNodes)
                {
                    settings.Qtip2ShowTitle = root.SelectSingleNode("Qtip2ShowTitle").ChildNodes[0].Value.ToString();
                }
                else
                {
                    settings.Qtip2ShowTitle = "true";
                }

                if (root.SelectSingleNode("Qtip2ShowDescription") != null && root.SelectSingleNode("Qtip2ShowDescription").HasChildNodes)
                {
                    settings.Qtip2ShowDescription = root.SelectSingleNode("Qtip2ShowDescription").ChildNodes[0].Value.ToString();
                }
                else
                {
                    settings.Qtip2ShowDescription = "true";
                }

                if (root.SelectSingleNode("Qtip2ShowPosition") != null && root.SelectSingleNode("Qtip2ShowPosition").HasChildNodes)
                {
                    settings.Qtip2ShowPosition = root.SelectSingleNode("Qtip2ShowPosition").ChildNodes[0].Value.ToString();
                }
                else
                {
                    // A missing position defaults to "center", which the switch below turns into
                    // "top left".
                    settings.Qtip2ShowPosition = "center";
                }

                if (root.SelectSingleNode("Qtip2ShowStlye") != null && root.SelectSingleNode("Qtip2ShowStlye").HasChildNodes)
                {
                    settings.Qtip2ShowStlye = root.SelectSingleNode("Qtip2ShowStlye").ChildNodes[0].Value.ToString();
                }
                else
                {
                    settings.Qtip2ShowStlye = "";
                }

                if (root.SelectSingleNode("ChameleonEnableDragging") != null && root.SelectSingleNode("ChameleonEnableDragging").HasChildNodes)
                {
                    settings.ChameleonEnableDragging = root.SelectSingleNode("ChameleonEnableDragging").ChildNodes[0].Value.ToString();
                }
                else
                {
                    settings.ChameleonEnableDragging = "false";
                }
                // The placeholder value "Choose-a-style" is treated the same as no style and
                // becomes empty.
                if (settings.Qtip2ShowStlye == "Choose-a-style") { settings.Qtip2ShowStlye = ""; }

                // Maps the stored tooltip position to a second value: "center" gives "top left",
                // "top left" gives "center", "rl" and "lr" swap, and anything else gives "top
                // left". For example, a stored "lr" yields tooltipPosition "rl".
                switch (settings.Qtip2ShowPosition)
                {
                    case "center":
                        tooltipPosition = "top left"; break;
                    case "top left": tooltipPosition = "center"; break;
                    case "rl": tooltipPosition = "lr"; break;
                    case "lr": tooltipPosition = "rl"; break;
                    default:
                        tooltipPosition = "top left"; break;
                }
                if (root.SelectSingleNode("SSAutoSlidePause") != null && root.SelectSingleNode("SSAutoSlidePause").HasChildNodes)
                {
                    settings.SSAutoSlidePause = root.SelectSingleNode("SSAutoSlidePause").ChildNodes[0].Value.ToString();
                }
                else
                {
                    // The default pause is "6000", copied as text into the output.
                    settings.SSAutoSlidePause = "6000";
                }

                if (root.SelectSingleNode("OverlayGallery") != null && root.SelectSingleNode("OverlayGallery").HasChildNodes)
                {
                    settings.OverlayGallery = root.SelectSingleNode("OverlayGallery").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.OverlayGallery = "false";
                }
                // The three lightbox flags are read together. If any one node is missing, the
                // catch resets all three to "false", including any value already read
                // successfully.
                try
                {
                    settings.LightboxShowPrint = root.SelectSingleNode("LightboxShowPrint").ChildNodes[0].Value.ToString();
                    settings.LightboxShowEmail = root.SelectSingleNode("LightboxShowEmail").ChildNodes[0].Value.ToString();
                    settings.LightboxSocialSharing = root.SelectSingleNode("LightboxSocialSharing").ChildNodes[0].Value.ToString();
                }
                catch (Exception)
                {
                    settings.LightboxShowPrint = "false";
                    settings.LightboxShowEmail = "false";
                    settings.LightboxSocialSharing = "false";
                }
                if (root.SelectSingleNode("SocialSharingButtons") != null && root.SelectSingleNode("SocialSharingButtons").HasChildNodes)
                {
                    settings.SocialSharingButtons = root.SelectSingleNode("SocialSharingButtons").ChildNodes[0].Value.ToString();
                }
                else
                {
                    settings.SocialSharingButtons = "false";
                }
                if (root.SelectSingleNode("ShowTwitter") != null && root.SelectSingleNode("ShowTwitter").HasChildNodes)
                {
                    settings.ShowTwitter = root.SelectSingleNode("ShowTwitter").ChildNodes[0].Value.ToString();
                }
                else
                {
                    settings.ShowTwitter = "false";
                }
                if (root.SelectSingleNode("ShowFacebook") != null && root.SelectSingleNode("ShowFacebook").HasChildNodes)
                {
                    settings.ShowFacebook = root.SelectSingleNode("ShowFacebook").ChildNodes[0].Value.ToString();
                }
                else
                {
                    settings.ShowFacebook = "false";
                }
                if (root.SelectSingleNode("ShowGooglePlus") != null && root.SelectSingleNode("ShowGooglePlus").HasChildNodes)
                {
                    settings.ShowGooglePlus = root.SelectSingleNode("ShowGooglePlus").ChildNodes[0].Value.ToString();
                }
                else
                {
                    settings.ShowGooglePlus = "false";
                }
                // Runs after every sharing flag has been read, so the portal-wide switch always
                // wins over module settings.
                if (galleryPortalSettings.DisableSharingButtons)
                {
                    settings.SocialSharingButtons = "false";
                    settings.LightboxSocialSharing = "false";
                    settings.ShowGooglePlus = "false";
                    settings.ShowFacebook = "false";
                    settings.ShowTwitter = "false";
                }

                if (root.SelectSingleNode("CSSThemeDisplayStyle") != null && root.SelectSingleNode("CSSThemeDisplayStyle").HasChildNodes)
                {
                    settings.CSSThemeDisplayStyle = root.SelectSingleNode("CSSThemeDisplayStyle").ChildNodes[0].Value.ToString();
                }
                else
                {
                    settings.CSSThemeDisplayStyle = "CLASSIC";
                }
                // The stored display style only extends the skin path. For skin "Skins/Classic",
                // style "DARK" gives "Skins/Classic/DARK", while "CLASSIC" leaves "Skins/Classic".
                CSSThemeDisplayStyle = settings.TGCSSFile;
                // The condition holds for every value except "CLASSIC", including the empty
                // string.
                if (settings.CSSThemeDisplayStyle != "CLASSIC" || settings.CSSThemeDisplayStyle == "")
                {
                    CSSThemeDisplayStyle = settings.TGCSSFile + "/" + settings.CSSThemeDisplayStyle;
                }
                // Turns the effect name into a CreateJS easing expression: "Slide" becomes
                // "createjs.Tween.linear", and any other name is lowercased after
                // "createjs.Ease.", so "Linear" gives "createjs.Ease.linear".
                if (settings.SliderEffect == "Slide")
                {
                    settings.SliderEffect = "createjs.Tween.linear";
                }
                else
                {
                    settings.SliderEffect = "createjs.Ease." + settings.SliderEffect.ToLower();
                }

                // The comparison is case-sensitive, so only the exact text "true" gives "_blank";
                // every other value gives "_self".
                if (settings.NewWindow == "true")
                {
                    settings.NewWindow = "_blank";
                }
                else { settings.NewWindow = "_self"; }

                // Load panel options
                settings.ThumbPanelHeight = root.SelectSingleNode("ThumbPanelHeight").ChildNodes[0].Value.ToString();
                // Panel geometry is required and kept as text. Later arithmetic converts it with
                // Convert.ToInt32, which throws on non-integer values.
                settings.ThumbPanelWidth = root.SelectSingleNode("ThumbPanelWidth").ChildNodes[0].Value.ToString();
                settings.ThumbPanelX = root.SelectSingleNode("ThumbPanelX").ChildNodes[0].Value.ToString();
                settings.ThumbPanelY = root.SelectSingleNode("ThumbPanelY").ChildNodes[0].Value.ToString();
                settings.ThumbDirection = root.SelectSingleNode("ThumbDirection").ChildNodes[0].Value.ToString();
                settings.ThumbPanelInOut = root.SelectSingleNode("ThumbPanelInOut").ChildNodes[0].Value.ToString();
                // The side codes "lr", "rl", "tb" and "bt" are lowercased here so the later
                // comparisons match regardless of how the file stores them.
                settings.ThumbPanelLRTB = root.SelectSingleNode("ThumbPanelLRTB").ChildNodes[0].Value.ToString().ToLower();
                settings.CategoryHeight = root.SelectSingleNode("CategoryHeight").ChildNodes[0].Value.ToString();
                settings.CategoryWidth = root.SelectSingleNode("CategoryWidth").ChildNodes[0].Value.ToString();
                settings.CategoryX = root.SelectSingleNode("CategoryX").ChildNodes[0].Value.ToString();
                settings.CategoryY = root.SelectSingleNode("CategoryY").ChildNodes[0].Value.ToString();
                settings.CategoryDirection = root.SelectSingleNode("CategoryDirection").ChildNodes[0].Value.ToString();
                settings.CategoryInOut = root.SelectSingleNode("CategoryInOut").ChildNodes[0].Value.ToString();
                settings.CategoryLRTB = root.SelectSingleNode("CategoryLRTB").ChildNodes[0].Value.ToString().ToLower();
                settings.ImapgePanelWidth = root.SelectSingleNode("ImapgePanelWidth").ChildNodes[0].Value.ToString();
                settings.ImapgePanelHeight = root.SelectSingleNode("ImapgePanelHeight").ChildNodes[0].Value.ToString();
                settings.ImapgePanelTopX = root.SelectSingleNode("ImapgePanelTopX").ChildNodes[0].Value.ToString();
                settings.ImapgePanelTopY = root.SelectSingleNode("ImapgePanelTopY").ChildNodes[0].Value.ToString();
                settings.CaptionX = root.SelectSingleNode("CaptionX").ChildNodes[0].Value.ToString();
                settings.CaptionY = root.SelectSingleNode("CaptionY").ChildNodes[0].Value.ToString();
                settings.CaptionWidth = root.SelectSingleNode("CaptionWidth").ChildNodes[0].Value.ToString();
                settings.CaptionHeight = root.SelectSingleNode("CaptionHeight").ChildNodes[0].Value.ToString();
                // CaptionLRTB and GalleryCaptionLRTB keep their file casing, so their later ==
                // "top" checks are case-sensitive.
                settings.CaptionLRTB = root.SelectSingleNode("CaptionLRTB").ChildNodes[0].Value.ToString();
                settings.CaptionInOut = root.SelectSingleNode("CaptionInOut").ChildNodes[0].Value.ToString();
                settings.GalleryCaptionX = root.SelectSingleNode("GalleryCaptionX").ChildNodes[0].Value.ToString();
                settings.GalleryCaptionY = root.SelectSingleNode("GalleryCaptionY").ChildNodes[0].Value.ToString();
                settings.GalleryCaptionWidth = root.SelectSingleNode("GalleryCaptionWidth").ChildNodes[0].Value.ToString();
                settings.GalleryCaptionHeight = root.SelectSingleNode("GalleryCaptionHeight").ChildNodes[0].Value.ToString();
                settings.GalleryCaptionLRTB = root.SelectSingleNode("GalleryCaptionLRTB").ChildNodes[0].Value.ToString();
                settings.GalleryCaptionInOut = root.SelectSingleNode("GalleryCaptionInOut").ChildNodes[0].Value.ToString();
                // Each responsive flag is lowercased and defaults to "false"; some are later
                // forced back to "false" when height follows width.
                if (root.SelectSingleNode("SSImageWidthResponsive") != null && root.SelectSingleNode("SSImageWidthResponsive").HasChildNodes)
                {
                    settings.SSImageWidthResponsive = root.SelectSingleNode("SSImageWidthResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.SSImageWidthResponsive = "false";
                }
                if (root.SelectSingleNode("SSImageHeightResponsive") != null && root.SelectSingleNode("SSImageHeightResponsive").HasChildNodes)
                {
                    settings.SSImageHeightResponsive = root.SelectSingleNode("SSImageHeightResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.SSImageHeightResponsive = "false";
                }
                if (root.SelectSingleNode("ThumbPanelWidthResponsive") != null && root.SelectSingleNode("ThumbPanelWidthResponsive").HasChildNodes)
                {
                    settings.ThumbPanelWidthResponsive = root.SelectSingleNode("ThumbPanelWidthResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.ThumbPanelWidthResponsive = "false";
                }
                if (root.SelectSingleNode("ThumbPanelHeightResponsive") != null && root.SelectSingleNode("ThumbPanelHeightResponsive").HasChildNodes)
                {
                    settings.ThumbPanelHeightResponsive = root.SelectSingleNode("ThumbPanelHeightResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.ThumbPanelHeightResponsive = "false";
                }
                if (root.SelectSingleNode("ThumbPanelXResponsive") != null && root.SelectSingleNode("ThumbPanelXResponsive").HasChildNodes)
                {
                    settings.ThumbPanelXResponsive = root.SelectSingleNode("ThumbPanelXResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.ThumbPanelXResponsive = "false";
                }
                if (root.SelectSingleNode("ThumbPanelYResponsive") != null && root.SelectSingleNode("ThumbPanelYResponsive").HasChildNodes)
                {
                    settings.ThumbPanelYResponsive = root.SelectSingleNode("ThumbPanelYResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.ThumbPanelYResponsive = "false";
                }
                if (root.SelectSingleNode("CategoryWidthResponsive") != null && root.SelectSingleNode("CategoryWidthResponsive").HasChildNodes)
                {
                    settings.CategoryWidthResponsive = root.SelectSingleNode("CategoryWidthResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.CategoryWidthResponsive = "false";
                }
                if (root.SelectSingleNode("CategoryHeightResponsive") != null && root.SelectSingleNode("CategoryHeightResponsive").HasChildNodes)
                {
                    settings.CategoryHeightResponsive = root.SelectSingleNode("CategoryHeightResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.CategoryHeightResponsive = "false";
                }
                if (root.SelectSingleNode("CategoryXResponsive") != null && root.SelectSingleNode("CategoryXResponsive").HasChildNodes)
                {
                    settings.CategoryXResponsive = root.SelectSingleNode("CategoryXResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.CategoryXResponsive = "false";
                }
                if (root.SelectSingleNode("CategoryYResponsive") != null && root.SelectSingleNode("CategoryYResponsive").HasChildNodes)
                {
                    settings.CategoryYResponsive = root.SelectSingleNode("CategoryYResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.CategoryYResponsive = "false";
                }
                if (root.SelectSingleNode("CaptionWidthResponsive") != null && root.SelectSingleNode("CaptionWidthResponsive").HasChildNodes)
                {
                    settings.CaptionWidthResponsive = root.SelectSingleNode("CaptionWidthResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.CaptionWidthResponsive = "false";
                }
                if (root.SelectSingleNode("CaptionHeightResponsive") != null && root.SelectSingleNode("CaptionHeightResponsive").HasChildNodes)
                {
                    settings.CaptionHeightResponsive = root.SelectSingleNode("CaptionHeightResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.CaptionHeightResponsive = "false";
                }
                if (root.SelectSingleNode("CaptionXResponsive") != null && root.SelectSingleNode("CaptionXResponsive").HasChildNodes)
                {
                    settings.CaptionXResponsive = root.SelectSingleNode("CaptionXResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.CaptionXResponsive = "false";
                }
                if (root.SelectSingleNode("CaptionYResponsive") != null && root.SelectSingleNode("CaptionYResponsive").HasChildNodes)
                {
                    settings.CaptionYResponsive = root.SelectSingleNode("CaptionYResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.CaptionYResponsive = "false";
                }
                if (root.SelectSingleNode("GalleryCaptionWidthResponsive") != null && root.SelectSingleNode("GalleryCaptionWidthResponsive").HasChildNodes)
                {
                    settings.GalleryCaptionWidthResponsive = root.SelectSingleNode("GalleryCaptionWidthResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.GalleryCaptionWidthResponsive = "false";
                }
                if (root.SelectSingleNode("GalleryCaptionHeightResponsive") != null && root.SelectSingleNode("GalleryCaptionHeightResponsive").HasChildNodes)
                {
                    settings.GalleryCaptionHeightResponsive = root.SelectSingleNode("GalleryCaptionHeightResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.GalleryCaptionHeightResponsive = "false";
                }
                if (root.SelectSingleNode("GalleryCaptionXResponsive") != null && root.SelectSingleNode("GalleryCaptionXResponsive").HasChildNodes)
                {
                    settings.GalleryCaptionXResponsive = root.SelectSingleNode("GalleryCaptionXResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.GalleryCaptionXResponsive = "false";
                }
                if (root.SelectSingleNode("GalleryCaptionYResponsive") != null && root.SelectSingleNode("GalleryCaptionYResponsive").HasChildNodes)
                {
                    settings.GalleryCaptionYResponsive = root.SelectSingleNode("GalleryCaptionYResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.GalleryCaptionYResponsive = "false";
                }
                if (root.SelectSingleNode("ImapgePanelWidthResponsive") != null && root.SelectSingleNode("ImapgePanelWidthResponsive").HasChildNodes)
                {
                    settings.ImapgePanelWidthResponsive = root.SelectSingleNode("ImapgePanelWidthResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.ImapgePanelWidthResponsive = "false";
                }
                if (root.SelectSingleNode("ImapgePanelHeightResponsive") != null && root.SelectSingleNode("ImapgePanelHeightResponsive").HasChildNodes)
                {
                    settings.ImapgePanelHeightResponsive = root.SelectSingleNode("ImapgePanelHeightResponsive").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.ImapgePanelHeightResponsive = "false";
                }
                // Layout preset and fixed/responsive selection default to "off"; an "off" layout
                // type later selects the fixed positioning rules.
                if (root.SelectSingleNode("ChameleonLayoutTypePreset") != null && root.SelectSingleNode("ChameleonLayoutTypePreset").HasChildNodes)
                {
                    settings.ChameleonLayoutTypePreset = root.SelectSingleNode("ChameleonLayoutTypePreset").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.ChameleonLayoutTypePreset = "off";
                }
                if (root.SelectSingleNode("FixedResponsiveLayoutTypeSelect") != null && root.SelectSingleNode("FixedResponsiveLayoutTypeSelect").HasChildNodes)
                {
                    settings.FixedResponsiveLayoutTypeSelect = root.SelectSingleNode("FixedResponsiveLayoutTypeSelect").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.FixedResponsiveLayoutTypeSelect = "off";
                }
                if (root.SelectSingleNode("ImageStretch") != null && root.SelectSingleNode("ImageStretch").HasChildNodes)
                {
                    settings.ImageStretch = root.SelectSingleNode("ImageStretch").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.ImageStretch = "false";
                }
                if (root.SelectSingleNode("LightboxSelection") != null && root.SelectSingleNode("LightboxSelection").HasChildNodes)
                {
                    settings.LightboxSelection = root.SelectSingleNode("LightboxSelection").ChildNodes[0].Value.ToString();
                }
                else
                {
                    // With no selection stored, the PHOTOSWIPE default matches neither lightbox
                    // branch below, so lightboxLibrary stays empty.
                    settings.LightboxSelection = "PHOTOSWIPE";
                }
                // Only these two selections are replaced on mobile clients. All other selections,
                // including PHOTOSWIPE, are kept as they are.
                if (settings.LightboxSelection == "KOELN4"
                    || settings.LightboxSelection == "KQALA2")
                {
                    // Check for mobile device
                    bool isMobile = Request.Browser.IsMobileDevice;
                    // If not then detect a mobile device from the user agent
                    if (!isMobile)
                    {
                        if (!String.IsNullOrEmpty(Request.UserAgent))
                        {
                            // The pattern is case-insensitive and may match anywhere in the agent
                            // string; an agent containing "iPhone", for example, matches
                            // "ip(hone|od)".
                            Regex regex = new Regex("((android|bb\\d+|meego).+mobile|avantgo|bada\\/|blackberry|blazer|compal|elaine|fennec|hiptop|iemobile|ip(hone|od)|ipad|iris|kindle|Android|Silk|lge |maemo|midp|mmp|netfront|opera m(ob|in)i|palm( os)?|phone|p(ixi|re)\\/|plucker|pocket|psp|series(4|6)0|smartphone|symbian|treo|up\\.(browser|link)|vodafone|wap|windows (ce|phone)|xda|xiino)", (RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled));
                            isMobile = regex.IsMatch(Request.UserAgent);
                        }
                    }
                    if (isMobile)
                    {
                        // COLORBOX fails the KOELN4 test below and enters the KQALA2/COLORBOX
                        // branch instead, so a mobile KOELN4 visitor gets the PHOTOSWIPE library
                        // with the colorbox flag set to true.
                        settings.LightboxSelection = "COLORBOX";
                    }
                }
                // Check fullscreen and autohide settings
                if (root.SelectSingleNode("ChameleonFullscreenAutoHide") != null && root.SelectSingleNode("ChameleonFullscreenAutoHide").HasChildNodes)
                {
                    settings.ChameleonFullscreenAutoHide = root.SelectSingleNode("ChameleonFullscreenAutoHide").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.ChameleonFullscreenAutoHide = "false";
                }
                if (root.SelectSingleNode("PlayOnLoad") != null && root.SelectSingleNode("PlayOnLoad").HasChildNodes)
                {
                    settings.PlayOnLoad = root.SelectSingleNode("PlayOnLoad").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.PlayOnLoad = "false";
                }
                if (root.SelectSingleNode("InitialVolume") != null && root.SelectSingleNode("InitialVolume").HasChildNodes)
                {
                    settings.InitialVolume = root.SelectSingleNode("InitialVolume").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    // A missing volume defaults to "80", meaning a percentage before the
                    // conversion below.
                    settings.InitialVolume = "80";
                }
                // Converts a percentage to a fraction: "80" becomes 0.8. ToString("G") follows the
                // current culture, so any comma decimal separator is replaced to give "0.8".
                settings.InitialVolume = (Convert.ToDecimal(settings.InitialVolume) / 100).ToString("G").Replace(",", ".");
                // Defaults the title position to the caption's own Y for the cases where no title
                // row is reserved.
                galleryTitleY = settings.GalleryCaptionY;

                // Reserves a 35 px title row inside the gallery caption box. With Y 20 and height
                // 100 at the top, the title stays at 20 and the caption becomes Y 55, height 65.
                // In every other position the caption keeps Y 20 with height 65 and the title goes
                // to 85, below it.
                if (settings.ShowGalleryTitle == "true")
                {
                    if (settings.GalleryCaptionLRTB == "top")
                    {
                        settings.GalleryCaptionHeight = (Convert.ToInt32(settings.GalleryCaptionHeight) - 35).ToString();
                        galleryTitleY = settings.GalleryCaptionY;
                        settings.GalleryCaptionY = (Convert.ToInt32(settings.GalleryCaptionY) + 35).ToString();
                    }
                    else
                    {
                        settings.GalleryCaptionHeight = (Convert.ToInt32(settings.GalleryCaptionHeight) - 35).ToString();
                        galleryTitleY = (Convert.ToInt32(settings.GalleryCaptionY) + Convert.ToInt32(settings.GalleryCaptionHeight)).ToString();
                    }
                }
                // Applies the same 35 px title reservation to the media caption, using CaptionLRTB
                // and writing captionTitleY.
                captionTitleY = settings.CaptionY;
                if (settings.ShowMediaTitle == "true")
                {
                    if (settings.CaptionLRTB == "top")
                    {
                        settings.CaptionHeight = (Convert.ToInt32(settings.CaptionHeight) - 35).ToString();
                        captionTitleY = settings.CaptionY;
                        settings.CaptionY = (Convert.ToInt32(settings.CaptionY) + 35).ToString();
                    }
                    else
                    {
                        settings.CaptionHeight = (Convert.ToInt32(settings.CaptionHeight) - 35).ToString();
                        captionTitleY = (Convert.ToInt32(settings.CaptionY) + Convert.ToInt32(settings.CaptionHeight)).ToString();
                    }
                }
                // A caption box counts as shown when either its title or its description is not
                // exactly "false".
                bool showCaption = true;
                if (settings.ShowMediaTitle == "false" && settings.ShowMediaDescription == "false")
                {
                    showCaption = false;
                }

                bool showGalleryCaption = true;
                if (settings.ShowGalleryTitle == "false" && settings.ShowGalleryDescription == "false")
                {
                    showGalleryCaption = false;
                }
                settings.ThumbPanelInOut = root.SelectSingleNode("ThumbPanelInOut").ChildNodes[0].Value.ToString();
                settings.ThumbPanelLRTB = root.SelectSingleNode("ThumbPanelLRTB").ChildNodes[0].Value.ToString().ToLower();

                // Thumb panels inside the image area on the left push the left arrow right by the
                // panel width, and on the right push the right arrow. For width 120 on "lr",
                // arrowPositionXleft becomes 120.
                if (settings.ThumbPanelInOut == "In" || settings.ThumbPanelInOut == "In-MN")
                {
                    if (settings.ThumbPanelLRTB == "lr")
                    {
                        arrowPositionXleft += Convert.ToInt32(settings.ThumbPanelWidth);
                    }
                    if (settings.ThumbPanelLRTB == "rl")
                    {
                        arrowPositionXright += Convert.ToInt32(settings.ThumbPanelWidth);
                    }
                }
                // Nested category panels inside the image area add their width to the arrow offset
                // on the same side, on top of any thumb panel offset.
                if (settings.DisplayNestedGalleries == "true")
                {
                    if (settings.CategoryInOut == "In" || settings.CategoryInOut == "In-MN")
                    {
                        if (settings.CategoryLRTB == "lr")
                        {
                            arrowPositionXleft += Convert.ToInt32(settings.CategoryWidth);
                        }
                        if (settings.CategoryLRTB == "rl")
                        {
                            arrowPositionXright += Convert.ToInt32(settings.CategoryWidth);
                        }
                    }
                }

                // Places the play button at the left offset plus half the image panel width; for
                // offset 120 and width 800 this gives 520.
                playPositionXleft = arrowPositionXleft;
                playPositionXleft += (Convert.ToInt32(settings.ImapgePanelWidth) / 2);

                int imagePanelWidth = Convert.ToInt32(settings.ImapgePanelWidth);
                Convert.ToInt32(settings.ImapgePanelHeight);

                // Panel top and left positions are converted once here and used for the button
                // positions below.
                int imagePanelTopY = Convert.ToInt32(settings.ImapgePanelTopY);
                int imagePanelTopX = Convert.ToInt32(settings.ImapgePanelTopX);

                // Reset share button position
                sharingPositionX = imagePanelTopX + imagePanelWidth - 5;

                // With a fixed layout, the share X is converted into a distance from the slider's
                // right edge, and categories are forced to the right side. For slider width 900,
                // panel X 50 and width 800: 50 + 800 - 5 = 845, so X becomes 55. A responsive
                // layout uses 10 instead.
                if (settings.FixedResponsiveLayoutTypeSelect == "off")
                {
                    layoutResponsive = "false";
                    settings.CategoryLRTB = "rl";
                    sharingPositionX = Convert.ToInt32(settings.SSImageWidth) - sharingPositionX;
                }
                else
                {
                    layoutResponsive = "true";
                    sharingPositionX = 10;
                }

                // The button column starts 10 px below the image panel's top edge.
                sharingPositionY = imagePanelTopY + 10;

                // Position under the gallery caption
                if (showGalleryCaption)
                {
                    // Only a caption at the top and inside the image area pushes the buttons down,
                    // by its reduced height plus the 35 px title row when a title is shown.
                    if (settings.GalleryCaptionLRTB == "top" && settings.GalleryCaptionInOut == "In")
                    {
                        sharingPositionY += Convert.ToInt32(settings.GalleryCaptionHeight);
                        if (settings.ShowGalleryTitle == "true")
                        {
                            sharingPositionY += 35; // Add 35 px for the gallery title
                        }
                    }
                }

                // Position under the caption
                if (showCaption)
                {
                    // Applies the same downward shift for a media caption that sits at the top and
                    // inside the panel.
                    if (settings.CaptionLRTB == "top" && settings.CaptionInOut == "In")
                    {
                        sharingPositionY += Convert.ToInt32(settings.CaptionHeight);
                        if (settings.ShowMediaTitle == "true")
                        {
                            sharingPositionY += 35; // Add 35 px for the media title
                        }
                    }
                }

                // Position for side bar
                if (settings.DisplayNestedGalleries == "true"
                    && settings.CategoryInOut == "In"
                    && settings.CategoryLRTB == "rl")
                {
                    // A nested category panel inside the image area on the right moves the buttons
                    // in by its width. This depends on CategoryLRTB, which the fixed layout forced
                    // to "rl" above.
                    sharingPositionX += Convert.ToInt32(settings.CategoryWidth);
                }

                // Position for side thumb panel
                if (settings.ThumbPanelInOut == "In"
                    && settings.ThumbPanelLRTB == "rl")
                {
                    // A thumb panel inside the area on the right moves the buttons in the same
                    // way.
                    sharingPositionX += Convert.ToInt32(settings.ThumbPanelWidth);
                }

                // Update all other positions with the sharing position
                downloadPositionX = sharingPositionX;
                // All the overlay buttons share the share button's X and differ only in Y.
                emailPositionX = sharingPositionX;
                fullscreenPositionX = sharingPositionX;

                // Each visible button shifts the next one down by this height: 45 px, or 35 px for
                // skins whose folder name contains "subtle" in any case.
                int buttonHeight = 45; // Height of a button
                if (settings.TGCSSFile.ToLower().Contains("subtle"))
                {
                    buttonHeight = 35;
                }

                // Buttons stack in a fixed order: share, email, download, fullscreen. Each one
                // moves down only when the one above it is enabled. With share Y 10, height 45 and
                // all three flags on, email is at 55, download at 100 and fullscreen at 145.
                if (settings.SocialSharingButtons.ToLower() == "true")
                {
                    emailPositionY = sharingPositionY + buttonHeight;
                }
                else
                {
                    emailPositionY = sharingPositionY;
                }

                // The download offset is gated on NGShowdescription and the fullscreen offset on
                // NGShowName, and these same flags are written to the output next to each button's
                // position.
                if (settings.NGShowdescription.ToLower() == "true")
                {
                    downloadPositionY = emailPositionY + buttonHeight;
                }
                else
                {
                    downloadPositionY = emailPositionY;
                }


                if (settings.NGShowName.ToLower() == "true")
                {
                    fullscreenPositionY = downloadPositionY + buttonHeight;
                }
                else
                {
                    fullscreenPositionY = downloadPositionY;
                }

                // Centers the arrows vertically and raises them 30 px: for height 500 and top 20,
                // integer maths gives 250 + 20 - 30 = 240.
                int arrowCenterY = Convert.ToInt32(settings.ImapgePanelHeight) / 2;
                arrowCenterY = arrowCenterY + Convert.ToInt32(settings.ImapgePanelTopY) - 30;
                string arrowPositionY = arrowCenterY.ToString();

                // Load thumbnail options
                settings.NGThumbHeight = root.SelectSingleNode("NGThumbHeight").ChildNodes[0].Value.ToString();
                // The nested thumbnail sizes are required and are written to the output as text.
                settings.NGThumbWidth = root.SelectSingleNode("NGThumbWidth").ChildNodes[0].Value.ToString();
                // A missing upload node is tolerated here and defaults to "false".
                try
                {
                    settings.EbnableUserUpload = root.SelectSingleNode("EbnableUserUpload").ChildNodes[0].Value.ToString();
                }
                catch (Exception)
                {
                    settings.EbnableUserUpload = "false";
                }
                // Converts a percentage to a fraction with a dot decimal: "70" becomes 0.7 and
                // then "0.7", whatever the server culture.
                var lightboxOpacity = Convert.ToDecimal(settings.LightboxOpacity);
                lightboxOpacity = lightboxOpacity / 100;
                settings.LightboxOpacity = lightboxOpacity.ToString();
                if (settings.LightboxOpacity.Contains(","))
                {
                    settings.LightboxOpacity = settings.LightboxOpacity.Replace(",", ".");
                }
                // A missing node makes the indexer chain throw, and the catch sets "false".
                try { settings.NestedCategory = root.SelectSingleNode("NestedCategory").ChildNodes[0].Value.ToString(); }
                catch (Exception) { settings.NestedCategory = "false"; }

                if (root.SelectSingleNode("HeightReferencesWidth") != null && root.SelectSingleNode("HeightReferencesWidth").HasChildNodes)
                {
                    settings.HeightReferencesWidth = root.SelectSingleNode("HeightReferencesWidth").ChildNodes[0].Value.ToString().ToLower();
                }
                else
                {
                    settings.HeightReferencesWidth = "false";
                }
                // Height follows the width
                if (settings.HeightReferencesWidth == "true")
                {
                    // On this path the slider height becomes a ratio of the width. For example,
                    // "56" becomes "0.56", and the skin offsets below multiply it back by 100.
                    stretchHeight = "false";
                    stretchWidth = "false";
                    var imageHeight = Convert.ToDecimal(settings.SSImageHeight);
                    imageHeight = imageHeight / 100;
                    settings.SSImageHeight = imageHeight.ToString().Replace(",", ".");

                    // Thumbs at the bottom are measured from a 1500 baseline: Y 0 with height 120
                    // gives 1500 - 120 = 1380. The image panel then starts below the thumbs, and
                    // trimTop takes the thumb height.
                    if (settings.ThumbPanelLRTB == "bt")
                    {
                        thumbPanelDirection = "bt";
                        settings.ThumbPanelY = (1500 - (Convert.ToInt32(settings.ThumbPanelY) + Convert.ToInt32(settings.ThumbPanelHeight))).ToString();
                        imagePanelDirection = "bt";
                        settings.ImapgePanelTopY = settings.ThumbPanelHeight;

                        settings.ImapgePanelHeight = "100";
                        settings.ImapgePanelHeightResponsive = "false";
                        trimTop = Convert.ToInt32(settings.ThumbPanelHeight);

                        if (settings.DisplayNestedGalleries.ToLower() == "true")
                        {
                            // A category panel that is also at the bottom pushes the image panel
                            // top down and adds its height to trimTop.
                            if (settings.CategoryLRTB == "bt")
                            {
                                settings.ImapgePanelTopY = (Convert.ToInt32(settings.ImapgePanelTopY) + Convert.ToInt32(settings.CategoryHeight)).ToString();
                                trimTop += Convert.ToInt32(settings.CategoryHeight);
                            }
                        }
                    }
                    else if (settings.ThumbPanelLRTB == "tb")
                    {
                        // Check if the gallery caption is in the same position as the thumb panel
                        if (settings.GalleryCaptionLRTB.ToLower() == "tb")
                        {
                            galleryTitleY = (Convert.ToInt32(galleryTitleY) + Convert.ToInt32(settings.ThumbPanelHeight)).ToString();

                            // categoryDirection is still its initial "tb" at this point, so only
                            // the nested-gallery flag decides whether the category height is
                            // added.
                            if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "tb")
                            {
                                galleryTitleY = (Convert.ToInt32(galleryTitleY) + Convert.ToInt32(settings.CategoryHeight)).ToString();
                            }

                            settings.ImapgePanelHeight = "100";
                            settings.ImapgePanelHeightResponsive = "false";

                            settings.GalleryCaptionY = (Convert.ToInt32(galleryTitleY) + 35).ToString();
                        }


                        // With thumbs at the top, the thumb height is trimmed from the bottom,
                        // plus the category height when categories sit outside the image.
                        trimBottom = Convert.ToInt32(settings.ThumbPanelHeight);

                        // Check for nested category
                        if (settings.DisplayNestedGalleries.ToLower() == "true" && settings.CategoryInOut == "Out")
                        {
                            trimBottom += Convert.ToInt32(settings.CategoryHeight);

                            if (settings.CategoryLRTB == "bt")
                            {
                                settings.ImapgePanelTopY = (Convert.ToInt32(settings.ImapgePanelTopY) + Convert.ToInt32(settings.CategoryHeight)).ToString();
                            }
                        }
                    }
                    else if (settings.ThumbPanelLRTB == "lr" || settings.ThumbPanelLRTB == "rl")
                    {
                        // Side thumbs force the thumb and image panel heights to 100 with
                        // non-responsive flags, and mark thumbsBeside for the output.
                        thumbsBeside = true;

                        settings.ThumbPanelHeight = "100";
                        settings.ThumbPanelHeightResponsive = "false";

                        settings.ImapgePanelHeight = "100";
                        settings.ImapgePanelHeightResponsive = "false";

                        // categoryDirection is still "tb" here, so this applies when the category
                        // is stored as "tb". The category then moves to the right beside the
                        // thumbs, starting at the thumb width, and the thumbs move to Y 0.
                        if (categoryDirection == settings.CategoryLRTB)
                        {
                            settings.CategoryLRTB = "rl";
                            settings.CategoryX = settings.ThumbPanelWidth;
                            settings.ThumbPanelY = "0";
                        }

                        // Uses the thumb height just forced to "100", so the title moves down 100
                        // px, and by a further category height minus 1 when nested galleries show.
                        galleryTitleY = (Convert.ToInt32(galleryTitleY) + Convert.ToInt32(settings.ThumbPanelHeight)).ToString();
                        if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "tb")
                        {
                            galleryTitleY = (Convert.ToInt32(galleryTitleY) + Convert.ToInt32(settings.CategoryHeight) - 1).ToString();
                        }

                        // Category moved to the right
                        if (settings.CategoryLRTB == "rl")
                        {
                            // Moves all four buttons right by the category width. For email X 55
                            // and width 150, each becomes 205.
                            downloadPositionX = fullscreenPositionX = sharingPositionX = emailPositionX = emailPositionX + Convert.ToInt32(settings.CategoryWidth);

                            if (settings.DisplayNestedGalleries == "true")
                            {
                                categoryBesideThumbs = true;
                            }
                        }

                        // Outside categories above or below the image add their height to
                        // trimBottom, and a "tb" category also pushes the image top down. Side
                        // categories widen the right arrow offset and trimLeft instead.
                        if (settings.DisplayNestedGalleries.ToLower() == "true" && settings.CategoryInOut == "Out")
                        {
                            if (settings.CategoryLRTB == "bt" || settings.CategoryLRTB == "tb")
                            {
                                if (settings.CategoryLRTB == "tb")
                                {
                                    settings.ImapgePanelTopY = (Convert.ToInt32(settings.ImapgePanelTopY) + Convert.ToInt32(settings.CategoryHeight)).ToString();
                                }
                                trimBottom += Convert.ToInt32(settings.CategoryHeight);
                            }
                            else
                            {
                                arrowPositionXright += Convert.ToInt32(settings.CategoryWidth);

                                // categoryDirection is still "tb" here, so a left-side category
                                // also adds its height to the bottom trim.
                                if (categoryDirection == "tb" && settings.CategoryLRTB == "lr")
                                {
                                    trimBottom += Convert.ToInt32(settings.CategoryHeight);
                                }

                                trimLeft += Convert.ToInt32(settings.CategoryWidth);
                            }
                        }

                        // Outside thumbs add their width to the left trim, after any category
                        // width.
                        if (settings.ThumbPanelInOut == "Out")
                        {
                            trimLeft += Convert.ToInt32(settings.ThumbPanelWidth);
                        }
                    }

                    // A bottom category uses the same 1500 baseline as bottom thumbs; it is also
                    // the only place categoryDirection becomes "bt", which the skin offsets below
                    // test.
                    if (settings.CategoryLRTB == "bt")
                    {
                        categoryDirection = "bt";
                        settings.CategoryY = (1500 - (Convert.ToInt32(settings.CategoryY) + Convert.ToInt32(settings.CategoryHeight))).ToString();
                    }

                    // On this path the arrows use fixed values, a "bt" direction and
                    // non-responsive flags, replacing the centered position computed earlier.
                    arrowPositionY = "100";
                    arrowDirection = "bt";
                    arrowPositionYResponsive = "false";
                    arrowPositionXResponsive = "false";

                    // Offsets so the slider sits above or below the other containers
                    if (settings.TGCSSFile == "Skins/Classic")
                    {
                        // The Classic skin sets the open-image height from the thumb side and
                        // category direction. Within this block HeightReferencesWidth is always
                        // "true", so its nested checks always pass. For thumbs on "tb" with a "tb"
                        // category: 127 - 55 + 30 = 102.
                        int openImageHeight = 152;
                        if (settings.ThumbPanelLRTB == "tb")
                        {
                            openImageHeight = 127;

                            if (settings.HeightReferencesWidth == "true")
                            {
                                openImageHeight -= 55;
                                if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "bt")
                                {
                                    openImageHeight += 25;
                                }

                                if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "tb")
                                {
                                    openImageHeight += 30;
                                }
                            }
                        }
                        else if (settings.ThumbPanelLRTB == "bt")
                        {
                            if (settings.HeightReferencesWidth == "true")
                            {
                                openImageHeight -= 55;
                                if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "bt")
                                {
                                    openImageHeight += 25;
                                }
                            }
                        }
                        else if (settings.ThumbPanelLRTB == "lr" || settings.ThumbPanelLRTB == "rl")
                        {
                            openImageHeight = 36;


                            if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "tb")
                            {
                                // SSImageHeight is a ratio here, so "0.56" adds 0.56 × 100 / 2 =
                                // 28 px.
                                openImageHeight += Convert.ToInt32(Convert.ToDecimal(settings.SSImageHeight) * 100 / 2);
                            }


                            if (settings.HeightReferencesWidth == "true")
                            {
                                openImageHeight += 40;
                                if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "tb")
                                {
                                    openImageHeight -= 55;
                                }
                            }
                        }

                        // Only "lr" puts the image at right: 2px; every other thumb side uses
                        // left: 2px. The computed height is written into the inline style.
                        ltOpenImage.Text = "<div style=\"background-image:url(v1x9);background-position: " + (settings.ThumbPanelLRTB == "lr" ? "lr" : "rl") + " bottom;background-repeat: no-repeat;height: " + openImageHeight + "px;position: relative;bottom: 0px;" + (settings.ThumbPanelLRTB == "lr" ? "right: 2px" : "left: 2px") + ";\"></div>";
                    }
                    else if (settings.TGCSSFile == "Skins/Subtle")
                    {
                        // The Subtle skin uses the same structure with its own numbers. For side
                        // thumbs, a nested "tb" category and ratio 0.56: 51 - 15 + 28 - 20 = 44.
                        int openImageHeight = 151;
                        if (settings.ThumbPanelLRTB == "tb")
                        {
                            openImageHeight = 126;

                            if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "tb")
                            {
                                openImageHeight += Convert.ToInt32(Convert.ToDecimal(settings.SSImageHeight) * 100 / 2);
                            }

                            if (settings.HeightReferencesWidth == "true")
                            {
                                openImageHeight -= 55;
                                if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "bt")
                                {
                                    openImageHeight += 25;
                                }
                            }
                        }
                        else if (settings.ThumbPanelLRTB == "bt")
                        {
                            if (settings.HeightReferencesWidth == "true")
                            {
                                openImageHeight -= 55;
                                if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "bt")
                                {
                                    openImageHeight += 25;
                                }
                            }
                        }
                        else if (settings.ThumbPanelLRTB == "lr" || settings.ThumbPanelLRTB == "rl")
                        {
                            openImageHeight = 51;

                            if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "tb")
                            {
                                openImageHeight -= 15;
                                openImageHeight += Convert.ToInt32(Convert.ToDecimal(settings.SSImageHeight) * 100 / 2);
                            }

                            if (settings.HeightReferencesWidth == "true")
                            {
                                if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "bt")
                                {
                                    openImageHeight += 15;
                                }
                                if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "tb")
                                {
                                    openImageHeight -= 20;
                                }
                            }
                        }
                        ltOpenImage.Text = "<div style=\"background-image:url(v1l5);background-position: " + (settings.ThumbPanelLRTB == "lr" ? "lr" : "rl") + " bottom;background-repeat: no-repeat;height: " + openImageHeight + "px;position: relative;bottom: 0px;" + (settings.ThumbPanelLRTB == "lr" ? "right: 2px" : "left: 2px") + ";\"></div>";
                    }
                    else if (settings.TGCSSFile == "Skins/Black")
                    {
                        // The Black skin uses its own numbers; side thumbs give 76 + 23 = 99,
                        // since HeightReferencesWidth is always "true" inside this block.
                        int openImageHeight = 176;
                        if (settings.ThumbPanelLRTB == "tb")
                        {
                            openImageHeight = 141;

                            if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "tb")
                            {
                                openImageHeight += Convert.ToInt32(Convert.ToDecimal(settings.SSImageHeight) * 100 / 2);
                            }

                            if (settings.HeightReferencesWidth == "true")
                            {
                                openImageHeight -= 55;
                                if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "bt")
                                {
                                    openImageHeight += 25;
                                }
                                if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "tb")
                                {
                                    openImageHeight -= 25;
                                }
                            }
                        }
                        else if (settings.ThumbPanelLRTB == "bt")
                        {
                            if (settings.HeightReferencesWidth == "true")
                            {
                                openImageHeight -= 55;
                                if (settings.DisplayNestedGalleries.ToLower() == "true" && categoryDirection == "bt")
                                {
                                    openImageHeight += 25;
                                }
                            }
                        }
                        else if (settings.ThumbPanelLRTB == "lr" || settings.ThumbPanelLRTB == "rl")
                        {
                            openImageHeight = 76;
                            if (settings.HeightReferencesWidth == "true")
                            {
                                openImageHeight += 23;
                            }
                        }
                        ltOpenImage.Text = "<div style=\"background-image:url(v1x9);background-position: " + (settings.ThumbPanelLRTB == "lr" ? "lr" : "rl") + " bottom;background-repeat: no-repeat;height: " + openImageHeight.ToString() + "px;position: relative;bottom: 0px;" + (settings.ThumbPanelLRTB == "lr" ? "right: 2px" : "left: 2px") + ";\"></div>";
                    }
                }

                // WebP output needs both this module setting and a matching Accept header entry
                // below.
                if (root.SelectSingleNode("EnableWebpImages") != null && root.SelectSingleNode("EnableWebpImages").HasChildNodes)
                {
                    settings.EnableWebpImages = root.SelectSingleNode("EnableWebpImages").ChildNodes[0].Value.ToString();
                }
                else
                {
                    settings.EnableWebpImages = "false";
                }

                bool webpSupported = false;
                // Browsers that accept webp send it in the accept header
                if (Request.AcceptTypes != null && settings.EnableWebpImages == "true" && Request.AcceptTypes.Contains("image/webp"))
                {
                    webpSupported = true;
                }

                // Gives "/" for a site at the root, or the virtual directory such as "/app"
                // otherwise.
                var applicationPath = HttpContext.Current.Request.ApplicationPath;
                new SmbItemInitOptions();

                if (settings.LightboxSelection == "KOELN4")
                {
                    // KOELN4 loads the KQALA2 script set in OnPreRender, which also reads
                    // socialMediaBox, created just below.
                    lightboxLibrary = "KQALA2";
                    // The site URL is the request scheme, "://", the authority, and the
                    // application path.
                    var siteUrl = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + HttpContext.Current.Request.ApplicationPath;
                    // Adds a trailing slash only when the path is longer than one character, so
                    // "/" stays "/" and "/app" becomes "/app/".
                    socialMediaBox = new SocialMediaBoxController(applicationPath + (applicationPath.Length == 1 ? string.Empty : "/"), siteUrl);
                    var smbSettingsControl = base.ControlPath.Replace("/Controls/", "/Controls/Settings/SMB_Settings.ascx");

                    // The admin flag is true for superusers and for members of the portal's
                    // administrator role. The culture is passed only on multicultural portals and
                    // is empty otherwise.
                    socialMediaBox.loadSettingsAndPermissions(base.PortalId,
                    base.ModuleId,
                    base.UserId,
                    base.UserInfo.IsSuperUser || base.UserInfo.IsInRole(base.PortalSettings.AdministratorRoleName),
                    isMultiCultural ? cultureCode : "", smbSettingsControl);

                    socialMediaBox.pageURL = Request.Url.AbsoluteUri;
                    // Lightbox options come from the social media box settings. Comments show only
                    // for signed-in users, with UserId -1 meaning anonymous, and every sharing
                    // button is ANDed with the portal switch being off.
                    lightboxOptionsScript = "$(\"#ChameleonGallery" + socialMediaBox.localizedValues + "\');" +
                    ",\n" +
                    "			galleryFileFolder:                    '" + applicationPath +
                    settings.PlayOnLoad +
                    "			showThumbnails:     " + socialMediaBox.smbMainSettings.ShowThumbnails.ToString().ToLower() + "," +
                    ",\n" +
                    "			showDetailsPanel:    " + socialMediaBox.smbMainSettings.showDetailsPanel.ToString().ToLower() + "," +
                    "			//Get comment table columns\n" +
                    "			showComments:                         " +
                    (base.UserId != -1).ToString().ToLower() + "," +
                    "			showCommentForm:                      " + socialMediaBox.smbPermissions.AllowToComment.ToString().ToLower() + "," +
                    "			userPermissionToCommentEdit:          " + socialMediaBox.smbPermissions.CommentEditing.ToString().ToLower() + "," +
                    "			userPermissionToCommentDelete:        " + socialMediaBox.smbPermissions.CommentDeleting.ToString().ToLower() +
                    ",\n" +
                    "			//Get comment table columns\n" +
                    "			showSharingButtons:                   " + (!galleryPortalSettings.DisableSharingButtons && socialMediaBox.smbMainSettings.ShowSocialSharing).ToString().ToLower() + "," +
                    "			showFacebookButton:                  " + (!galleryPortalSettings.DisableSharingButtons && socialMediaBox.smbMainSettings.ShowFacbook).ToString().ToLower() + ",\n" +
                    "			showGooglePlusButton:                " + (!galleryPortalSettings.DisableSharingButtons && socialMediaBox.smbMainSettings.ShowGooglePlus).ToString().ToLower() + ",\n" +
                    "			showTwitterButton:                   " + (!galleryPortalSettings.DisableSharingButtons && socialMediaBox.smbMainSettings.ShowTwitter).ToString().ToLower() + ",\n" +
                    "			showLinkedinButton:                  " + (!galleryPortalSettings.DisableSharingButtons && socialMediaBox.smbMainSettings.ShowLinkedin).ToString().ToLower() + ",\n" +
                    "			showPinterestButton:                 " + (!galleryPortalSettings.DisableSharingButtons && socialMediaBox.smbMainSettings.ShowPinterst).ToString().ToLower();
                }
                else if (settings.LightboxSelection == "KQALA2" || settings.LightboxSelection == "COLORBOX")
                {
                    // Lite lightbox settings are read per portal and module from the database on
                    // each request in this branch.
                    smbLiteSettings = SmbLiteSettingsDataDB.GetSmbLiteSettings(base.PortalId, base.ModuleId);

                    int resizeDuration = 0;

                    // Settings for transition duration
                    switch (smbLiteSettings.WrapperResizeDuration)
                    {
                        // FAST maps to 200 ms and SLOW to 500 ms; any other value leaves the
                        // duration at 0.
                        case WrapperResizeDurationValues.FAST: resizeDuration = 200; break;
                        case WrapperResizeDurationValues.SLOW: resizeDuration = 500; break;
                    }

                    // Both KQALA2 and COLORBOX use the PHOTOSWIPE script set; the first value
                    // appended below tells them apart.
                    lightboxLibrary = "PHOTOSWIPE";
                    string resourceFile = applicationPath + "/DesktopModules/LanraVexGallery";
                    // Looks up a resource string and escapes it for placement inside a JavaScript
                    // string literal.
                    Func<string, string> localizedText = key => StringHelpers.escapeJavaScriptString(Localization.GetString(key, resourceFile));

                    // Starts with "true" for COLORBOX and "false" otherwise, then the resize
                    // duration; each sharing flag is false whenever the portal disables sharing.
                    lightboxExtraScript = (settings.LightboxSelection == "COLORBOX").ToString().ToLower() + "," +
                        resizeDuration.ToString() + "," +
                        settings.PlayOnLoad +
                        ",\n" +
                        "			galleryFileFolder:                    '" + applicationPath +
                        (settings.LightboxSelection == "COLORBOX").ToString().ToLower() + "," +
                        "			//Get comment table columns\n" +
                        (!galleryPortalSettings.DisableSharingButtons && smbLiteSettings.ShowFacbook).ToString().ToLower() + "," +
                        (!galleryPortalSettings.DisableSharingButtons && smbLiteSettings.ShowGooglePlus).ToString().ToLower() + "," +
                        (!galleryPortalSettings.DisableSharingButtons && smbLiteSettings.ShowTwitter).ToString().ToLower() + "," +
                        (!galleryPortalSettings.DisableSharingButtons && smbLiteSettings.ShowLinkedin).ToString().ToLower() + "," +
                        (!galleryPortalSettings.DisableSharingButtons && smbLiteSettings.ShowPinterst).ToString().ToLower() +
                        ",\n" +
                        localizedText("") +
                        localizedText("") +
                        localizedText("") +
                        localizedText("") +
                        localizedText("") +
                        localizedText("") +
                        localizedText("") +
                        localizedText("") +
                        localizedText("") +
                        localizedText("") +
                        localizedText("") +
                        localizedText("") +
                        localizedText("") +
                        localizedText("") +
                        localizedText("") +
                        localizedText("");
                }

                // The mobile skin replaces the open-image literal with localized text and skips
                // building the main output, so ltChameleonScript keeps its markup value.
                if (mobileSkin)
                {
                    ltOpenImage.Text = Localization.GetString("MobileSkin", locfilePath);
                }
                else
                {
                    // Removes "/Controls/" together with its trailing slash, so
                    // "/DesktopModules/Gallery/Controls/" becomes "/DesktopModules/Gallery".
                    string controlFolder = base.ControlPath.Replace("/Controls/", "");
                    // All computed values are appended as text with nothing between them, so the
                    // output depends on each value's exact string form and on their order.
                    // Reordering, adding or removing a term changes what the page receives, and
                    // some values, such as controlFolder and the thumbnail size, appear more than
                    // once.
                    ltChameleonScript.Text = ModulNr +
                        controlFolder +
                        base.TabId +
                        webpSupported.ToString().ToLowerInvariant() +
                        controlFolder +
                        settings.SSImageWidth +
                        settings.SSImageHeight +
                        settings.SSImageWidthResponsive +
                        stretchHeight +
                        stretchWidth +
                        layoutResponsive +
                        settings.ChameleonEnableDragging.ToLower() +
                        settings.ImageStretch +
                        settings.ImapgePanelWidth +
                        settings.ImapgePanelHeight +
                        settings.ImapgePanelWidthResponsive +
                        settings.ImapgePanelHeightResponsive +
                        imagePanelDirection +
                        settings.ImapgePanelTopX +
                        settings.ImapgePanelTopY +
                        trimTop.ToString() +
                        trimBottom +
                        trimLeft.ToString() +
                        trimRight +
                        settings.ASSInterval +
                        settings.SliderEffect +
                        settings.NGShowdescription.ToLower() +
                        emailPositionX.ToString() +
                        emailPositionY.ToString() +
                        linkText +
                        settings.NGShowName.ToLower() +
                        downloadPositionX.ToString() +
                        downloadPositionY.ToString() +
                        settings.ChameleonFullscreen +
                        fullscreenPositionX.ToString() +
                        fullscreenPositionY.ToString() +
                        settings.TGImageWidth +
                        settings.TGImageHeight +
                        settings.ShowMediaTitleThumbnail.ToLower() +
                        settings.ThumbDirection +
                        settings.Qtip2Show.ToLower() +
                        settings.Qtip2ShowTitle.ToLower() +
                        settings.Qtip2ShowDescription.ToLower() +
                        tooltipPosition +
                        settings.Qtip2ShowPosition +
                        settings.Qtip2ShowStlye +
                        settings.ThumbPanelWidth +
                        settings.ThumbPanelHeight +
                        settings.ThumbPanelWidthResponsive +
                        settings.ThumbPanelHeightResponsive +
                        thumbPanelDirection +
                        settings.ThumbPanelX +
                        settings.ThumbPanelY +
                        settings.ThumbPanelXResponsive +
                        settings.ThumbPanelYResponsive +
                        settings.ShowMediaDescription.ToLower() +
                        thumbsBeside.ToString().ToLowerInvariant() +
                        categoryBesideThumbs.ToString().ToLowerInvariant() +
                        settings.CaptionWidth +
                        settings.CaptionHeight +
                        settings.CaptionWidthResponsive +
                        settings.CaptionHeightResponsive +
                        settings.CaptionLRTB.ToLower() +
                        settings.CaptionX +
                        settings.CaptionY +
                        settings.CaptionXResponsive +
                        settings.CaptionYResponsive +
                        settings.ShowGalleryDescription.ToLower() +
                        settings.GalleryCaptionHeight +
                        settings.GalleryCaptionWidth +
                        settings.GalleryCaptionHeightResponsive +
                        settings.GalleryCaptionWidthResponsive +
                        settings.GalleryCaptionLRTB.ToLower() +
                        settings.GalleryCaptionX +
                        settings.GalleryCaptionY +
                        settings.GalleryCaptionXResponsive +
                        settings.GalleryCaptionYResponsive +
                        settings.ShowNavigation.ToLower() +
                        arrowDirection +
                        arrowPositionXleft.ToString() +
                        arrowPositionY +
                        arrowPositionXResponsive +
                        arrowPositionYResponsive +
                        arrowDirection +
                        arrowPositionXright.ToString() +
                        arrowPositionY +
                        arrowPositionXResponsive +
                        arrowPositionYResponsive +
                        settings.ShowPlayPause.ToLower() +
                        settings.SSAutoSlidePause +
                        settings.PlayOnLoad +
                        settings.SocialSharingButtons.ToLower() +
                        sharingPositionX.ToString() +
                        sharingPositionY.ToString() +
                        settings.ShowFacebook.ToLower() +
                        settings.ShowGooglePlus.ToLower() +
                        settings.ShowTwitter.ToLower() +
                        settings.DisplayNestedGalleries.ToLower() +
                        settings.NGThumbWidth +
                        settings.NGThumbHeight +
                        settings.CategoryDirection +
                        settings.CategoryHeight +
                        settings.CategoryWidth +
                        settings.CategoryHeightResponsive +
                        settings.CategoryWidthResponsive +
                        categoryDirection +
                        settings.CategoryLRTB +
                        settings.CategoryX +
                        settings.CategoryY +
                        settings.CategoryXResponsive +
                        settings.CategoryYResponsive +
                        settings.ShowMediaTitle.ToLower() +
                        settings.CaptionLRTB.ToLower() +
                        settings.CaptionX +
                        captionTitleY +
                        settings.ShowGalleryTitle.ToLower() +
                        settings.GalleryCaptionLRTB.ToLower() +
                        settings.GalleryCaptionX +
                        galleryTitleY +
                        settings.OpenMediaUrl.ToLower() +
                        settings.NewWindow +
                        settings.NothngOnClick.ToLower() +
                        settings.InitialVolume +
                        base.ModuleId +
                        cultureCode +
                        base.PortalId +
                        settings.LightboxTitle +
                        settings.LightboxDescription +
                        lightboxLibrary +
                        settings.LightboxType +
                        hintText2 +
                        linkText +
                        hintText +
                        settings.LightboxShowPrint.ToLower() +
                        settings.LightboxShowEmail.ToLower() +
                        settings.LightboxSocialSharing.ToLower() +
                        settings.OverlayGallery +
                        lightboxOptionsScript +
                        lightboxExtraScript +
                        galleryViewsInput +
                        controlFolder +
                        base.TabId +
                        base.ModuleId +
                        base.PortalSettings.HomeDirectory +
                        cultureCode +
                        controlFolder +
                        base.PortalId +
                        settings.ImageStretch +
                        settings.ChameleonEnableDragging.ToLower() +
                        settings.ChameleonFullscreenAutoHide +
                        settings.TGImageWidth +
                        settings.TGImageHeight +
                        settings.ShowMediaTitleThumbnail.ToLower() +
                        settings.DisplayNestedGalleries.ToLower() +
                        settings.ChameleonFullscreenAutoHide +
                        settings.ShowMediaDescription.ToLower() +
                        settings.ShowMediaTitle.ToLower() +
                        CSSThemeDisplayStyle;
                }
            }
            catch (Exception exc)
            {
                // The tag differs from Page_Init's so failures in the two stages can be told apart
                // in the log.
                DataAcess.LogException(exc, "DesktopModules_LanraVexGallery_Controls_ChameleonGallery:Load", base.UserId, PortalSettings);
            }
        }
        protected override void OnPreRender(EventArgs e)
        {
            // Registration goes through a resource manager built for this page. OnPreRender runs
            // after Page_Load, so the lightbox and skin choices made there are already set.
            ResourceManager resourceManager = new ResourceManager(this.Page);
            // Cuts ControlPath at "/Controls/", so "/DesktopModules/Gallery/Controls/" gives
            // "/DesktopModules/Gallery". If the path has no "/Controls/", IndexOf returns -1 and
            // Remove throws.
            string modulePath = base.ControlPath.Remove(base.ControlPath.IndexOf("/Controls/"));
            resourceManager.RegisterStyleSheet(modulePath + "/js/edsSpecific/edsDNN.css");
            resourceManager.RegisterStyleSheet(modulePath + "/css/Chameleongallery/ChameleongalleryBaseCSSFile.css");
            // The skin folder appears twice in the path; for "Skins/Classic" the file is at
            // ".../Skins/Classic/Skins/Classic/ChameleongallerySettingsCSSFile.css".
            resourceManager.RegisterStyleSheet(modulePath + "/css/Chameleongallery/" + settings.TGCSSFile + "/" + settings.TGCSSFile + "/ChameleongallerySettingsCSSFile.css");
            resourceManager.RegisterStyleSheet(modulePath + "/css/Chameleongallery/CalmSkin/ChameleongallerySkinCSSFile.css");
            // The tooltip stylesheet and script load only when Qtip2Show is exactly "true",
            // because that value was not lowercased when it was read.
            if (settings.Qtip2Show == "true")
            {
                resourceManager.RegisterStyleSheet(modulePath + "/js/Chameleongallery/smbJS/smbLightboxSettings/LstSLwbzS/smb-css3Settings.css");
            }
            // These base scripts and the viewer script are registered for every lightbox choice,
            // before any lightbox-specific files.
            resourceManager.RegisterScript(modulePath + "/js/va73shell/va73shell.js");
            resourceManager.RegisterScript(modulePath + "/js/edsSpecific/edsDNN.js");
            resourceManager.RegisterScript(modulePath + "/js/edsSpecific/quickload.js");
            resourceManager.RegisterScript(modulePath + "/js/Chameleongallery/smbJS/createjs-2015.05.21.min.js");
            if (settings.Qtip2Show == "true")
            {
                resourceManager.RegisterScript(modulePath + "/js/Chameleongallery/smbJS/smbLightboxSettings/LstSLwbzS/qTip2ThemeConfigFile.js.js");
            }
            resourceManager.RegisterScript(modulePath + "/js/Chameleongallery/smbJS/Gyjj4bsG3598GuuI.JQ07.js");
            resourceManager.RegisterScript(modulePath + "/js/Chameleongallery/smbJS/smbGalleryViewerMain710v.js");
            // This branch reads socialMediaBox settings; Page_Load assigns "KQALA2" only in the
            // KOELN4 branch, which also builds that object.
            if (lightboxLibrary == "KQALA2")
            {
                resourceManager.RegisterStyleSheet(modulePath + "/js/Chameleongallery/smbJS/smbLightboxSettings/LstSLwbzS/smbLightboxSettings/smbLSWBgalaxyCSS3.css");
                resourceManager.RegisterStyleSheet(modulePath + "/js/Chameleongallery/smbJS/smbLightboxSettings/LstSLwbzS/smbLightboxSettings/smbLSWBgalaxy_FontAwesome47.css");
                // External sharing widgets are added one per enabled network, and none at all when
                // the portal disables sharing.
                if (!galleryPortalSettings.DisableSharingButtons)
                {
                    if (socialMediaBox.smbMainSettings.ShowTwitter)
                    {
                        resourceManager.ExplicitlyRegisterScript("<script> !function(d, s, id) { var js, fjs = d.getElementsByTagName(s)[0], p = /^http:/.test(d.location) ? 'http' : 'https'; if (!d.getElementById(id)) { js = d.createElement(s); js.id = id; js.src = p + '://platform.twitter.com/widgets.js'; fjs.parentNode.insertBefore(js, fjs); } }(document, 'script', 'twitter-wjs'); </script>");
                    }
                    if (socialMediaBox.smbMainSettings.ShowGooglePlus)
                    {
                        resourceManager.ExplicitlyRegisterScript("<script> (function() {  var po = document.createElement('script'); po.type = 'text/javascript'; po.async = true;po.src = 'https://apis.google.com/js/plusone.js';  var s = document.getElementsByTagName('script')[0]; s.parentNode.insertBefore(po, s);  })();</script>");
                    }
                    if (socialMediaBox.smbMainSettings.ShowLinkedin)
                    {
                        resourceManager.ExplicitlyRegisterScript("<script src=\"//platform.linkedin.com/in.js\" type=\"text/javascript\">lang: en_US</script>");
                    }
                    if (socialMediaBox.smbMainSettings.ShowPinterst)
                    {
                        resourceManager.ExplicitlyRegisterScript("<script src=\"//assets.pinterest.com/js/pinit.js\" type=\"text/javascript\"></script>");
                    }
                }
                resourceManager.RegisterScript(modulePath + "/js/Chameleongallery/smbJS/smbLightboxSettings/LstSLwbzS/smbLightboxSettings/smbLightbox_palette-slwSetqs2y64.js");
            }
            else if (lightboxLibrary == "PHOTOSWIPE")
            {
                // The PHOTOSWIPE set adds its own viewer script plus the UI and core files, and
                // registers its stylesheet after the sharing widgets.
                resourceManager.RegisterScript(modulePath + "/js/Chameleongallery/smbJS/smbGalleryViewerMainPsWp530c.js");
                resourceManager.RegisterScript(modulePath + "/js/Chameleongallery/smbJS/blaugmammih/bver/miswr/pssswrpck/psv2/photoswipe-ui-default.min-v2.js");
                resourceManager.RegisterScript(modulePath + "/js/Chameleongallery/smbJS/blaugmammih/bver/miswr/pssswrpck/psv2/photoswipe.htmlmin.js");
                // The sharing widgets here follow the lite settings loaded in Page_Load, again
                // suppressed by the portal switch.
                if (!galleryPortalSettings.DisableSharingButtons)
                {
                    if (smbLiteSettings.ShowTwitter)
                    {
                        resourceManager.ExplicitlyRegisterScript("<div id='fb-root'></div><script>(function(d, s, id) {  var js, fjs = d.getElementsByTagName(s)[0];  if (d.getElementById(id)) return;  js = d.createElement(s); js.id = id; js.src = '//connect.facebook.net/en_GB/sdk.js#xfbml=1&version=v2.4';  fjs.parentNode.insertBefore(js, fjs);}(document, 'script', 'facebook-jssdk'));</script>");
                    }
                    if (smbLiteSettings.ShowGooglePlus)
                    {
                        resourceManager.ExplicitlyRegisterScript("<script> (function() {  var po = document.createElement('script'); po.type = 'text/javascript'; po.async = true;po.src = 'https://apis.google.com/js/plusone.js';  var s = document.getElementsByTagName('script')[0]; s.parentNode.insertBefore(po, s);  })();</script>");
                    }
                    if (smbLiteSettings.ShowLinkedin)
                    {
                        resourceManager.ExplicitlyRegisterScript("<script src=\"//platform.linkedin.com/in.js\" type=\"text/javascript\">lang: en_US</script>");
                    }
                    if (smbLiteSettings.ShowPinterst)
                    {
                        resourceManager.ExplicitlyRegisterScript("<script src=\"//assets.pinterest.com/js/pinit.js\" type=\"text/javascript\"></script>");
                    }
                }
                resourceManager.RegisterStyleSheet(modulePath + "/js/Chameleongallery/smbJS/blaugmammih/bver/miswr/pssswrpck/psv2/photoswipe.css");
            }

            // This script is registered last, for every lightbox choice.
            resourceManager.RegisterScript(modulePath + "/js/Chameleongallery/smbJS/otDOMheadbind/k45lkjd.js");
            // Copies the version reported by edsJquery into the field at the end of pre-render.
            jQueryVersion = edsJquery.jQVersion;
        }
    }

}
