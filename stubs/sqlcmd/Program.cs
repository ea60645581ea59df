// Stand-in for SQL Server's sqlcmd: runs a T-SQL file, in batches split at GO lines, on a database
// of the SQL Server stand-in. Use: sqlcmd -d <database file> -i <script.sql>
using System;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Stubs.SqlServer;

namespace Stubs.Sqlcmd
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string database = args[Array.IndexOf(args, "-d") + 1];
            string input = args[Array.IndexOf(args, "-i") + 1];
            using (var connection = new SqlServerConnection { ConnectionString = "Data Source=" + database })
            {
                connection.Open();
                foreach (string batch in Regex.Split(File.ReadAllText(input), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (batch.Trim().Length == 0)
                        continue;
                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = batch;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
