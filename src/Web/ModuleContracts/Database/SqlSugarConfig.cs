/*
 * Describes a SQL Server connection for the SqlSugar ORM as a configuration object and turns it
 * into a SqlSugar ConnectionConfig. IsValid checks the database type and the credentials, and it
 * throws instead of returning false. GetSugarConfig builds the connection string through
 * GetConnectionString. It also attaches mapping callbacks that can rename tables and columns to
 * underscore form and that mark nullable properties as nullable columns. GetSugarConfig does not
 * call IsValid.
 */
using System;
using System.Data.Common;
using System.Reflection;
using Microsoft.Data.SqlClient;
using SqlSugar;
using Web.ModuleContracts.Config;

namespace Web.ModuleContracts.Database
{
    public class SqlSugarConfig : BaseConfig
    {
        //服务器名
        public string Host { get; set; } = ".";
        public string Username { get; set; } = "sa";
        public string Password { get; set; } = "YOUR_PASSWORD";
        public string Database { get; set; } = "winmdb";
        //实例名，如 省略则使用默认实例，如 .\MSSQLSERVER
        public string InstanceName { get; set; } = "";
        // 连接超时时间，单位 秒 默认 10 秒
        public int ConnectTimeout { get; set; } = 10;
        // 集成安全性，使用 Windows 身份验证,为 true 时忽略 Username 和 Password 属性
        public bool IntegratedSecurity { get; set; } = false;
        // 是否信任服务器证书
        public bool TrustServerCertificate { get; set; } = true;
        // 连接池
        public bool Pooling { get; set; } = true;
        // 连接池最大连接数
        public int MaxPoolSize { get; set; } = 100;
        // 连接池最小连接数      
        public int MinPoolSize { get; set; } = 5;
        //数据库类型
        public DbType DbType { get; set; } = DbType.SqlServer;
        //执行此次操作后是否关闭连接。false表示当前连接在执行完毕后不会立即释放与数据库的连接，而是保持连接状态，以便后续操作可以继续使用该连接
        public bool IsAutoCloseConnection { get; set; } = true;
        //记录日志
        public bool EnableLogging { get; set; } = true;
        //主键与自增列信息的获取方式
        public InitKeyType InitKeyType { get; set; } = InitKeyType.Attribute;
        //是否启用命名转换（将属性名按驼峰命名转换为下划线命名）
        public bool EnableUnderline { get; set; } = true;
        /// <summary>
        /// The new modifier hides the BaseConfig members. Through a SqlSugarConfig reference, Name
        /// reads "sugar-config". Through a BaseConfig reference, it reads the base property, which
        /// starts as an empty string.
        /// </summary>
        new public string Name { get; set; } = "sugar-config";
        new public bool Enabled { get; set; } = true;

        /// <summary>
        /// Either returns true or throws. The database type is checked before the credentials.
        /// </summary>
        public bool IsValid()
        {
            if (DbType != DbType.SqlServer)
            {
                throw new Exception("当前配置类仅适用于 SQL Server 数据库类型");
            }
            if (!IntegratedSecurity)
            {
                // Credentials are only required when IntegratedSecurity is false, and a value made
                // only of whitespace counts as missing.
                if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
                {
                    throw new Exception("非集成安全性下，用户名密码不能为空");
                }
            }
            return true;
        }

        public ConnectionConfig GetSugarConfig()
        {
            return new ConnectionConfig()
            {
                ConnectionString = GetConnectionString(),
                DbType = DbType,
                IsAutoCloseConnection = IsAutoCloseConnection,
                InitKeyType = InitKeyType,
                ConfigureExternalServices = new ConfigureExternalServices()
                {
                    EntityService = (property, column) =>
                    {
                        // 启用下划线命名转换（ToUnderLine）
                        if (EnableUnderline)
                        {
                            // The lambda captures this instance, so EnableUnderline is read each
                            // time SqlSugar maps a property, not when GetSugarConfig runs.
                            column.DbColumnName = UtilMethods.ToUnderLine(column.DbColumnName, false);
                        }

                        // 自动处理可空属性（如 int? 转换为数据库的 int null）
                        var nullableContext = new NullabilityInfoContext();
                        // NullabilityInfoContext reads nullable annotations, so both int? and an
                        // annotated string? report a Nullable write state.
                        var nullabilityInfo = nullableContext.Create(property);
                        // Primary keys are never marked nullable. Columns that are not nullable by
                        // annotation keep whatever IsNullable SqlSugar already set.
                        if (!column.IsPrimarykey && nullabilityInfo.WriteState is NullabilityState.Nullable)
                        {
                            column.IsNullable = true;
                        }
                    },
                    EntityNameService = (type, entity) =>
                    {
                        // 启用下划线命名转换（ToUnderLine）
                        if (EnableUnderline)
                        {
                            entity.DbTableName = UtilMethods.ToUnderLine(entity.DbTableName, false);
                        }
                    }
                },
                MoreSettings = new ConnMoreSettings()
                {
                    IsWithNoLockQuery = true, // 查询语句上拼加with（nolock）
                    SqlServerCodeFirstNvarchar = true, // 设置为 true 后，生成的数据库表中的字符串类型属性将采用 NVARCHAR 类型进行存储,否则为 VARCHAR 类型。
                }
            };
        }

        private string GetConnectionString()
        {
            // DataSource example: Host "." with InstanceName "SQLEXPRESS" gives ".\SQLEXPRESS",
            // and an empty InstanceName gives ".". MultipleActiveResultSets is always on, whatever
            // the settings say.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = string.IsNullOrEmpty(InstanceName) ? Host : Host + "\\" + InstanceName,
                InitialCatalog = Database,
                Pooling = Pooling,
                MinPoolSize = MinPoolSize,
                MaxPoolSize = MaxPoolSize,
                ConnectTimeout = ConnectTimeout,
                TrustServerCertificate = TrustServerCertificate,
                MultipleActiveResultSets = true
            };

            // With integrated security, Username and Password are left out of the connection
            // string entirely.
            if (IntegratedSecurity)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = Username;
                builder.Password = Password;
            }

            return builder.ConnectionString;
        }
    }
}
