using System;
using System.Configuration;
using System.Reflection;
using DotNetNuke.Entities.Portals;
using Mono.Data.Sqlite;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// The module's data access, on the platform's database (connection string SiteSqlServer).
    /// The tables are in LanraVexGallery.sql.
    /// </summary>
    public static class DataAcess
    {
        /// <summary>The view count of a gallery, 0 where it has no row.</summary>
        public static int SelectGallery(int galleryId)
        {
            using (var connection = Open())
            {
                object views = Command(connection, "SELECT Views FROM LanraVexGallery_GalleryViews WHERE GalleryID = @p0", galleryId).ExecuteScalar();
                return views == null ? 0 : Convert.ToInt32(views);
            }
        }

        /// <summary>Writes a row to the module's error log.</summary>
        public static void LogException(Exception exc, string location, int userId, PortalSettings portalSettings)
        {
            using (var connection = Open())
            {
                Command(connection, "INSERT INTO LanraVexGallery_ErrorLog (LogTime, PortalID, UserID, Location, Exception) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    DateTime.UtcNow.ToString("s"), portalSettings.PortalId, userId, location, exc.ToString()).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The first row of a query as a T whose properties take the columns of the same name;
        /// a new T where the query has no row.
        /// </summary>
        internal static T SelectRow<T>(string sql, params object[] values) where T : new()
        {
            var item = new T();
            using (var connection = Open())
            using (var reader = Command(connection, sql, values).ExecuteReader())
            {
                if (reader.Read())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        PropertyInfo property = typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        if (property != null)
                        {
                            object value = reader.GetValue(i);
                            property.SetValue(item, property.PropertyType.IsEnum
                                ? Enum.Parse(property.PropertyType, Convert.ToString(value))
                                : Convert.ChangeType(value, property.PropertyType));
                        }
                    }
                }
            }
            return item;
        }

        private static SqliteConnection Open()
        {
            var connection = new SqliteConnection(ConfigurationManager.ConnectionStrings["SiteSqlServer"].ConnectionString);
            connection.Open();
            return connection;
        }

        // The values go in as the parameters @p0, @p1, ...
        private static SqliteCommand Command(SqliteConnection connection, string sql, params object[] values)
        {
            var command = new SqliteCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return command;
        }
    }
}
