namespace Web.ModuleContracts.Config
{
    /// <summary>
    /// 通讯设置
    /// </summary>
    public class CommunicationSettings
    {
    }
}
