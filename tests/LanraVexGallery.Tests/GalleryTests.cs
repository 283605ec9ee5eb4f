/*
 * Each test drives the running site through the shared Host: it writes a module's settings file
 * with Host.Settings, adds database rows with Host.Sql, requests the page with Host.Get, and
 * matches fragments of the white-space-free response. Every test uses its own module ids, because
 * files and rows are never removed between tests. Tests that change state the whole site sees
 * restore it in a finally block: portal rows, which CacheController keeps until the application
 * restarts, and the locale list in web.config. A request that fails comes back as an empty string,
 * so it shows up as a failed Contains rather than an exception.
 */
using Xunit;

namespace LanraVexGallery.Tests
{
    /// <summary>
    /// The jobs of the gallery control, through the host page. The script literal has no
    /// separators, so each check reads a run of neighbouring values; white space is taken out.
    /// </summary>
    public class GalleryTests : IClassFixture<Host>
    {
        /// <summary>
        /// A single Host serves every test in the class, so the site process, its database and its
        /// settings folder stay in place from one test to the next.
        /// </summary>
        private readonly Host host;

        public GalleryTests(Host host)
        {
            this.host = host;
        }

        [Fact]
        public void RendersTheLayoutComputedFromTheSettingsFile()
        {
            // The last argument has no "=", so Host.Settings removes the InitialVolume node from
            // the copied sample instead of setting it.
            host.Settings(11, "EnableWebpImages=true", "ThumbPanelInOut=In", "ThumbPanelLRTB=lr", "ThumbPanelWidth=150",
                "CaptionXResponsive=false", "CaptionYResponsive=true", "GalleryCaptionXResponsive=false", "GalleryCaptionYResponsive=true", "InitialVolume");
            // The Accept header offers webp. The value right after the module path reads true only
            // here; the same module without webp in Accept, and module 1 with it, both read false.
            string page = host.Get("?mid=11", accept: "image/webp,*/*");

            Assert.Contains("ChameleonGallery11/DesktopModules/LanraVexGallery1true/DesktopModules/LanraVexGallery1000600", page);
            // Fixed layout: sharing at 1000 - (800 - 5) = 205, 10 px below the top plus the
            // 65 px gallery caption and its 35 px title; e-mail, download and fullscreen 45 px apart.
            Assert.Contains("true205110truefalsetrue", page);
            // Expected text that has spaces goes through Host.Strip as well, because Get strips
            // all white space from the page.
            Assert.Contains(Host.Strip("true205155Link to this imagetrue205200false205245"), page);
            // The inside thumb panel on the left pushes the left arrow in by its width; the
            // arrows sit at 400 / 2 - 30; then the play button, its pause and play-on-load.
            Assert.Contains("truetb150170falsefalsetb0170falsefalsetrue6000false", page);
            // Each caption loses 35 px to its title; its X and Y responsive flags follow.
            Assert.Contains("80065falsefalsebottom0300falsetrue", page);
            Assert.Contains("true65800falsefalsetop045falsetrue", page);
            Assert.Contains("truebottom0365truetop010", page);
            Assert.Contains("5000createjs.Ease.quad", page);
            // Link target, then the volume (80 where the node is missing) as a fraction and no culture code.
            Assert.Contains("false_blankfalse0.8110false", page);
            Assert.Contains(Host.Strip("Use the arrows to browse the galleryLink to this imageClick an image to see it larger"), page);

            // An inside category panel on the left pushes the left arrow in by its width.
            host.Settings(13, "DisplayNestedGalleries=true", "CategoryInOut=In", "CategoryLRTB=lr");
            // Module 13 keeps the sample's thumb panel and adds a category panel, so the left
            // arrow moves in by the category width instead.
            Assert.Contains("truetb200170falsefalsetb0170falsefalse", host.Get("?mid=13"));

            Assert.Contains("ChameleonGallery11/DesktopModules/LanraVexGallery1false", host.Get("?mid=11"));
            Assert.Contains("ChameleonGallery1/DesktopModules/LanraVexGallery1false", host.Get("?mid=1", accept: "image/webp,*/*"));
        }

