/*
 * Each test gets its own copy of the config.db found beside the test binaries and opens it through
 * SqliteDatabase, so the shipped file is never changed. xUnit builds a new instance for every
 * test, which means the constructor copies and configures before each case and Dispose removes the
 * copy after it. The cases cover reading single values, the order of the Appearence rows, updating
 * a row by its id, a profile's insert, load and delete, and how failures are reported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Interop;
using Xunit;

namespace ShutdownTimer.Tests
{
    /// <summary>
    /// The shipped config.db, used through SqliteDatabase as the program uses it.
    /// </summary>
    public class ConfigDatabaseTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID name keeps each test's copy apart, so writes made in one test never reach
        /// another.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private readonly SqliteDatabase database = new SqliteDatabase();

        public ConfigDatabaseTests()
        {
            // The copy must be made before Configure, so every statement runs against the
            // temporary file; File.Copy throws if config.db is missing from the base directory.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.db"), path);
            database.Configure(path);
        }

        public void Dispose()
        {
            // Runs after each test, so no copy is left in the temp folder.
            File.Delete(path);
        }

        [Fact]
        public void StartupReadsTheConfigVersionAndNoRowGivesEmptyText()
        {
            Assert.Equal("4.1", database.QueryScalar("SELECT value FROM System WHERE key = \"configVersion\""));
            Assert.Equal("", database.QueryScalar("SELECT value FROM System WHERE key = \"noSuchKey\""));
        }

        [Fact]
        public void ShippedConfigAppliesTheThemeBeforeTheSchemeAndLocksWithTheEmptyPassword()
        {
            // Start-up applies the Appearence rows as this query gives them; ChangeScheme needs the theme first.
            DataTable appearence = database.ExecuteQuery("SELECT * FROM Appearence");
            Assert.Equal(new[] { "controlTheme", "colourScheme" }, appearence.Rows.Cast<DataRow>().Select(r => (string)r["key"]));

            // The lock compares the hash of what is typed, made as Settings.EncryptText makes it.
            string emptyHash = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(new byte[0]));
            Assert.Equal(emptyHash, database.QueryScalar("SELECT value FROM Privacy WHERE key = \"lockPassword\""));
        }

        [Fact]
        public void SettingsRowIsUpdatedByItsId()
        {
            string id = database.QueryScalar("SELECT id FROM General WHERE key = \"forceClose\"");
            Dictionary<string, string> values = new Dictionary<string, string> { { "value", "1" }, { "key", "forceClose" } };

            // QueryScalar returns the id as text, and that text is put straight into the where
            // clause.
            Assert.True(database.Update("General", values, string.Format("id = {0}", id)));

            Assert.Equal("1", database.QueryScalar("SELECT value FROM General WHERE key = \"forceClose\""));
            // A neighbouring row keeps its value, which shows the update touched only the row with
            // that id.
            Assert.Equal("0", database.QueryScalar("SELECT value FROM General WHERE key = \"rememberOptions\""));
        }

        [Fact]
        public void ProfileIsSavedAndLoadedBackWithItsMinutes()
        {
            Dictionary<string, string> row = new Dictionary<string, string>
            {
                { "Minutes", "15" }, { "FirstVal", "Above" }, { "SecondVal", "80" }, { "ThirdVal", null },
                { "Module", "CPU Usage" }, { "Profile", "2" }
            };
            // ThirdVal is null here, and the insert is still expected to succeed.
            Assert.True(database.InsertRow("Profiles", row));

            DataTable table = database.ExecuteQuery("SELECT * FROM Profiles WHERE Profile = \"2\"");

            DataRow loaded = Assert.Single(table.Rows.Cast<DataRow>());
            // LoadTask takes the minutes only when they come back as an int.
            Assert.IsType<int>(loaded["Minutes"]);
            Assert.Equal(15, loaded["Minutes"]);
            Assert.Equal("CPU Usage", loaded["Module"]);

            // The condition compares Profile with a bare number, while the count query below
            // compares it with quoted text.
            Assert.True(database.DeleteRows("Profiles", "Profile = 2"));
            Assert.Equal("0", database.QueryScalar("SELECT COUNT(*) FROM Profiles WHERE profile = \"2\""));
        }

        [Fact]
        public void FailingCommandsReportFalseAndFailingQueriesThrow()
        {
            Dictionary<string, string> values = new Dictionary<string, string> { { "value", "1" } };

            Assert.False(database.Update("NoSuchTable", values, "id = 1"));
            Assert.False(database.Update("General", new Dictionary<string, string>(), "id = 1"));
            Assert.False(database.InsertRow("Profiles", new Dictionary<string, string> { { "NoSuchColumn", "1" } }));
            // Assert.Throws matches the exact type, so the query must throw a plain Exception and
            // not a subclass of it.
            Assert.Throws<Exception>(() => database.ExecuteQuery("SELECT * FROM NoSuchTable"));
        }
    }
}
