/*
 * Wraps SqlSugar data access for one SqlSugarConfig. The ConnectionConfig is built once in the
 * constructor and reused. Each operation calls GetDb, which creates a new SqlSugarClient from that
 * ConnectionConfig, so no client is shared between calls. Logging hooks are attached per client
 * when EnableLogging is set. OverwriteConfig swaps the ConnectionConfig used by later GetDb calls,
 * while the logging flag still comes from the original SqlSugarConfig. The upsert helpers choose
 * insert or update by first counting rows with the same primary key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SqlSugar;
using Logger;

namespace Web.ModuleContracts.Database
{
    public class Sugar
    {
        private readonly SqlSugarConfig _config;
        private ConnectionConfig _connectionConfig;
        public Sugar(SqlSugarConfig config)
        {
            _config = config;
            // The connection string is fixed here, so later changes to host, database or
            // credentials on the config are not picked up unless OverwriteConfig is called.
            _connectionConfig = config.GetSugarConfig();
        }

        /// <summary>
        /// 强制覆盖配置
        /// </summary>
        /// <param name="config"></param>
        public void OverwriteConfig(ConnectionConfig config)
        {
            _connectionConfig = config;
        }

        /// <summary>
        /// 连接测试
        /// </summary>
        /// <returns></returns>
        public bool TestConnection()
        {
            return GetDb().Ado.IsValidConnection();
        }

        /// <summary>
        /// 获取 sqlSugarClient 实例
        /// </summary>
        /// <returns></returns>
        public SqlSugarClient GetDb()
        {
            // Each call creates a separate client, so an existence check and the write that
            // follows run on different clients.
            return new SqlSugarClient(_connectionConfig, db =>
            {
                if(_config.EnableLogging) {
                    // SQL 执行日志记录
                    db.Aop.OnLogExecuted = (sql, pars) =>
                    {
                        // Each logged statement is prefixed with the first method name from
                        // SqlSugar's recorded SQL stack trace, so the log entry can be traced to
                        // its caller.
                        Log.Debug($"[SQL: {db.Ado.SqlStackTrace.FirstMethodName}] {sql}");
                    };

                    // SQL 执行错误日志记录
                    db.Aop.OnError = (exp) =>
                    {
                        Log.Error($"[SQL: {db.Ado.SqlStackTrace.FirstMethodName}] {exp.Sql}", exp);
                    };
                }
            });
        }

        public void CreateDatabase()
        {
            GetDb().DbMaintenance.CreateDatabase();
        }

        public void CreateTable<T>() where T : class
        {
            // Code-first table creation uses the mapping callbacks from SqlSugarConfig, so
            // underscore naming and nullable columns apply here.
            GetDb().CodeFirst.InitTables<T>();
        }

        public List<T> GetAll<T>() where T : class, new()
        {
            return GetDb().Queryable<T>().ToList();
        }

        /// <summary>
        /// SqlSugar fills total and totalPage. For example, with 25 rows and pageSize 10, total
        /// becomes 25 and totalPage becomes 3.
        /// </summary>
        public List<T> GetPaged<T>(int pageNumber, int pageSize, ref int total, ref int totalPage) where T : class, new()
        {
            return GetDb().Queryable<T>().ToPageList(pageNumber, pageSize, ref total, ref totalPage);
        }

        public int GetCount<T>() where T : class, new()
        {
            return GetDb().Queryable<T>().Count();
        }

        public void Insert<T>(T entity) where T : class, new()
        {
            GetDb().Insertable(entity).ExecuteCommand();
        }

        public void Insert<T>(List<T> entities) where T : class, new()
        {
            GetDb().Insertable(entities).ExecuteCommand();
        }

        public Task InsertAsync<T>(List<T> entities) where T : class, new()
        {
            return GetDb().Insertable(entities).ExecuteCommandAsync();
        }

        public Task InsertAsync<T>(T entity) where T : class, new()
        {
            return GetDb().Insertable(entity).ExecuteCommandAsync();
        }
        public void InsertOrUpdate<T>(T entity) where T : class, new()
        {
            // 如果数据库表中没有该记录则插入新记录，否则更新现有记录
            if (GetDb().Queryable<T>().WhereClassByPrimaryKey(entity).Count() == 0)
            {
                // A count of zero for the entity's primary key values means the row is absent, so
                // it is inserted.
                Insert(entity);
            }
            else
            {
                Update(entity);
            }
        }
        public void InsertOrUpdate<T>(List<T> entities) where T : class, new()
        {
            // 数据库表中没有的记录插入，其余记录按主键更新
            var newEntities = entities.FindAll(entity => GetDb().Queryable<T>().WhereClassByPrimaryKey(entity).Count() == 0);
            // One count query runs per entity. For example, with 3 entities of which 1 is missing,
            // this runs 3 counts, one insert of 1 row and one update of 2 rows. An empty list
            // makes no database calls.
            if (newEntities.Count > 0)
            {
                Insert(newEntities);
            }
            if (newEntities.Count < entities.Count)
            {
                // Except yields the entities that are not in newEntities, compared by T's
                // equality, and it collapses duplicates.
                Update(entities.Except(newEntities).ToList());
            }
        }

        public void Update<T>(T entity) where T : class, new()
        {
            // Updateable writes by the primary key columns of the entity.
            GetDb().Updateable(entity).ExecuteCommand();
        }

        public void Update<T>(List<T> entities) where T : class, new()
        {
            GetDb().Updateable(entities).ExecuteCommand();
        }
    }
}
