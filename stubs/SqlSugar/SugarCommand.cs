// Stand-in for the SqlSugar ORM, which no package registry here serves; it runs on SQLite.
// Written from the calls that Sugar.cs makes: queries, inserts and updates by key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    /// <summary>
    /// 查询一张表
    /// </summary>
    public class SugarQueryable<T> where T : class, new()
    {
        private readonly SqlSugarClient _client;
        private readonly EntityInfo _entity;
        private string _where = "";
        private SqliteParameter[] _whereParameters = [];

        internal SugarQueryable(SqlSugarClient client)
        {
            _client = client;
            _entity = client.GetEntity(typeof(T));
        }

        public List<T> ToList()
        {
            return Select("", []);
        }

        /// <summary>
        /// Keeps only the row whose primary key equals the entity's.
        /// </summary>
        public SugarQueryable<T> WhereClassByPrimaryKey(T entity)
        {
            var key = _entity.GetPrimaryKey(typeof(T));
            _where = $" WHERE {SqlSugarClient.Quote(key.DbColumnName)} = @key";
            _whereParameters = [new SqliteParameter("@key", key.PropertyInfo.GetValue(entity) ?? DBNull.Value)];
            return this;
        }

        public int Count()
        {
            return _client.Execute($"SELECT COUNT(*) FROM {SqlSugarClient.Quote(_entity.DbTableName)}{_where}", _whereParameters,
                command => Convert.ToInt32(command.ExecuteScalar()));
        }

        /// <summary>
        /// pageNumber counts from 1; totalNumber and totalPage are written back.
        /// </summary>
        public List<T> ToPageList(int pageNumber, int pageSize, ref int totalNumber, ref int totalPage)
        {
            totalNumber = Count();
            totalPage = (totalNumber + pageSize - 1) / pageSize;
            return Select(" LIMIT @size OFFSET @skip",
                [new SqliteParameter("@size", pageSize), new SqliteParameter("@skip", (pageNumber - 1) * pageSize)]);
        }

        private List<T> Select(string clause, SqliteParameter[] parameters)
        {
            var columns = string.Join(", ", _entity.Columns.Select(column => SqlSugarClient.Quote(column.DbColumnName)));
            return _client.Execute($"SELECT {columns} FROM {SqlSugarClient.Quote(_entity.DbTableName)}{_where}{clause}", [.. _whereParameters, .. parameters], command =>
            {
                var rows = new List<T>();
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var row = new T();
                    for (var i = 0; i < _entity.Columns.Count; i++)
                    {
                        if (!reader.IsDBNull(i))
                        {
                            var property = _entity.Columns[i].PropertyInfo;
                            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                            var value = reader.GetValue(i);
                            property.SetValue(row, type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
                        }
                    }
                    rows.Add(row);
                }
                return rows;
            });
        }
    }

    /// <summary>
    /// 插入，或按主键更新，一行一条语句
    /// </summary>
    public class SugarCommand<T> where T : class, new()
    {
        private readonly SqlSugarClient _client;
        private readonly List<T> _entities;
        private readonly bool _update;

        internal SugarCommand(SqlSugarClient client, List<T> entities, bool update)
        {
            _client = client;
            _entities = entities;
            _update = update;
        }

        public int ExecuteCommand()
        {
            var entity = _client.GetEntity(typeof(T));
            var table = SqlSugarClient.Quote(entity.DbTableName);
            var columns = entity.Columns;
            string sql;
            if (_update)
            {
                var key = entity.GetPrimaryKey(typeof(T));
                // The key goes last, so its parameter is the one in the WHERE clause.
                columns = columns.Where(c => c != key).Append(key).ToList();
                sql = $"UPDATE {table} SET "
                    + string.Join(", ", columns.SkipLast(1).Select((c, i) => $"{SqlSugarClient.Quote(c.DbColumnName)} = @p{i}"))
                    + $" WHERE {SqlSugarClient.Quote(key.DbColumnName)} = @p{columns.Count - 1}";
            }
            else
            {
                sql = $"INSERT INTO {table} ({string.Join(", ", columns.Select(c => SqlSugarClient.Quote(c.DbColumnName)))})"
                    + $" VALUES ({string.Join(", ", columns.Select((c, i) => "@p" + i))})";
            }

            var count = 0;
            // Each row runs on its own, so rows before a failing one stay written; SqlSugar sends
            // a list as one batched insert.
            foreach (var row in _entities)
            {
                var parameters = columns.Select((c, i) => new SqliteParameter("@p" + i, c.PropertyInfo.GetValue(row) ?? DBNull.Value)).ToArray();
                count += _client.Execute(sql, parameters, command => command.ExecuteNonQuery());
            }
            return count;
        }

        /// <summary>
        /// Microsoft.Data.Sqlite runs its async calls synchronously, so this completes before it returns;
        /// as from any async method, a failure comes in the returned Task.
        /// </summary>
        public Task<int> ExecuteCommandAsync()
        {
            try
            {
                return Task.FromResult(ExecuteCommand());
            }
            catch (Exception ex)
            {
                return Task.FromException<int>(ex);
            }
        }
    }
}