        [Fact]
        public void CarriesTheCultureCodeOnlyWhenThePortalHasSeveralLocales()
        {
            // With no nodes, Settings writes an unchanged copy of the module 1 sample.
            host.Settings(12);
            try
            {
                // Restart writes both locales into web.config, which restarts the application, and
                // then polls until a de-DE request carries the code.
                host.Restart("en-US,de-DE", () => host.Get("?mid=12", acceptLanguage: "de-DE").Contains("de-DE"));
                string page = host.Get("?mid=12", acceptLanguage: "de-DE");

                // With two locales, the culture code follows the module id where the single-locale
                // page of module 11 has none.
                Assert.Contains("_blankfalse0.812de-DE0false", page);
                Assert.Contains("/Portals/0/de-DE/DesktopModules/LanraVexGallery0", page);
            }
            finally
            {
                // Putting back the single locale, and waiting until the code is gone, keeps later
                // tests on the default page.
                host.Restart("en-US", () => !host.Get("?mid=12", acceptLanguage: "de-DE").Contains("de-DE"));
            }
        }

        [Fact]
        public void HeightFollowingWidthFlipsTheBottomPanelsAndOpensTheSkinsOverlay()
        {
            host.Settings(21, "HeightReferencesWidth=true", "SSImageHeight=56", "ThumbPanelLRTB=bt", "ThumbPanelY=0",
                "FixedResponsiveLayoutTypeSelect=on", "DisplayNestedGalleries=true", "CategoryLRTB=bt");
            // Module 22 checks the classic background with a left-right thumb panel and a skin,
            // and ends at 99 px instead of 122 px.
            host.Settings(22, "HeightReferencesWidth=true", "ThumbPanelLRTB=lr", "CSSFile=Skins/Black");
            string page = host.Get("?mid=21");

            // The height becomes a fraction of the width, in a responsive layout.
            Assert.Contains("10000.56falsefalsefalsetrue", page);
            // Measured from the bottom, the image panel starts past the 100 px thumbs and 100 px
            // category, and the same is trimmed.
            Assert.Contains("800100falsefalsebt02002000005000", page);
            // Both bottom panels measure Y from the bottom: 1500 - (0 + 100).
            Assert.Contains("1000100falsefalsebt01400falsefalse", page);
            Assert.Contains("tb100200falsefalsebtbt01400falsefalse", page);
            Assert.Contains("truebt0100falsefalsebt0100falsefalse", page);
            Assert.Contains("true10110truefalsetrue", page);
            // Classic: 152 - 55 for height following width, + 25 for a bottom category.
            Assert.Contains("ChameleonGallery\"><divstyle=\"background-image:url(v1x9);background-position:rlbottom;background-repeat:no-repeat;height:122px;position:relative;bottom:0px;left:2px;\"></div></div>", page);
            Assert.Contains("background-position:lrbottom;background-repeat:no-repeat;height:99px;position:relative;bottom:0px;right:2px;", host.Get("?mid=22"));
        }

        [Fact]
        public void MobileSkinShowsItsTextInsteadOfTheGallery()
        {
            host.Settings(31, "MobileSkin=true");
            string page = host.Get("?mid=31");

            Assert.Contains(Host.Strip("ChameleonGallery\">Open the gallery in the full site to browse it</div>"), page);
            // The gallery's own markup, which starts with the module id and a slash, must not
            // appear at all.
            Assert.DoesNotContain("ChameleonGallery31/", page);
        }

