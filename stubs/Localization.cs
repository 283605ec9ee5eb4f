// A plain stand-in for the DNN platform API that this module calls; anonymous visitors only, no sign-in.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Xml;

namespace DotNetNuke.Services.Localization
{
    public class LocaleController
    {
        /// <summary>
        /// The locales enabled for the portal: the comma-separated codes of the "EnabledLocales"
        /// app setting. The host serves a single portal, so every portal id gets the same list.
        /// </summary>
        public List<string> GetLocales(int portalId)
        {
            return (ConfigurationManager.AppSettings["EnabledLocales"] ?? "")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(code => code.Trim())
                .ToList();
        }
    }

    public class Localization
    {
        /// <summary>The text of a key in the current UI culture.</summary>
        public static string GetString(string key, string resourceFile)
        {
            return GetString(key, resourceFile, Thread.CurrentThread.CurrentUICulture.Name);
        }

        /// <summary>
        /// The text of a key in a .resx file at a virtual path, from the file of the language
        /// beside it where that holds the key, else from the neutral file. A key without a dot
        /// stands for its ".Text" entry. Null where no file holds the key.
        /// </summary>
        public static string GetString(string key, string resourceFile, string language)
        {
            if (!resourceFile.EndsWith(".resx"))
            {
                resourceFile += ".resx";
            }
            if (!key.Contains("."))
            {
                key += ".Text";
            }
            string text = null;
            if (!string.IsNullOrEmpty(language))
            {
                text = ReadResource(key, resourceFile.Insert(resourceFile.Length - ".resx".Length, "." + language));
            }
            return text ?? ReadResource(key, resourceFile);
        }

        private static string ReadResource(string key, string virtualPath)
        {
            // Resources are read for the current request; outside one there are none.
            HttpContext context = HttpContext.Current;
            string file;
            try
            {
                file = context == null ? null : context.Server.MapPath(virtualPath);
            }
            catch (Exception)
            {
                // A path that ASP.NET refuses to map is no file.
                return null;
            }
            if (file == null || !File.Exists(file))
            {
                return null;
            }
            var resources = new XmlDocument();
            resources.Load(file);
            return resources.DocumentElement.SelectNodes("data")
                .Cast<XmlElement>()
                .Where(data => data.GetAttribute("name") == key)
                .Select(data => data["value"].InnerText)
                .FirstOrDefault();
        }
    }
}
