/*
 * Tests ConfigurationManager and its two configuration providers. The manager tests share the
 * process-wide singleton. Before each of them the constructor deletes appsettings.json, unsets the
 * SystemConfig environment variable and clears the cache, and Dispose deletes the file again. The
 * provider tests instead work in a temporary folder of their own, which Dispose removes with its
 * contents. Together the tests check caching, the fallback from an unreadable file to the
 * environment, saving to both file and environment, and how the providers handle missing and
 * invalid input.
 */
using System;
using System.IO;
using Config;
using Newtonsoft.Json;
using Web.ModuleContracts.Config;
using Web.ModuleContracts.Database;
using Xunit;

// ConfigurationManager, the environment and NLog's configuration are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// ConfigurationManager.Instance reads appsettings.json from the working folder.
    /// </summary>
    public class ConfigurationManagerTests : IDisposable
    {
        private const string SettingsFile = "appsettings.json";
        private readonly ConfigurationManager _manager = ConfigurationManager.Instance;

        public ConfigurationManagerTests()
        {
            File.Delete(SettingsFile);
            Environment.SetEnvironmentVariable(nameof(SystemConfig), null);
            _manager.ClearCache();
        }

        public void Dispose()
        {
            File.Delete(SettingsFile);
        }

        [Fact]
        public void GetConfig_ReadsTheFileOrGivesDefaults_CachesUntilClearCache_AndFallsBackForAnInvalidFile()
        {
            Assert.Equal("SolleRa Industrial Monitoring System", _manager.GetConfig<SystemConfig>().SystemName);

            File.WriteAllText(SettingsFile, "{\"systemName\":\"Plant A\",\"description\":\"dev\",\"Host\":\"db1\"}");
            // The file is written after SystemConfig was cached, so the old default must still
            // come back until ClearCache.
            Assert.Equal("SolleRa Industrial Monitoring System", _manager.GetConfig<SystemConfig>().SystemName);

            _manager.ClearCache();
            Assert.Equal("Plant A", _manager.GetConfig<SystemConfig>().SystemName);
            // One flat JSON object feeds SystemConfig, DeveloperConfig and SqlSugarConfig alike,
            // and its keys are read whether written as systemName or as Host.
            Assert.Equal("dev", _manager.GetConfig<DeveloperConfig>().Description);
            Assert.Equal("db1", _manager.GetConfig<SqlSugarConfig>().Host);

            File.WriteAllText(SettingsFile, "{ not json");
            // The JSON provider throws on this text, as the provider tests show, so GetConfig has
            // to take the value from the SystemConfig environment variable.
            Environment.SetEnvironmentVariable(nameof(SystemConfig), "{\"systemName\":\"Plant B\"}");
            _manager.ClearCache();
            Assert.Equal("Plant B", _manager.GetConfig<SystemConfig>().SystemName);
        }

        [Fact]
        public void UpdateConfig_SavesToFileAndEnvironment_KeepsOtherTypesInTheFile_AndGivesBackWhatWasSaved()
        {
            var config = _manager.GetConfig<SystemConfig>();
            config.Theme = "Dark";
            config.MonitoredDrives = ["D:", "E:"];
            _manager.UpdateConfig(config);
            _manager.ClearCache();

            var loaded = _manager.GetConfig<SystemConfig>();
            // After ClearCache a new object is read back, so the matching values prove that the
            // save reached storage and not just the cache.
            Assert.NotSame(config, loaded);
            Assert.Equal("Dark", loaded.Theme);
            Assert.Equal(["D:", "E:"], loaded.MonitoredDrives);
            Assert.Contains("\"Dark\"", Environment.GetEnvironmentVariable(nameof(SystemConfig)));

            _manager.UpdateConfig(new SqlSugarConfig { Host = "db1" });
            _manager.ClearCache();
            // Saving SqlSugarConfig into the same file must not wipe the SystemConfig values kept
            // there.
            Assert.Equal("Dark", _manager.GetConfig<SystemConfig>().Theme);
            Assert.Equal("db1", _manager.GetConfig<SqlSugarConfig>().Host);
            Assert.Throws<ArgumentNullException>(() => _manager.UpdateConfig<SystemConfig>(null!));
        }

        [Fact]
        public void RegisterProvider_RejectsNull_KeepsAnInstanceOnce_AndSavesThroughIt()
        {
            var provider = new CountingProvider();
            Assert.Throws<ArgumentNullException>(() => _manager.RegisterProvider(null!));
            _manager.RegisterProvider(provider);
            // The second registration of the same instance is ignored, so one UpdateConfig gives
            // exactly one Save.
            _manager.RegisterProvider(provider);

            _manager.UpdateConfig(new DeveloperConfig());
            Assert.Equal(1, provider.Saves);
        }

        private class CountingProvider : IConfigurationProvider
        {
            public int Saves { get; private set; }

            /// <summary>
            /// Load always throws, so this provider never supplies a value to GetConfig.
            /// </summary>
            public T? Load<T>() where T : BaseConfig => throw new NotSupportedException();

            public void Save<T>(T config) where T : BaseConfig => Saves++;
        }
    }

    public class ConfigurationProviderTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a folder of its own.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void JsonProvider_SavesAndLoadsTheModulesOwnFile()
        {
            var provider = new JsonConfigurationProvider(Path.Combine(_folder, "module.json"));
            provider.Save(new SystemConfig { Language = "en-US" });
            Assert.Equal("en-US", provider.Load<SystemConfig>()!.Language);
        }

        [Fact]
        public void JsonProvider_GivesANewConfigForAMissingFile_ThrowsForAnInvalidOne_AndSaveThrowsWhereItCannotWrite()
        {
            var path = Path.Combine(_folder, "module.json");
            var provider = new JsonConfigurationProvider(path);
            // A missing file yields a new config with its defaults, here Language zh-CN, rather
            // than null.
            Assert.Equal("zh-CN", provider.Load<SystemConfig>()!.Language);

            File.WriteAllText(path, "{ not json");
            Assert.ThrowsAny<JsonException>(() => provider.Load<SystemConfig>());
            // Save overwrites the broken file, after which the file loads again.
            provider.Save(new SystemConfig { Language = "en-US" });
            Assert.Equal("en-US", provider.Load<SystemConfig>()!.Language);

            // The path names a folder, so no file can be written there.
            Assert.ThrowsAny<Exception>(() => new JsonConfigurationProvider(_folder).Save(new SystemConfig()));
        }

        [Fact]
        public void EnvironmentProvider_LoadsWhatItSaved_AndThrowsWhenUnset()
        {
            // UpdateConfig in the manager tests can leave DeveloperConfig in the environment, so
            // it is cleared first to reach the unset case.
            Environment.SetEnvironmentVariable(nameof(DeveloperConfig), null);
            var provider = new EnvironmentConfigurationProvider();
            Assert.Throws<InvalidOperationException>(() => provider.Load<DeveloperConfig>());

            provider.Save(new DeveloperConfig { Description = "from env" });
            Assert.Equal("from env", provider.Load<DeveloperConfig>()!.Description);
        }
    }
}
