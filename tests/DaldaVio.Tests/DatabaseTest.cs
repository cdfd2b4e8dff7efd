using System.Data.SqlClient;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaldaVio.Tests
{
    /// <summary>Tests that run against the DorteLix database (the SQL Server stand-in).</summary>
    public abstract class DatabaseTest
    {
        protected DatabaseTest()
        {
            string folder = Path.Combine(Path.GetTempPath(), "DorteLixTests");
            Directory.CreateDirectory(folder);
            LicenceKeys.LicenceFile = Path.Combine(folder, "licenceFile.xml");
            ApplicationUsers.LoggedInFile = Path.Combine(folder, "LogInFile.xml");
        }

        /// <summary>Runs SQL with the values as @p0, @p1 ...; returns the first value read.</summary>
        protected static object Sql(string text, params object[] values)
        {
            using (var cn = new SqlConnection(ArmorSecurity.ConnectionStrings.CS))
            {
                var cmd = new SqlCommand(text, cn);
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                cn.Open();
                return cmd.ExecuteScalar();
            }
        }
    }
}