        [Fact]
        public void FullSocialMediaBoxTakesTheModulesRowAndTheAnonymousVisitorsPermissions()
        {
            host.Settings(41, "LightboxSelection=KOELN4");
            // SelectRow matches columns to SmbMainSettings properties by name. As the assertions
            // below read this row: thumbnails on, details off, sharing on, and Facebook, Google+,
            // Twitter, LinkedIn, Pinterest 0, 1, 1, 0, 1.
            host.Sql("INSERT INTO LanraVexGallery_SmbSettings VALUES (0, 41, 1, 0, 1, 0, 1, 1, 0, 1)");
            string page = host.Get("?mid=41");

            // The seven localized option texts, escaped for JavaScript and joined with commas in
            // the order of localizedKeys, open the box's script call.
            Assert.Contains(Host.Strip("$(\"#ChameleonGalleryThumbnails,Details,Comments,Write a comment,Edit,Delete,Share');"), page);
            Assert.Contains("showThumbnails:true,,showDetailsPanel:false,", page);
            // Every comment right is false: the stub visitor has UserId -1 and no roles, and
            // loadSettingsAndPermissions grants rights only to a signed-in user or an
            // administrator.
            Assert.Contains("showComments:false,showCommentForm:false,userPermissionToCommentEdit:false,userPermissionToCommentDelete:false,", page);
            Assert.Contains("showSharingButtons:true,showFacebookButton:false,showGooglePlusButton:true,showTwitterButton:true,showLinkedinButton:false,showPinterestButton:true", page);
            Assert.Contains("falsefalseKQALA2Image", page);
            Assert.Contains("smbLightboxSettings/smbLSWBgalaxyCSS3.css", page);
            Assert.Contains("smbLightboxSettings/smbLSWBgalaxy_FontAwesome47.css", page);
            Assert.Contains("smbLightboxSettings/smbLightbox_palette-slwSetqs2y64.js", page);
            // A network's script is added only where its flag is on, so LinkedIn's is missing.
            Assert.Contains("platform.twitter.com/widgets.js", page);
            Assert.Contains("apis.google.com/js/plusone.js", page);
            Assert.Contains("assets.pinterest.com/js/pinit.js", page);
            Assert.DoesNotContain("platform.linkedin.com", page);
            Assert.DoesNotContain("photoswipe", page);
        }

        [Fact]
        public void LiteLightboxTakesTheModulesLiteRowAndMobileVisitorsFallBackToColorbox()
        {
            host.Settings(51);
            // SelectRow turns the text 'SLOW' into the WrapperResizeDuration enum with Enum.Parse;
            // a text naming no member would throw.
            host.Sql("INSERT INTO LanraVexGallery_SmbLiteSettings VALUES (0, 51, 'SLOW', 0, 0, 1, 0, 1)");
            host.Settings(52, "LightboxSelection=KOELN4");
            // Only the key and the duration are given; 'FAST' takes the same Enum.Parse path.
            host.Sql("INSERT INTO LanraVexGallery_SmbLiteSettings (PortalID, ModuleID, WrapperResizeDuration) VALUES (0, 52, 'FAST')");
            string page = host.Get("?mid=51");

            Assert.Contains("falsefalsePHOTOSWIPEImage", page);
            Assert.Contains("false,500,false,galleryFileFolder:'/false,//Getcommenttablecolumnsfalse,false,true,false,true,/DesktopModules/LanraVexGallery151", page);
            Assert.Contains("psv2/photoswipe.css", page);
            Assert.Contains("smbJS/smbGalleryViewerMainPsWp530c.js", page);
            Assert.Contains("psv2/photoswipe-ui-default.min-v2.js", page);
            Assert.Contains("psv2/photoswipe.htmlmin.js", page);
            Assert.Contains("connect.facebook.net", page);
            Assert.Contains("assets.pinterest.com/js/pinit.js", page);
            Assert.DoesNotContain("plusone.js", page);
            Assert.DoesNotContain("platform.linkedin.com", page);

            // Module 52 is set to KOELN4, yet a mobile user agent gets the same lightbox marker as
            // module 51 and no palette script of the full box.
            page = host.Get("?mid=52", "Mozilla/5.0 (iPhone; CPU iPhone OS 17_0 like Mac OS X) Mobile/15E148");
            Assert.Contains("falsefalsePHOTOSWIPEImage", page);
            Assert.Contains("true,200,false,galleryFileFolder:'/true,", page);
            Assert.DoesNotContain("smbLightbox_palette", page);
        }

