// Stand-in for the SqlSugar ORM, which no package registry here serves; it runs on SQLite.
// Written from the calls that Sugar.cs makes: every statement runs on a new SQLite connection
// through Microsoft.Data.Sqlite, with values as parameters.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    /// <summary>
    /// 数据库客户端
    /// </summary>
    public class SqlSugarClient
    {
        private readonly ConnectionConfig _config;

        /// <summary>
        /// configure 在客户端建好后立即以它为参数运行，用于设置 Aop
        /// </summary>
        public SqlSugarClient(ConnectionConfig config, Action<SqlSugarClient> configure)
        {
            _config = config;
            Ado = new SugarAdo(this);
            DbMaintenance = new SugarDbMaintenance(this);
            CodeFirst = new SugarCodeFirst(this);
            configure(this);
        }

        public SugarAop Aop { get; } = new SugarAop();
        public SugarAdo Ado { get; }
        public SugarDbMaintenance DbMaintenance { get; }
        public SugarCodeFirst CodeFirst { get; }

        public SugarQueryable<T> Queryable<T>() where T : class, new()
        {
            return new SugarQueryable<T>(this);
        }

        public SugarCommand<T> Insertable<T>(T entity) where T : class, new()
        {
            return new SugarCommand<T>(this, [entity], false);
        }

        public SugarCommand<T> Insertable<T>(List<T> entities) where T : class, new()
        {
            return new SugarCommand<T>(this, entities, false);
        }

        public SugarCommand<T> Updateable<T>(T entity) where T : class, new()
        {
            return new SugarCommand<T>(this, [entity], true);
        }

        public SugarCommand<T> Updateable<T>(List<T> entities) where T : class, new()
        {
            return new SugarCommand<T>(this, entities, true);
        }

        internal SqliteConnection CreateConnection()
        {
            // This stub throws for every DbType but Sqlite, whereas SqlSugar itself connects to
            // SQL Server and many other databases.
            if (_config.DbType != DbType.Sqlite)
            {
                throw new NotSupportedException($"This SqlSugar stand-in runs on SQLite only, not on {_config.DbType}");
            }
            return new SqliteConnection(_config.ConnectionString);
        }

        /// <summary>
        /// Names the table and columns of an entity type, each through the configured services.
        /// </summary>
        internal EntityInfo GetEntity(Type type)
        {
            var services = _config.ConfigureExternalServices;
            var entity = new EntityInfo { DbTableName = type.Name };
            services?.EntityNameService?.Invoke(type, entity);
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite))
            {
                var column = new EntityColumnInfo(property);
                services?.EntityService?.Invoke(property, column);
                entity.Columns.Add(column);
            }
            return entity;
        }

        internal static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Runs one statement, then OnLogExecuted; a failure goes to OnError and on to the caller.
        /// </summary>
        internal TResult Execute<TResult>(string sql, SqliteParameter[] parameters, Func<SqliteCommand, TResult> run)
        {
            Ado.SqlStackTrace = SugarStackTrace.Capture();
            using var connection = CreateConnection();
            try
            {
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = sql;
                command.Parameters.AddRange(parameters);
                var result = run(command);
                Aop.OnLogExecuted?.Invoke(sql, parameters);
                return result;
            }
            catch (SqliteException ex)
            {
                var error = new SqlSugarException(ex.Message, sql, ex);
                Aop.OnError?.Invoke(error);
                throw error;
            }
        }
    }

    /// <summary>
    /// 执行前后的钩子
    /// </summary>
    public class SugarAop
    {
        /// <summary>
        /// In this stub the callback gets SqliteParameter objects, whereas SqlSugar passes its own
        /// SugarParameter array.
        /// </summary>
        public Action<string, SqliteParameter[]>? OnLogExecuted { get; set; }
        public Action<SqlSugarException>? OnError { get; set; }
    }

    /// <summary>
    /// 执行失败的语句及其原因
    /// </summary>
    public class SqlSugarException : Exception
    {
        public SqlSugarException(string message, string sql, Exception innerException) : base(message, innerException)
        {
            Sql = sql;
        }

        public string Sql { get; }
    }

    /// <summary>
    /// 连接与最近一条语句的调用信息
    /// </summary>
    public class SugarAdo
    {
        private readonly SqlSugarClient _client;

        internal SugarAdo(SqlSugarClient client)
        {
            _client = client;
        }

        public SugarStackTrace SqlStackTrace { get; internal set; } = new SugarStackTrace(null);

        public bool IsValidConnection()
        {
            try
            {
                using var connection = _client.CreateConnection();
                connection.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// 语句的调用者：调用栈上第一个不属于此替身的方法
    /// </summary>
    public class SugarStackTrace
    {
        internal SugarStackTrace(string? firstMethodName)
        {
            FirstMethodName = firstMethodName;
        }

        /// <summary>
        /// Walks the stack once, when a statement runs.
        /// </summary>
        internal static SugarStackTrace Capture()
        {
            return new SugarStackTrace(new StackTrace().GetFrames()
                .Select(frame => frame.GetMethod())
                .FirstOrDefault(method => method?.DeclaringType?.Assembly != typeof(SugarStackTrace).Assembly)?.Name);
        }

        public string? FirstMethodName { get; }
    }

    /// <summary>
    /// 数据库维护
    /// </summary>
    public class SugarDbMaintenance
    {
        private readonly SqlSugarClient _client;

        internal SugarDbMaintenance(SqlSugarClient client)
        {
            _client = client;
        }

        /// <summary>
        /// SQLite creates the file that the connection string names when it first opens it.
        /// </summary>
        public void CreateDatabase()
        {
            using var connection = _client.CreateConnection();
            connection.Open();
        }
    }

    /// <summary>
    /// 按实体建表
    /// </summary>
    public class SugarCodeFirst
    {
        private readonly SqlSugarClient _client;

        internal SugarCodeFirst(SqlSugarClient client)
        {
            _client = client;
        }

        public void InitTables<T>() where T : class
        {
            var entity = _client.GetEntity(typeof(T));
            var columns = entity.Columns.Select(column => SqlSugarClient.Quote(column.DbColumnName) + " "
                + ColumnType(column.PropertyInfo.PropertyType)
                + (column.IsPrimarykey ? " PRIMARY KEY" : "")
                + (column.IsNullable ? " NULL" : " NOT NULL"));
            // CREATE TABLE IF NOT EXISTS leaves an existing table as it is, even when the entity
            // has gained properties, while SqlSugar's InitTables also adds the missing columns.
            _client.Execute($"CREATE TABLE IF NOT EXISTS {SqlSugarClient.Quote(entity.DbTableName)} ({string.Join(", ", columns)})",
                [], command => command.ExecuteNonQuery());
        }

        private static string ColumnType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            {
                return "REAL";
            }
            return type.IsPrimitive || type.IsEnum ? "INTEGER" : "TEXT";
        }
    }
}
