// A small working replacement for Microsoft Sync Framework 2.1, which no registry serves: the members
// that ProvisionClient calls, working in T-SQL.
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.Synchronization.Data {
    public class DbSyncScopeDescription{
        internal string ScopeName;
        public List<DbSyncTableDescription> Tables = new List<DbSyncTableDescription>();

        public DbSyncScopeDescription(string scopeName){
            ScopeName = scopeName;
        }
    }

    public class DbSyncTableDescription{
        internal string LocalName;
        internal List<string> KeyColumns;
        public string GlobalName { get; set; }
    }
}

namespace Microsoft.Synchronization.Data.SqlServer {
    static class Sql{
        internal static SqlCommand Command(SqlConnection connection, string text, params string[] values){
            if (connection.State == ConnectionState.Closed)
                connection.Open();
            SqlCommand command = new SqlCommand(text, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            return command;
        }

        internal static List<string> Read(SqlConnection connection, string text, string value){
            var values = new List<string>();
            using (SqlDataReader reader = Command(connection, text, value).ExecuteReader())
                while (reader.Read())
                    values.Add(reader.GetString(0));
            return values;
        }
    }

    public static class SqlSyncDescriptionBuilder{
        public static DbSyncTableDescription GetDescriptionForTable(string tableName, SqlConnection connection){
            return new DbSyncTableDescription { LocalName = tableName, GlobalName = tableName,
                KeyColumns = Sql.Read(connection, "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE OBJECTPROPERTY(OBJECT_ID(CONSTRAINT_NAME), 'IsPrimaryKey') = 1 AND TABLE_NAME = @p0 ORDER BY ORDINAL_POSITION", tableName) };
        }
    }

    public class SqlSyncScopeProvisioning{
        SqlConnection connection;
        DbSyncScopeDescription scope;

        public SqlSyncScopeProvisioning(SqlConnection connection, DbSyncScopeDescription scope){
            this.connection = connection;
            this.scope = scope;
        }

        public bool ScopeExists(string scopeName){
            return Sql.Command(connection, "IF OBJECT_ID('scope_info') IS NOT NULL SELECT 1 FROM scope_info WHERE scope_name = @p0", scopeName).ExecuteScalar() != null;
        }

        public void Apply(){
            Sql.Command(connection, "IF OBJECT_ID('scope_info') IS NULL CREATE TABLE scope_info (scope_name sysname, table_name sysname, global_name sysname)").ExecuteNonQuery();
            foreach (DbSyncTableDescription table in scope.Tables){
                string keys = string.Join("", table.KeyColumns.ConvertAll(column => "[" + column + "], "));
                Sql.Command(connection, "SELECT TOP 0 " + keys + "CAST(0 AS bit) AS sync_row_is_tombstone INTO [" + table.LocalName + "_tracking] FROM [" + table.LocalName + "]").ExecuteNonQuery();
                Sql.Command(connection, "INSERT INTO scope_info (scope_name, table_name, global_name) VALUES (@p0, @p1, @p2)", scope.ScopeName, table.LocalName, table.GlobalName).ExecuteNonQuery();
            }
        }
    }

    public class SqlSyncScopeDeprovisioning{
        SqlConnection connection;

        public SqlSyncScopeDeprovisioning(SqlConnection connection){
            this.connection = connection;
        }

        public void DeprovisionScope(string scopeName){
            foreach (string table in Sql.Read(connection, "SELECT table_name FROM scope_info WHERE scope_name = @p0", scopeName))
                Sql.Command(connection, "DROP TABLE [" + table + "_tracking]").ExecuteNonQuery();
            Sql.Command(connection, "DELETE FROM scope_info WHERE scope_name = @p0", scopeName).ExecuteNonQuery();
        }
    }
}
