using Newtonsoft.Json;

namespace Web.ModuleContracts.Config
{
    /// <summary>
    /// 开发者配置类
    /// 用于配置开发环境的各项参数
    /// </summary>
    public class DeveloperConfig : BaseConfig
    {
        /// <summary>
        /// 基础设置
        /// </summary>
        [JsonProperty("basic")]
        public BasicSettings Basic { get; set; } = new BasicSettings();

        /// <summary>
        /// 通讯设置
        /// </summary>
        [JsonProperty("communication")]
        public CommunicationSettings Communication { get; set; } = new CommunicationSettings();

        /// <summary>
        /// 代理设置
        /// </summary>
        [JsonProperty("proxy")]
        public ProxySettings Proxy { get; set; } = new ProxySettings();
    }
}
