/*
 * Exercises the data-access layer's ODBC DSN creation on unixODBC by pointing it at a test driver
 * registry and a per-test user DSN file, then reading back what was written. The constructor walks
 * up from the test binary folder until it finds stubs/odbc/build/odbcinst.ini, sets ODBCSYSINI to
 * that folder and ODBCINI to a fresh temp file, and Dispose restores both variables and deletes
 * the file. Each test calls CreateTrackItDSN or ConfigureDSN, then parses one section of the
 * ODBCINI file with ReadDsn and compares its key=value pairs.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using TrackIt.Core.DataAccess.NHibernateDataAccessImpl;
using Xunit;

namespace TrackIt.Core.DataAccess.Tests
{
    /// <summary>
    /// ConfigureDSN and CreateTrackItDSN on unixODBC, with the stand-in "SQL Server" setup library
    /// registered in stubs/odbc/build/odbcinst.ini and a user DSN file of each test's own.
    /// </summary>
    [Collection("Component")]
    public class OdbcTests : IDisposable
    {
        private readonly ComponentFixture _fixture;
        /// <summary>
        /// A GUID-named temp path, so each test instance (xUnit builds one per test) writes its own
        /// DSN file and never sees another test's entries.
        /// </summary>
        private readonly string _odbcIni = Path.Combine(Path.GetTempPath(), "trackit-odbc-" + Guid.NewGuid().ToString("N") + ".ini");
        /// <summary>
        /// Read during construction, before the constructor overwrites the variables, so Dispose
        /// can put back the prior values, including null when they were unset.
        /// </summary>
        private readonly string _oldOdbcIni = Environment.GetEnvironmentVariable("ODBCINI");
        private readonly string _oldOdbcSysIni = Environment.GetEnvironmentVariable("ODBCSYSINI");

        public OdbcTests(ComponentFixture fixture)
        {
            _fixture = fixture;
            string folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "stubs", "odbc", "build", "odbcinst.ini")))
            {
                // TrimEnd drops the trailing separator that AppContext.BaseDirectory ends with, so
                // GetDirectoryName yields the parent folder rather than the same folder again.
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            // unixODBC reads the native environment, which Environment.SetEnvironmentVariable does not change on Linux.
            SetEnv("ODBCSYSINI", Path.Combine(folder, "stubs", "odbc", "build"));
            // ODBCINI names the user DSN file, so DSNs added with UserDSNADD are written to
            // _odbcIni.
            SetEnv("ODBCINI", _odbcIni);
        }

        public void Dispose()
        {
            SetEnv("ODBCINI", _oldOdbcIni);
            SetEnv("ODBCSYSINI", _oldOdbcSysIni);
            // File.Delete does not throw when the file was never created, as in a test whose DSN
            // call fails.
            File.Delete(_odbcIni);
        }

        [Fact]
        public void CreateTrackItDSNAddsTheSettingsDsnForTheSqlServerDriver()
        {
            Assert.True(_fixture.DataAccess.CreateTrackItDSN());
            // The settings' DsnAttributes name the stand-in's address, as their connection strings do.
            string server = new SqlConnectionStringBuilder(ComponentFixture.ConnectionString).DataSource;
            // Expects exactly these three keys in this order: Driver, Server taken from the
            // fixture's connection string, and Database.
            Assert.Equal(new[] { "Driver=SQL Server", "Server=" + server, "Database=TrackIt" }, ReadDsn("TrackIt"));
        }

        [Fact]
        public void ConfigureDSNAddsAUserDsnWithTheAttributesGiven()
        {
            // The attributes are NUL-separated key=value pairs ending in a double NUL. DSN= names
            // the section and is not written as a key, while Driver= is added from the driver
            // name.
            Assert.True(_fixture.DataAccess.ConfigureDSN("SQL Server", DsnAction.UserDSNADD,
                "DSN=Reports\0Server=db.example,1433\0Database=Reporting\0Description=monthly reports\0\0"));
            Assert.Equal(new[] { "Driver=SQL Server", "Server=db.example,1433", "Database=Reporting", "Description=monthly reports" },
                ReadDsn("Reports"));
        }

        [Fact]
        public void ConfigureDSNForADriverOdbcinstDoesNotKnowReturnsFalse()
        {
            // An unknown driver makes ConfigureDSN return false and writes no section, so ReadDsn
            // returns an empty list even if the file does not exist.
            Assert.False(_fixture.DataAccess.ConfigureDSN("No Such Driver", DsnAction.UserDSNADD, "DSN=Nowhere\0Server=x\0\0"));
            Assert.Empty(ReadDsn("Nowhere"));
        }

        /// <summary>The key=value lines of one section of the test's ODBCINI file.</summary>
        private IList<string> ReadDsn(string dsn)
        {
            var lines = File.Exists(_odbcIni) ? File.ReadAllLines(_odbcIni) : new string[0];
            // SkipWhile finds the [dsn] header, Skip(1) drops it and TakeWhile stops at the next
            // header. Only lines with '=' are kept, trimmed around key and value, so "Server = x"
            // becomes "Server=x". A missing section gives an empty list.
            return lines.SkipWhile(l => l.Trim() != "[" + dsn + "]").Skip(1).TakeWhile(l => !l.TrimStart().StartsWith("["))
                .Where(l => l.Contains('=')).Select(l => l.Substring(0, l.IndexOf('=')).Trim() + "=" + l.Substring(l.IndexOf('=') + 1).Trim())
                .ToList();
        }

        /// <summary>
        /// Keeps the managed and native environments in step; a null value removes the variable
        /// from both.
        /// </summary>
        private static void SetEnv(string name, string value)
        {
            Environment.SetEnvironmentVariable(name, value);
            if (value == null)
            {
                unsetenv(name);
            }
            else
            {
                setenv(name, value, 1);
            }
        }

        /// <summary>
        /// Binds to glibc by its soname, so these tests need Linux with glibc. An overwrite of 1
        /// replaces an existing value.
        /// </summary>
        [DllImport("libc.so.6")]
        private static extern int setenv(string name, string value, int overwrite);

        [DllImport("libc.so.6")]
        private static extern int unsetenv(string name);
    }
}
