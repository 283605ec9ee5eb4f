/*
 * Runs the gallery's comment-permission rules against a fresh SQLite database for each test
 * instance. The constructor makes a unique temp folder, points DataDirectory at it and runs the
 * repository's schema script. Dispose deletes the folder. Each fact loads settings through
 * SocialMediaBoxController and reads back three permission flags.
 */
using System;
using System.Configuration;
using System.IO;
using LanraVex.Modules.LanraVexGallery;
using Mono.Data.Sqlite;
using Xunit;

namespace LanraVexGallery.Tests
{
    /// <summary>Rules that the host's anonymous visitor cannot reach, on a database of their own.</summary>
    public sealed class RuleTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets its own
        /// folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanravex-db-" + Guid.NewGuid().ToString("N"));

        public RuleTests()
        {
            Directory.CreateDirectory(folder);
            // This is set before Execute opens a connection below.
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            Execute(File.ReadAllText(Path.Combine(Host.Repo, "src/LanraVexGallery.sql")));
        }

        [Fact]
        public void SignedInUsersAndAdministratorsMayCommentAndOnlyAdministratorsEditOrDelete()
        {
            // Each expected array follows the order Permissions returns: comment, edit, delete.
            Assert.Equal(new[] { false, false, false }, Permissions(-1, false));
            Assert.Equal(new[] { true, false, false }, Permissions(5, false));
            Assert.Equal(new[] { true, true, true }, Permissions(-1, true));
        }

        private static bool[] Permissions(int userId, bool isAdmin)
        {
            var socialMediaBox = new SocialMediaBoxController("/", "http://127.0.0.1");
            socialMediaBox.loadSettingsAndPermissions(0, 1, userId, isAdmin, "", "/DesktopModules/LanraVexGallery/Controls/Settings/SMB_Settings.ascx");
            SmbPermissions permissions = socialMediaBox.smbPermissions;
            return new[] { permissions.AllowToComment, permissions.CommentEditing, permissions.CommentDeleting };
        }

        private static void Execute(string sql)
        {
            using (var connection = new SqliteConnection(ConfigurationManager.ConnectionStrings["SiteSqlServer"].ConnectionString))
            {
                connection.Open();
                new SqliteCommand(sql, connection).ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // The recursive delete also removes any files the script created inside the folder.
            Directory.Delete(folder, true);
        }
    }
}
