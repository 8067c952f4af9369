// Stand-in for the SqlSugar ORM, which no package registry here serves; it runs on SQLite.
// Written from the calls that SqlSugarConfig.cs and Sugar.cs make: the settings and naming hooks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace SqlSugar
{
    /// <summary>
    /// 数据库类型；此替身只连接 Sqlite
    /// </summary>
    public enum DbType
    {
        SqlServer,
        Sqlite
    }

    /// <summary>
    /// 主键信息的来源：Attribute 表示来自 SugarColumn 特性
    /// </summary>
    public enum InitKeyType
    {
        Attribute
    }

    /// <summary>
    /// 连接配置
    /// </summary>
    public class ConnectionConfig
    {
        public string ConnectionString { get; set; } = string.Empty;
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
        public InitKeyType InitKeyType { get; set; }
        public ConfigureExternalServices? ConfigureExternalServices { get; set; }
        public ConnMoreSettings? MoreSettings { get; set; }
    }

    /// <summary>
    /// 表名与列名的自定义规则，每个实体类型与属性都经过它们
    /// </summary>
    public class ConfigureExternalServices
    {
        public Action<PropertyInfo, EntityColumnInfo>? EntityService { get; set; }
        public Action<Type, EntityInfo>? EntityNameService { get; set; }
    }

    /// <summary>
    /// SQL Server 专用设置；SQLite 上没有对应的语法，此替身只保存它们
    /// </summary>
    public class ConnMoreSettings
    {
        public bool IsWithNoLockQuery { get; set; }
        public bool SqlServerCodeFirstNvarchar { get; set; }
    }

    /// <summary>
    /// 实体对应的表
    /// </summary>
    public class EntityInfo
    {
        public string DbTableName { get; set; } = string.Empty;

        internal List<EntityColumnInfo> Columns { get; } = new List<EntityColumnInfo>();

        /// <summary>
        /// The column that updates and key lookups go by.
        /// </summary>
        internal EntityColumnInfo GetPrimaryKey(Type type)
        {
            return Columns.FirstOrDefault(c => c.IsPrimarykey)
                ?? throw new InvalidOperationException($"{type.Name} has no [SugarColumn(IsPrimaryKey = true)] to go by");
        }
    }

    /// <summary>
    /// 属性对应的列
    /// </summary>
    public class EntityColumnInfo
    {
        internal EntityColumnInfo(PropertyInfo property)
        {
            PropertyInfo = property;
            DbColumnName = property.Name;
            IsPrimarykey = property.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true;
        }

        public string DbColumnName { get; set; }
        public bool IsPrimarykey { get; set; }
        public bool IsNullable { get; set; }

        internal PropertyInfo PropertyInfo { get; }
    }

    /// <summary>
    /// 标记属性为主键
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
    }

    /// <summary>
    /// 工具方法
    /// </summary>
    public static class UtilMethods
    {
        /// <summary>
        /// 驼峰命名转下划线命名："UserName" 得 "user_name"，isToUpper 时得 "USER_NAME"
        /// </summary>
        public static string ToUnderLine(string name, bool isToUpper)
        {
            var underLine = Regex.Replace(name, "(?<=[a-z0-9])([A-Z])", "_$1");
            return isToUpper ? underLine.ToUpperInvariant() : underLine.ToLowerInvariant();
        }
    }
}
