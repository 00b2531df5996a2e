using Dapper;
using MySqlConnector;
using System.Collections.Concurrent;

namespace DataLibrary
{
    /// <summary>
    /// Runs the controllers' SQL on the MySQL/MariaDB database named by the setting
    /// TCG_DB_CONNECTION (default: the local tcg_pokellection database).
    /// </summary>
    public class DataAccess
    {
        // Rows loaded under a cache key, kept for the app's life.
        private static readonly ConcurrentDictionary<string, object> cache = new();
        private readonly string connection_string = Environment.GetEnvironmentVariable("TCG_DB_CONNECTION")
            ?? "Server=localhost;Port=3306;Database=tcg_pokellection;User ID=tcg;Password=tcg;";

        public async Task<List<T>> LoadData<T, U>(string sql, U parameters, string cache_key = "")
        {
            if (!string.IsNullOrEmpty(cache_key) && cache.TryGetValue(cache_key, out var cached))
                return (List<T>)cached;

            using var connection = new MySqlConnection(connection_string);
            var rows = (await connection.QueryAsync<T>(sql, parameters)).ToList();
            if (!string.IsNullOrEmpty(cache_key))
                cache[cache_key] = rows;
            return rows;
        }

        /// <summary>
        /// The first column of the first row as text.
        /// </summary>
        public string LoadData_Simple(string sql)
        {
            using var connection = new MySqlConnection(connection_string);
            return connection.ExecuteScalar<string>(sql);
        }

        /// <summary>
        /// Runs the statement and returns the id of the row it inserted (0 when it inserted none).
        /// </summary>
        public int SaveData_ReturnId<T>(string sql, T parameters)
        {
            // LAST_INSERT_ID() is kept per connection, so it is read on the one that inserted.
            using var connection = new MySqlConnection(connection_string);
            connection.Open();
            connection.Execute(sql, parameters);
            return connection.ExecuteScalar<int>("SELECT LAST_INSERT_ID()");
        }

        public void SaveActivity(string uid, int appId, float version, ACTIVITIES activity, string description)
        {
            using var connection = new MySqlConnection(connection_string);
            connection.Execute("INSERT INTO activities (Uid, AppId, Version, Activity, Description) VALUES (@uid, @appId, @version, @activity, @description)",
                new { uid, appId, version, activity = activity.ToString(), description });
        }
    }
}
