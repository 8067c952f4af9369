namespace Web.ModuleContracts.Config
{
    /// <summary>
    /// 数据源配置
    /// </summary>
    public class DataSourceConfig
    {
    }
}
