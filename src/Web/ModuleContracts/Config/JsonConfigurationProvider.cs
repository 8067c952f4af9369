using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.IO;

namespace Web.ModuleContracts.Config
{
    /// <summary>
    /// JSON 配置提供程序，供模块加载自己的配置
    /// </summary>
    public class JsonConfigurationProvider : IConfigurationProvider
    {
        private readonly string _configPath;
        private readonly FileSystemWatcher _watcher;
        private readonly ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 初始化配置提供程序
        /// </summary>
        /// <param name="configPath">配置文件路径，默认 appsettings.json</param>
        public JsonConfigurationProvider(string configPath = "appsettings.json")
        {
            _configPath = configPath;
            var directory = Path.GetDirectoryName(_configPath);
            // The watcher's folder falls back to "." when the path has no directory part, since a
            // bare file name such as "appsettings.json" gives an empty directory; the filter then
            // matches that single file name.
            _watcher = new FileSystemWatcher
            {
                Path = string.IsNullOrEmpty(directory) ? "." : directory,
                Filter = Path.GetFileName(_configPath),
                NotifyFilter = NotifyFilters.LastWrite
            };
            // Changes are only logged; the watcher never reloads anything, so callers must call
            // Load again to see new values.
            _watcher.Changed += (s, e) => {
                _logger.Info($"检测到配置文件 {_configPath} 变更");
            };
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// 加载指定类型的配置
        /// </summary>
        public T? Load<T>() where T : BaseConfig
        {
            // A missing file or a null result from deserializing (for example a file holding just
            // "null") yields a new T built by its parameterless constructor. An unreadable file or
            // malformed JSON is logged and rethrown, so GetConfig goes on to the next provider.
            try
            {
                if (!File.Exists(_configPath))
                {
                    _logger.Warn($"配置文件 {_configPath} 不存在，返回默认配置");
                    return Activator.CreateInstance<T>();
                }

                var json = File.ReadAllText(_configPath);
                var config = JsonConvert.DeserializeObject<T>(json);
                if (config == null)
                {
                    _logger.Error($"无法反序列化配置文件 {_configPath} 为 {typeof(T).Name}");
                    return Activator.CreateInstance<T>();
                }
                _logger.Info($"成功加载配置 {typeof(T).Name}");
                return config;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"加载配置 {typeof(T).Name} 失败");
                throw;
            }
        }

        /// <summary>
        /// 保存指定类型的配置
        /// </summary>
        public void Save<T>(T config) where T : BaseConfig
        {
            try
            {
                // Every config type may share this file, so only this type's fields are replaced;
                // a missing file, or one that is not a JSON object, is written anew.
                var settings = new JObject();
                try
                {
                    settings = JObject.Parse(File.ReadAllText(_configPath));
                }
                catch (Exception ex) when (ex is FileNotFoundException or JsonException)
                {
                }
                foreach (var property in JObject.FromObject(config).Properties())
                {
                    settings[property.Name] = property.Value;
                }
                File.WriteAllText(_configPath, settings.ToString(Formatting.Indented));
                _logger.Info($"成功保存配置 {typeof(T).Name} 到 {_configPath}");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"保存配置 {typeof(T).Name} 失败");
                // Like Load, Save logs and rethrows, so a failed write reaches the caller.
                throw;
            }
        }
    }
}
