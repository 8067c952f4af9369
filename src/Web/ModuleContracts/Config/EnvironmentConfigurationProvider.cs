using Newtonsoft.Json;
using NLog;
using System;

namespace Web.ModuleContracts.Config
{
    /// <summary>
    /// 环境变量配置提供程序，每种配置以 JSON 保存在以其类型名命名的环境变量中
    /// </summary>
    public class EnvironmentConfigurationProvider : IConfigurationProvider
    {
        private readonly ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 加载指定类型的配置
        /// </summary>
        public T? Load<T>() where T : BaseConfig
        {
            // Unlike the JSON provider, a missing variable throws, so GetConfig goes on to the
            // next provider.
            var json = Environment.GetEnvironmentVariable(typeof(T).Name)
                ?? throw new InvalidOperationException($"环境变量 {typeof(T).Name} 未设置");
            _logger.Info($"从环境变量加载配置 {typeof(T).Name}");
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 保存指定类型的配置到当前进程的环境变量
        /// </summary>
        public void Save<T>(T config) where T : BaseConfig
        {
            Environment.SetEnvironmentVariable(typeof(T).Name, JsonConvert.SerializeObject(config));
            _logger.Info($"成功保存配置 {typeof(T).Name} 到环境变量");
        }
    }
}
