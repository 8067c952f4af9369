namespace Web.ModuleContracts.Config
{
    /// <summary>
    /// 基础设置
    /// </summary>
    public class BasicSettings
    {
    }
}
