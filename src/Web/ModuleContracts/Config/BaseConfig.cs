using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;

namespace Web.ModuleContracts.Config
{
    /// <summary>
    /// 基础配置类
    /// 所有配置类的基类,提供基础的配置项和序列化支持
    /// </summary>
    public abstract class BaseConfig
    {
        /// <summary>
        /// 配置名称
        /// 用于标识配置实例
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 是否启用
        /// 控制配置是否生效
        /// </summary>
        [JsonProperty("enabled")]
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// 配置描述
        /// 说明配置用途
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; } = string.Empty;
    }
}
