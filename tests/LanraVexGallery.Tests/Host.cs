using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Mono.Data.Sqlite;

namespace LanraVexGallery.Tests
{
    /// <summary>
    /// The host started by host/start.sh on a site folder and free ports of its own, with
    /// helpers to write a module's settings file and database rows and to request its page.
    /// </summary>
    public sealed class Host : IDisposable
    {
        public static readonly string Repo = FindRepo();
        private readonly string site = Path.Combine(Path.GetTempPath(), "lanravex-site-" + Guid.NewGuid().ToString("N"));
        private readonly int port = FreePort();
        private readonly Process process;

        public Host()
        {
            var start = new ProcessStartInfo("bash", "-c 'mkdir -p \"$SITE\" && exec bash host/start.sh > \"$SITE/host.log\" 2>&1'")
            {
                WorkingDirectory = Repo,
                UseShellExecute = false
            };
            start.EnvironmentVariables["SITE"] = site;
            start.EnvironmentVariables["PORT"] = port.ToString();
            start.EnvironmentVariables["FCGI_PORT"] = FreePort().ToString();
            process = Process.Start(start);
            Until(() => Get("?mid=1").Contains("</html>"), 300);
        }

        /// <summary>
        /// Writes the settings file of a module: the sample of module 1 with each "Node=value"
        /// set, or removed where the value is null.
        /// </summary>
        public void Settings(int moduleId, params string[] nodes)
        {
            var settings = new XmlDocument();
            settings.Load(Path.Combine(Repo, "src/Settings/ChameleonGallerySETTINGS1.xml"));
            foreach (string node in nodes)
            {
                string name = node.Split('=')[0];
                XmlNode element = settings.DocumentElement[name] ?? settings.DocumentElement.AppendChild(settings.CreateElement(name));
                if (node.Contains("="))
                {
                    element.InnerText = node.Substring(name.Length + 1);
                }
                else
                {
                    settings.DocumentElement.RemoveChild(element);
                }
            }
            settings.Save(Path.Combine(site, "DesktopModules/LanraVexGallery/Controls/Settings/ChameleonGallerySETTINGS" + moduleId + ".xml"));
        }

        /// <summary>Runs SQL on the site's database and returns the first value it selects.</summary>
        public object Sql(string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(site, "App_Data/LanraVexGallery.db")))
            {
                connection.Open();
                return new SqliteCommand(sql, connection).ExecuteScalar();
            }
        }

        /// <summary>The page for a query string, with the white space taken out.</summary>
        public string Get(string query, string userAgent = null, string acceptLanguage = "en-US", string accept = "*/*")
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/Default.aspx" + query);
            request.UserAgent = userAgent;
            request.Accept = accept;
            request.Headers["Accept-Language"] = acceptLanguage;
            request.Timeout = 30000;
            try
            {
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return Strip(reader.ReadToEnd());
                }
            }
            catch (WebException)
            {
                return "";
            }
        }

        /// <summary>
        /// Rewrites the site's web.config with the locales given, which restarts the
        /// application, and waits until the page shows the change.
        /// </summary>
        public void Restart(string locales, Func<bool> done)
        {
            string config = File.ReadAllText(Path.Combine(Repo, "host/web.config"));
            File.WriteAllText(Path.Combine(site, "web.config"), config.Replace("value=\"en-US\"", "value=\"" + locales + "\""));
            // A request that comes while the application unloads can be lost.
            Thread.Sleep(3000);
            Until(done, 60);
        }

        public static string Strip(string text)
        {
            return Regex.Replace(text, @"\s", "");
        }

        private static void Until(Func<bool> done, int seconds)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!done() && stopwatch.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(500);
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        private static string FindRepo()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "host/start.sh")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            return folder;
        }

        public void Dispose()
        {
            Process.Start("kill", process.Id.ToString()).WaitForExit();
            process.WaitForExit(30000);
            Directory.Delete(site, true);
        }
    }
}
