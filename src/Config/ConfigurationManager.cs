/*
 * Keeps one shared cache of configuration objects keyed by their type and fills it from an ordered
 * chain of providers. GetConfig returns a cached instance when present. Otherwise it asks each
 * provider in order and caches the first result that loads without throwing; if none succeeds, it
 * caches a newly constructed default. UpdateConfig replaces the cached instance first and then
 * asks every provider to save it. ClearCache makes the next GetConfig for each type go back
 * through the providers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using NLog;
using Web.ModuleContracts.Config;

namespace Config
{
    /// <summary>
    /// 配置管理器
    /// 负责管理所有配置提供者和配置缓存
    /// </summary>
    public class ConfigurationManager
    {
        /// <summary>
        /// 配置管理器单例
        /// 使用Lazy实现线程安全的单例模式
        /// </summary>
        public static ConfigurationManager Instance => _instance.Value;
        /// <summary>
        /// Lazy in its default thread-safe mode runs the private constructor once, on the first
        /// read of Instance.
        /// </summary>
        private static readonly Lazy<ConfigurationManager> _instance = 
            new Lazy<ConfigurationManager>(() => new ConfigurationManager());

        /// <summary>
        /// 配置缓存
        /// 使用并发字典存储已加载的配置实例
        /// </summary>
        private readonly ConcurrentDictionary<Type, BaseConfig> _configCache = 
            new ConcurrentDictionary<Type, BaseConfig>();

        /// <summary>
        /// 配置提供者列表
        /// 按注册顺序用于加载配置
        /// </summary>
        private readonly List<IConfigurationProvider> _providers = 
            new List<IConfigurationProvider>();

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The JSON file provider is tried before the environment provider, and providers added
        /// through RegisterProvider are tried after both.
        /// </summary>
        private ConfigurationManager()
        {
            _providers.Add(new JsonConfigurationProvider("appsettings.json"));
            _providers.Add(new EnvironmentConfigurationProvider());
        }

        /// <summary>
        /// 注册配置提供者
        /// </summary>
        public void RegisterProvider(IConfigurationProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            // Registering a provider that Contains already finds is ignored and nothing is logged.
            if (!_providers.Contains(provider))
            {
                _providers.Add(provider);
                _logger.Info($"注册配置提供者：{provider.GetType().Name}");
            }
        }

        /// <summary>
        /// 获取配置
        /// </summary>
        public T GetConfig<T>() where T : BaseConfig
        {
            // A cache hit skips every provider, so a provider registered later has no effect on
            // types already loaded until ClearCache is called.
            if (_configCache.TryGetValue(typeof(T), out var cachedConfig))
            {
                _logger.Debug($"从缓存加载配置 {typeof(T).Name}");
                return (T)cachedConfig;
            }

            foreach (var provider in _providers)
            {
                try
                {
                    // A provider reports that it cannot load by throwing; the exception is logged
                    // as a warning and the next provider is tried. Whatever Load returns without
                    // throwing is cached and returned as is.
                    var config = provider.Load<T>();
                    _configCache[typeof(T)] = config;
                    _logger.Info($"从提供者 {provider.GetType().Name} 加载配置 {typeof(T).Name}");
                    return config;
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, $"从提供者 {provider.GetType().Name} 加载配置 {typeof(T).Name} 失败");
                }
            }

            _logger.Warn($"未找到配置 {typeof(T).Name}，返回默认实例");
            // CreateInstance<T> needs a public parameterless constructor. The default is cached,
            // so if both built-in providers throw for a type, the first call logs three warnings
            // and later calls log only the cache-hit debug line.
            var defaultConfig = Activator.CreateInstance<T>();
            _configCache[typeof(T)] = defaultConfig;
            return defaultConfig;
        }

        /// <summary>
        /// 更新配置
        /// </summary>
        public void UpdateConfig<T>(T config) where T : BaseConfig
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            try
            {
                // The cache is updated before any save. If a Save throws, the error is logged and
                // rethrown, the cache keeps the new instance, and the remaining providers are not
                // asked to save.
                _configCache[typeof(T)] = config;

                foreach (var provider in _providers)
                {
                    provider.Save(config);
                }

                _logger.Info($"成功更新配置 {typeof(T).Name}");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"更新配置 {typeof(T).Name} 失败");
                throw;
            }
        }

        /// <summary>
        /// 清除配置缓存
        /// </summary>
        public void ClearCache()
        {
            _configCache.Clear();
            _logger.Info("配置缓存已清除");
        }
    }
}
