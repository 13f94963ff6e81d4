// Stand-in for the Microsoft.Data.SqlClient package: the members the add-on calls, over Npgsql and PostgreSQL.
using System;
using System.Data;
using Npgsql;
using NpgsqlTypes;

namespace Microsoft.Data.SqlClient;

public class SqlConnection : IDisposable
{
    internal readonly NpgsqlConnection Npg;
    public SqlConnection(string connectionString) { ConnectionString = connectionString; Npg = new NpgsqlConnection(connectionString); }
    public string ConnectionString { get; private set; }
    public ConnectionState State { get { return Npg.State; } }
    public string DataSource { get { return Npg.Host; } }
    public string Database { get { return Npg.Database; } }
    public void Open() { Npg.Open(); }
    public void Dispose() { Npg.Dispose(); }
}

public class SqlCommand : IDisposable
{
    internal readonly NpgsqlCommand Npg;
    public SqlCommand(string cmdText, SqlConnection connection) { Npg = new NpgsqlCommand(cmdText, connection.Npg); }
    /// <summary>
    /// Parameters is the command itself here, not a SqlParameterCollection.
    /// </summary>
    public SqlCommand Parameters { get { return this; } }
    public CommandType CommandType { get { return Npg.CommandType; } set { Npg.CommandType = value; } }
    public int ExecuteNonQuery() { return Npg.ExecuteNonQuery(); }
    public object ExecuteScalar() { return Npg.ExecuteScalar(); }
    public SqlDataReader ExecuteReader() { return new SqlDataReader(Npg.ExecuteReader()); }
    public void Dispose() { Npg.Dispose(); }

    // text goes untyped, so PostgreSQL converts it as SQL Server would
    public void AddWithValue(string parameterName, object value)
    {
        NpgsqlParameter p = Npg.Parameters.AddWithValue(parameterName.TrimStart('@'), value);
        if (value is string) p.NpgsqlDbType = NpgsqlDbType.Unknown;
    }
}

public class SqlDataReader : IDisposable
{
    readonly NpgsqlDataReader npg;
    internal SqlDataReader(NpgsqlDataReader reader) { npg = reader; }
    public bool Read() { return npg.Read(); }
    public object GetValue(int i) { return npg.GetValue(i); }
    public void Dispose() { npg.Dispose(); }
}

public class SqlDataAdapter
{
    readonly SqlCommand command;
    public SqlDataAdapter(SqlCommand selectCommand) { command = selectCommand; }
    /// <summary>
    /// The library's SqlDataAdapter opens a closed connection for Fill and closes it after; this
    /// stub reads over the connection as it stands.
    /// </summary>
    public int Fill(DataTable dataTable)
    {
        using (NpgsqlDataReader r = command.Npg.ExecuteReader())
            dataTable.Load(r);
        return dataTable.Rows.Count;
    }
}
