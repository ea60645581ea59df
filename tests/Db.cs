/*
 * Rebuilds the shared test database. Reset deletes the file named by the eSFAEntities connection
 * string and runs esfa.sql from the output directory through the sqlcmd Program. If rows are
 * given, it writes them to a temporary script and runs that as well. Tests run one at a time
 * because every test writes the same file.
 */
using System;
using System.Configuration;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace eSFAApi.Tests
{
    /// <summary>Makes the test database anew from db/esfa.sql through the sqlcmd stand-in, then loads the rows given.</summary>
    internal static class Db
    {
        public const string Clientes =
            "INSERT INTO t_customer (customer_id, name, latitude, longitude) VALUES ('C1', 'Tienda Uno', 14.56, -90.55), ('C2', 'Tienda Dos', 14.6, -90.6), ('C3', 'Tienda Tres', 14.7, -90.7);\n" +
            "INSERT INTO t_item (item_id, description, family_id, family_dsc) VALUES ('A1', 'Agua', 'F1', 'Bebidas'), ('A2', 'Jugo', 'F1', 'Bebidas'), ('P1', 'Pan', 'F2', 'Panaderia');\n";

        public static void Reset(string rows = null)
        {
            // Everything after "Data Source=" is taken as the file path, so the connection string
            // must hold nothing else.
            string file = ConfigurationManager.ConnectionStrings["eSFAEntities"].ConnectionString.Substring("Data Source=".Length);
            File.Delete(file);
            Run(file, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "esfa.sql"));
            if (rows == null)
                return;
            string script = Path.GetTempFileName();
            File.WriteAllText(script, rows);
            Run(file, script);
            File.Delete(script);
        }

        private static void Run(string file, string script) => Stubs.Sqlcmd.Program.Main(new[] { "-d", file, "-i", script });
    }
}
