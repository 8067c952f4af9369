namespace Web.ModuleContracts.Config
{
    /// <summary>
    /// 配置提供者接口
    /// ConfigurationManager 按注册顺序通过它加载和保存配置
    /// </summary>
    public interface IConfigurationProvider
    {
        /// <summary>
        /// 加载指定类型的配置
        /// </summary>
        T? Load<T>() where T : BaseConfig;

        /// <summary>
        /// 保存指定类型的配置
        /// </summary>
        void Save<T>(T config) where T : BaseConfig;
    }
}
