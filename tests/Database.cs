/*
 * Runs one SQL query per call on a new connection and returns the first column of the first row,
 * so tests can check stored rows directly.
 */
using Npgsql;

// Reads the site's PostgreSQL database, where no page shows a result.
public static class Database
{
    /// <summary>
    /// PG_CONNECTION, when set, replaces the built-in connection string.
    /// </summary>
    static readonly string Connection = Environment.GetEnvironmentVariable("PG_CONNECTION") ?? "Host=127.0.0.1;Username=backoffice;Password=backoffice;Database=backoffice";

    public static object Scalar(string sql, params object[] values)
    {
        using var connection = new NpgsqlConnection(Connection);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        // The parameters have no names, so they bind in order to $1, $2 and so on in the SQL.
        foreach (object value in values) command.Parameters.Add(new NpgsqlParameter { Value = value });
        return command.ExecuteScalar();
    }
}
