/*
 * Tests the Sugar wrapper end to end on SQLite. Each test instance gets a database file with a new
 * GUID name. OnSqlite builds Sugar from a SqlSugarConfig and then overwrites its connection to
 * point at that file. Dispose clears the connection pools before deleting the file, since pooled
 * connections keep it open. The tests cover the connection string and its validation, table
 * naming, inserts, reads, paging, updates by key, insert-or-update, async failures and the
 * statement log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using NLog;
using NLog.Targets;
using SqlSugar;
using Web.ModuleContracts.Database;
using Xunit;

namespace Backend.Tests
{
    public class SugarTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        public class MachineRecord
        {
            [SugarColumn(IsPrimaryKey = true)]
            public int RecordId { get; set; }
            public string MachineName { get; set; } = "";
            public int? Temperature { get; set; }
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            File.Delete(_file);
        }

        private Sugar OnSqlite(SqlSugarConfig config)
        {
            var sugar = new Sugar(config);
            var connection = config.GetSugarConfig();
            connection.DbType = SqlSugar.DbType.Sqlite;
            connection.ConnectionString = $"Data Source={_file}";
            sugar.OverwriteConfig(connection);
            return sugar;
        }

        [Fact]
        public void GetSugarConfig_BuildsTheConnectionStringFromTheSettings_AndIsValidRefusesOtherDatabasesAndMissingSqlCredentials()
        {
            var config = new SqlSugarConfig { Host = "srv", InstanceName = "inst", Database = "plant" };
            var builder = new SqlConnectionStringBuilder(config.GetSugarConfig().ConnectionString);
            // Host and InstanceName join as host\instance in Data Source, and with
            // IntegratedSecurity off the user defaults to sa.
            Assert.Equal(@"srv\inst", builder.DataSource);
            Assert.Equal("plant", builder.InitialCatalog);
            Assert.Equal("sa", builder.UserID);

            config.IntegratedSecurity = true;
            builder = new SqlConnectionStringBuilder(config.GetSugarConfig().ConnectionString);
            Assert.True(builder.IntegratedSecurity);
            Assert.Equal("", builder.UserID);
            Assert.Equal("", builder.Password);
            config.Username = "";
            // An empty Username passes while IntegratedSecurity is on but makes IsValid throw once
            // it is off; Assert.Throws requires exactly Exception, not a subclass.
            Assert.True(config.IsValid());
            config.IntegratedSecurity = false;
            Assert.Throws<Exception>(() => config.IsValid());

            config.DbType = SqlSugar.DbType.Sqlite;
            // IsValid throws for a Sqlite DbType, which is why OnSqlite changes only the built
            // ConnectionConfig and leaves the settings' DbType alone.
            Assert.Throws<Exception>(() => config.IsValid());
        }

        [Fact]
        public void Sugar_CreatesTheDatabaseAndTable_InsertsAndReadsRows()
        {
            // With the default settings TestConnection returns false rather than throwing.
            Assert.False(new Sugar(new SqlSugarConfig()).TestConnection());
            var sugar = OnSqlite(new SqlSugarConfig());
            sugar.CreateDatabase();
            Assert.True(File.Exists(_file));
            Assert.True(sugar.TestConnection());

            sugar.CreateTable<MachineRecord>();
            using (var connection = new SqliteConnection($"Data Source={_file}"))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                // notnull is quoted because NOTNULL is an SQLite keyword; each row gives a column
                // name and 1 where the column is NOT NULL.
                command.CommandText = "SELECT name, \"notnull\" FROM pragma_table_info('machine_record')";
                using var reader = command.ExecuteReader();
                var columns = new List<string>();
                while (reader.Read())
                {
                    columns.Add($"{reader.GetString(0)}:{reader.GetInt32(1)}");
                }
                // MachineRecord becomes machine_record and RecordId becomes record_id, and only
                // the int? Temperature column may hold NULL.
                Assert.Equal(["record_id:1", "machine_name:1", "temperature:0"], columns);
            }

            sugar.Insert(new MachineRecord { RecordId = 1, MachineName = "Press" });
            sugar.Insert(new List<MachineRecord>
            {
                new MachineRecord { RecordId = 2, MachineName = "Lathe", Temperature = 40 },
                new MachineRecord { RecordId = 3, MachineName = "Mill" }
            });
            Assert.Equal(3, sugar.GetCount<MachineRecord>());
            var all = sugar.GetAll<MachineRecord>();
            Assert.Equal(["Press", "Lathe", "Mill"], all.Select(r => r.MachineName));
            Assert.Null(all[0].Temperature);
            Assert.Equal(40, all[1].Temperature);

            int total = 0, totalPage = 0;
            var page = sugar.GetPaged<MachineRecord>(2, 2, ref total, ref totalPage);
            Assert.Equal(3, total);
            // Three rows in pages of two give (3 + 2 - 1) / 2 = 2 pages, and page 2 skips two
            // rows, leaving only RecordId 3.
            Assert.Equal(2, totalPage);
            Assert.Equal(3, Assert.Single(page).RecordId);
        }

        [Fact]
        public async Task Sugar_UpdatesByKey_InsertOrUpdateInsertsOnlyNewRows_AndInsertAsyncReportsFailures()
        {
            var sugar = OnSqlite(new SqlSugarConfig());
            sugar.CreateTable<MachineRecord>();
            sugar.InsertOrUpdate(new MachineRecord { RecordId = 1, MachineName = "Press" });
            // Key 1 exists now, so this call updates Press to Press 2 instead of inserting.
            sugar.InsertOrUpdate(new MachineRecord { RecordId = 1, MachineName = "Press 2" });
            await sugar.InsertAsync(new MachineRecord { RecordId = 2, MachineName = "Lathe" });
            // Key 2 already exists, so the insert fails and the awaited Task carries the
            // SqlSugarException.
            await Assert.ThrowsAsync<SqlSugarException>(() => sugar.InsertAsync(new List<MachineRecord> { new MachineRecord { RecordId = 2 } }));
            sugar.Update(new List<MachineRecord> { new MachineRecord { RecordId = 2, MachineName = "Lathe 2", Temperature = 5 } });
            sugar.InsertOrUpdate(new MachineRecord { RecordId = 3, MachineName = "Mill" });
            // In this mixed list, key 1 is updated to Press 3 and key 4 is inserted.
            sugar.InsertOrUpdate(new List<MachineRecord>
            {
                new MachineRecord { RecordId = 1, MachineName = "Press 3" },
                new MachineRecord { RecordId = 4, MachineName = "Drill" }
            });

            var all = sugar.GetAll<MachineRecord>();
            Assert.Equal(["Press 3", "Lathe 2", "Mill", "Drill"], all.Select(r => r.MachineName));
            Assert.Equal(5, all[1].Temperature);
        }

        [Fact]
        public void Sugar_LogsEachStatementWithItsCaller_AndFailures_OnlyWhenEnabled()
        {
            var target = new MemoryTarget { Layout = "${level}|${message}" };
            // With Debug as the minimum level, the statement logs reach the MemoryTarget as
            // level|message lines.
            LogManager.Setup().LoadConfiguration(builder => builder.ForLogger().FilterMinLevel(LogLevel.Debug).WriteTo(target));
            try
            {
                var config = new SqlSugarConfig();
                var sugar = OnSqlite(config);
                // The table does not exist yet, so the SELECT fails and is logged as an Error
                // tagged with the Sugar method that ran it.
                Assert.Throws<SqlSugarException>(() => sugar.GetAll<MachineRecord>());
                Assert.Contains(target.Logs, line => line.StartsWith("Error|[SQL: GetAll] SELECT"));

                sugar.CreateTable<MachineRecord>();
                sugar.GetCount<MachineRecord>();
                Assert.Contains("Debug|[SQL: GetCount] SELECT COUNT(*) FROM \"machine_record\"", target.Logs);

                target.Logs.Clear();
                // Logging stops on the same config object without rebuilding Sugar, so the flag is
                // read as each statement runs.
                config.EnableLogging = false;
                sugar.GetCount<MachineRecord>();
                Assert.Empty(target.Logs);
            }
            finally
            {
                // NLog's configuration is process-wide, so it is reset for the tests that follow.
                LogManager.Configuration = null;
            }
        }
    }
}
