using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>Registers the module's stylesheets and scripts on its page, each once.</summary>
    public class ResourceManager
    {
        private readonly Page page;

        public ResourceManager(Page page)
        {
            this.page = page;
        }

        /// <summary>A stylesheet link in the page head.</summary>
        public void RegisterStyleSheet(string url)
        {
            if (page.Header.Controls.OfType<HtmlLink>().Any(registered => registered.Href == url))
            {
                return;
            }
            var link = new HtmlLink { Href = url };
            link.Attributes["rel"] = "stylesheet";
            link.Attributes["type"] = "text/css";
            page.Header.Controls.Add(link);
        }

        /// <summary>A script include in the page's form.</summary>
        public void RegisterScript(string url)
        {
            page.ClientScript.RegisterClientScriptInclude(typeof(ResourceManager), url, url);
        }

        /// <summary>Markup written into the page as it is, at the end of its form.</summary>
        public void ExplicitlyRegisterScript(string markup)
        {
            page.ClientScript.RegisterStartupScript(typeof(ResourceManager), markup, markup, false);
        }
    }
}
