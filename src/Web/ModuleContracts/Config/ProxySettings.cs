namespace Web.ModuleContracts.Config
{
    /// <summary>
    /// 代理设置
    /// </summary>
    public class ProxySettings
    {
    }
}
