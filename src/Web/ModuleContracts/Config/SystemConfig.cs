using System.Collections.Generic;
using Newtonsoft.Json;

namespace Web.ModuleContracts.Config;

/// <summary>
/// 系统配置
/// </summary>
public class SystemConfig : BaseConfig
{
    #region 启动配置

    /// <summary>
    /// 默认全屏
    /// </summary>
    [JsonProperty("defaultFullScreen")] public bool DefaultFullScreen { set; get; }

    /// <summary>
    /// 跟随系统启动
    /// </summary>
    [JsonProperty("startWithSystem")]
    public bool StartWithSystem { get; set; }

    /// <summary>
    /// 系统名称
    /// </summary>
    [JsonProperty("systemName")]
    public string SystemName { get; set; } = "SolleRa Industrial Monitoring System";

    /// <summary>
    /// 系统版本
    /// </summary>
    [JsonProperty("systemVersion")]
    public string SystemVersion { get; set; } = "1.0.0";

    /// <summary>
    /// UI 主题
    /// </summary>
    [JsonProperty("theme")]
    public string Theme { get; set; } = "Light";

    /// <summary>
    /// 语言设置
    /// </summary>
    [JsonProperty("language")]
    public string Language { get; set; } = "zh-CN";

    #endregion

    #region 系统监控配置

    /// <summary>
    /// 启用磁盘监控
    /// </summary>
    [JsonProperty("enableDiskMonitoring")]
    public bool EnableDiskMonitoring { get; set; } = true;

    /// <summary>
    /// 监控的磁盘驱动器
    /// </summary>
    [JsonProperty("monitoredDrives", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public List<string> MonitoredDrives { get; set; } = ["C:"];

    /// <summary>
    /// 磁盘告警阈值 (百分比)
    /// </summary>
    [JsonProperty("diskAlertThreshold")]
    public int DiskAlertThreshold { get; set; } = 80;

    #endregion

    #region 数据源配置

    /// <summary>
    /// 数据源配置列表
    /// </summary>
    [JsonProperty("dataSources")]
    public List<DataSourceConfig> DataSources { get; set; } = [];

    #endregion

    #region 时间周期配置

    /// <summary>
    /// 是否启用时间同步
    /// </summary>
    [JsonProperty("enableTimeSync")]
    public bool EnableTimeSync { get; set; } = true;

    /// <summary>
    /// NTP 服务器地址
    /// </summary>
    [JsonProperty("ntpServer")]
    public string NtpServer { get; set; } = "pool.ntp.org";

    /// <summary>
    /// 备份间隔天数
    /// </summary>
    [JsonProperty("backupIntervalDays")]
    public int BackupIntervalDays { get; set; } = 7;

    /// <summary>
    /// 备份路径
    /// </summary>
    [JsonProperty("backupPath")]
    public string BackupPath { get; set; } = @"D:\Backups";

    #endregion
}