        [Fact]
        public void PortalSwitchTurnsEverySharingFlagAndScriptOff()
        {
            host.Settings(61, "ShowGooglePlus=true");
            host.Sql("INSERT INTO LanraVexGallery_SmbLiteSettings VALUES (0, 61, 'FAST', 1, 1, 1, 1, 1)");
            host.Settings(62, "LightboxSelection=KOELN4");
            host.Sql("INSERT INTO LanraVexGallery_SmbSettings VALUES (0, 62, 1, 1, 1, 1, 1, 1, 1, 1)");
            // The portal row turns sharing off for portal 0.
            host.Sql("INSERT INTO LanraVexGallery_PortalSettings VALUES (0, 1)");
            try
            {
                // CacheController keeps the portal's settings in HttpRuntime.Cache with no expiry,
                // so the new row shows only after the application restarts. Restart therefore
                // rewrites an unchanged locale list just to force that restart.
                host.Restart("en-US", () => host.Get("?mid=61").Contains("false205110falsefalsefalse"));
                string page = host.Get("?mid=61");

                Assert.Contains("false205110falsefalsefalse", page);
                // Without sharing the e-mail button takes the sharing button's place.
                Assert.Contains(Host.Strip("true205110Link to this image"), page);
                Assert.Contains("falsetruefalsefalse", page);
                Assert.Contains("//Getcommenttablecolumnsfalse,false,false,false,false,", page);
                // The page of module 62 is appended, so that the script checks below cover both
                // lightboxes.
                page += host.Get("?mid=62");
                Assert.Contains("showSharingButtons:false,showFacebookButton:false,showGooglePlusButton:false,showTwitterButton:false,showLinkedinButton:false,showPinterestButton:false", page);
                foreach (string script in new[] { "connect.facebook.net", "platform.twitter.com", "plusone.js", "platform.linkedin.com", "pinit.js" })
                {
                    Assert.DoesNotContain(script, page);
                }
            }
            finally
            {
                host.Sql("DELETE FROM LanraVexGallery_PortalSettings");
                // Deleting the row and restarting again puts the default sharing flags back in the
                // cache for the tests that follow.
                host.Restart("en-US", () => host.Get("?mid=61").Contains("true205110truetruetrue"));
            }
        }

        [Fact]
        public void ServesThePortalSettingsFromTheCacheAfterTheFirstLoad()
        {
            host.Settings(63);
            // This first request caches portal 0's settings. With no row, SelectRow returns a new
            // GalleryPortalSettings, and that default is what gets cached.
            Assert.Contains("true205110truefalsetrue", host.Get("?mid=63"));
            host.Sql("INSERT INTO LanraVexGallery_PortalSettings VALUES (0, 1)");
            try
            {
                // The inserted row is ignored because the cached value is still served. Deleting
                // it afterwards keeps the database in line with that cache, with no restart
                // needed.
                Assert.Contains("true205110truefalsetrue", host.Get("?mid=63"));
            }
            finally
            {
                host.Sql("DELETE FROM LanraVexGallery_PortalSettings");
            }
        }

