using Xunit;

namespace LanraVexGallery.Tests
{
    /// <summary>
    /// The jobs of the gallery control, through the host page. The script literal has no
    /// separators, so each check reads a run of neighbouring values; white space is taken out.
    /// </summary>
    public class GalleryTests : IClassFixture<Host>
    {
        private readonly Host host;

        public GalleryTests(Host host)
        {
            this.host = host;
        }

        [Fact]
        public void RendersTheLayoutComputedFromTheSettingsFile()
        {
            host.Settings(11, "EnableWebpImages=true", "ThumbPanelInOut=In", "ThumbPanelLRTB=lr", "ThumbPanelWidth=150",
                "CaptionXResponsive=false", "CaptionYResponsive=true", "GalleryCaptionXResponsive=false", "GalleryCaptionYResponsive=true", "InitialVolume");
            string page = host.Get("?mid=11", accept: "image/webp,*/*");

            Assert.Contains("ChameleonGallery11/DesktopModules/LanraVexGallery1true/DesktopModules/LanraVexGallery1000600", page);
            // Fixed layout: sharing at 1000 - (800 - 5) = 205, 10 px below the top plus the
            // 65 px gallery caption and its 35 px title; e-mail, download and fullscreen 45 px apart.
            Assert.Contains("true205110truefalsetrue", page);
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

            Assert.Contains("ChameleonGallery11/DesktopModules/LanraVexGallery1false", host.Get("?mid=11"));
            Assert.Contains("ChameleonGallery1/DesktopModules/LanraVexGallery1false", host.Get("?mid=1", accept: "image/webp,*/*"));
        }
    }
}
