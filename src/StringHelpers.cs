using System.Web;

namespace LanraVex.Modules.LanraVexGallery
{
    public static class StringHelpers
    {
        /// <summary>Text escaped for a JavaScript string literal; null gives an empty string.</summary>
        public static string escapeJavaScriptString(string text)
        {
            return HttpUtility.JavaScriptStringEncode(text);
        }
    }

    public static class edsJquery
    {
        // The jQuery version that the module's scripts are made for.
        public const string jQVersion = "1.12.4";
    }

    /// <summary>The init options of a lightbox item; the gallery only creates one.</summary>
    public class SmbItemInitOptions
    {
    }
}