        [Fact]
        public void FileManagerPageShowsTheGalleryViewsOfItsOwnModule()
        {
            host.Settings(71);
            // This row gives gallery 710 seventeen views, which appear as the 17 before 710 in the
            // hidden input's id.
            host.Sql("INSERT INTO LanraVexGallery_GalleryViews VALUES (710, 17)");
            // The error count is read first, so the check below depends only on this test's
            // requests.
            long errors = Errors("Page_Init");

            Assert.Contains("<inputid=\"G1eobvd_17_710_v01\"type=\"hidden\"value=\"\"/>/DesktopModules/LanraVexGallery171", host.Get("?mid=71&GalleryID=710&GalleryViewsID=71"));
            // Gallery 711 has no row, so SelectGallery returns 0 and the id carries 0.
            Assert.Contains("G1eobvd_0_711_v01", host.Get("?mid=71&GalleryID=711&GalleryViewsID=71"));
            // A GalleryViewsID that names another module gives no views input.
            Assert.DoesNotContain("G1eobvd", host.Get("?mid=71&GalleryID=710&GalleryViewsID=72"));
            // A gallery id that is no number is logged, and the page goes on without the views.
            Assert.DoesNotContain("G1eobvd", host.Get("?mid=71&GalleryID=x&GalleryViewsID=71"));
            // Exactly one new row is logged, under the Page_Init step.
            Assert.Equal(errors + 1, Errors("Page_Init"));
        }

        [Fact]
        public void RegistersTheStyleSheetsAndTheTooltipOnlyWhenQtip2ShowIsExactlyTrue()
        {
            host.Settings(81, "CSSFile=Skins/Black", "Qtip2Show=true");
            // Only the exact text "true" turns the tooltip on; "True" leaves out its stylesheet
            // and script.
            host.Settings(82, "Qtip2Show=True");
            string page = host.Get("?mid=81");

            Assert.Contains("<linkhref=\"/DesktopModules/LanraVexGallery/js/edsSpecific/edsDNN.css\"rel=\"stylesheet\"type=\"text/css\"/>", page);
            Assert.Contains("/DesktopModules/LanraVexGallery/css/Chameleongallery/ChameleongalleryBaseCSSFile.css", page);
            Assert.Contains("/DesktopModules/LanraVexGallery/css/Chameleongallery/Skins/Black/Skins/Black/ChameleongallerySettingsCSSFile.css", page);
            Assert.Contains("/DesktopModules/LanraVexGallery/css/Chameleongallery/CalmSkin/ChameleongallerySkinCSSFile.css", page);
            Assert.Contains("LstSLwbzS/smb-css3Settings.css", page);
            Assert.Contains("<scriptsrc=\"/DesktopModules/LanraVexGallery/js/Chameleongallery/smbJS/smbLightboxSettings/LstSLwbzS/qTip2ThemeConfigFile.js.js\"", page);

            page = host.Get("?mid=82");
            Assert.DoesNotContain("smb-css3Settings.css", page);
            Assert.DoesNotContain("qTip2ThemeConfigFile", page);
        }

        [Fact]
        public void LogsAFailedLoadAndRendersThePageWithoutTheGallery()
        {
            // No test writes a settings file for module 91, and module 92 has an empty GalleryID.
            // The load of each must fail and be logged.
            host.Settings(92, "GalleryID=");
            long errors = Errors("Load");

            string page = host.Get("?mid=91") + host.Get("?mid=92");
            Assert.Contains("</html>", page);
            Assert.DoesNotContain("ChameleonGallery91/", page);
            Assert.DoesNotContain("ChameleonGallery92/", page);
            Assert.Equal(errors + 2, Errors("Load"));
            // SQLite's group_concat joins every logged exception text into the single value that
            // Host.Sql returns. The text names the missing settings file of module 91.
            Assert.Contains("ChameleonGallerySETTINGS91.xml", (string)host.Sql("SELECT group_concat(Exception) FROM LanraVexGallery_ErrorLog"));
        }

        /// <summary>
        /// Counts the error-log rows of one step of the gallery control. SQLite's count comes back
        /// as a 64-bit integer, hence the cast to long.
        /// </summary>
        private long Errors(string step)
        {
            return (long)host.Sql("SELECT count(*) FROM LanraVexGallery_ErrorLog WHERE Location = 'DesktopModules_LanraVexGallery_Controls_ChameleonGallery:" + step + "'");
        }
    }
}
