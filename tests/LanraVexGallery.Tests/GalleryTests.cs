using Xunit;

namespace LanraVexGallery.Tests
{
    public class GalleryTests : IClassFixture<Host>
    {
        private readonly Host host;

        public GalleryTests(Host host)
        {
            this.host = host;
        }

        [Fact]
        public void RendersModuleOneFromTheSampleSettings()
        {
            string page = host.Get("?mid=1");

            Assert.Contains(Host.Strip("ChameleonGallery1/DesktopModules/LanraVexGallery1false/DesktopModules/LanraVexGallery1000600"), page);
            // Sharing at 1000 - (800 - 5) = 205, 10 px below the top plus the 65 px gallery caption and its 35 px title.
            Assert.Contains(Host.Strip("true205110truefalsetrue"), page);
            Assert.Contains(Host.Strip("true205155Link to this imagetrue205200false205245"), page);
            Assert.Contains(Host.Strip("_blankfalse0.810false"), page);
        }
    }
}
