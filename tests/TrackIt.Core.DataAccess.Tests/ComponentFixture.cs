using System;
using System.Data.SqlClient;
using System.IO;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess.NHibernateDataAccessImpl;
using TrackIt.Stubs.SqlServer;
using Xunit;

namespace TrackIt.Core.DataAccess.Tests
{
    /// <summary>
    /// The SQL Server stand-in on a fresh database (the component's schema and the tests' tables),
    /// and one DataAccessLocal initialised and registered with component credentials, as a calling
    /// program starts it. Shared by every test class: the component keeps process-wide state.
    /// </summary>
    public sealed class ComponentFixture : IDisposable
    {
        /// <summary>The connection string of the tests' settings file, which names the stand-in's port.</summary>
        public static readonly string ConnectionString = ConfigurationManager.ConnectionInformationConfiguration.Default.ConnectionString;

        private readonly string _folder;

        public ComponentFixture()
        {
            _folder = Path.Combine(Path.GetTempPath(), "trackit-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            string script = Path.Combine(_folder, "schema.sql");
            File.WriteAllText(script,
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DataAccessSchema.sql")) + "\nGO\n"
                + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "TestSchema.sql")));
            int port = int.Parse(new SqlConnectionStringBuilder(ConnectionString).DataSource.Split(',')[1]);
            Server = new StandInServer(port, Path.Combine(_folder, "tests.db"), script);
            Server.Start();

            Credentials = new ComponentCredentials("tests");
            DataAccess = new DataAccessLocal();
            DataAccess.OnInit(Credentials);
            DataAccess.OnRegister();
        }

        public StandInServer Server { get; }

        public SecurityCredentials Credentials { get; }

        public DataAccessLocal DataAccess { get; }

        /// <summary>
        /// Runs one statement on a connection of its own, outside the component, and returns the
        /// first column of the first row (or the rows changed).
        /// </summary>
        public object Sql(string sql, params (string Name, object Value)[] parameters)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                foreach (var p in parameters)
                {
                    command.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
                }
                if (sql.TrimStart().StartsWith("select", StringComparison.OrdinalIgnoreCase))
                {
                    object value = command.ExecuteScalar();
                    return value == DBNull.Value ? null : value;
                }
                return command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            DataAccess.CleanupDatabaseConnections();
            DataAccess.OnDispose();
            Server.Dispose();
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    [CollectionDefinition("Component")]
    public class ComponentCollection : ICollectionFixture<ComponentFixture>
    {
    }
}
