using System;
using System.Data.Common;

namespace DAL
{
    /// <summary>
    /// 一个事务中的连接；SQL的值都作为参数传入（参数名、值成对给出）
    /// </summary>
    internal class DbSession
    {
        private readonly DbConnection connection;
        private readonly DbTransaction transaction;

        public DbSession(DbConnection connection, DbTransaction transaction)
        {
            this.connection = connection;
            this.transaction = transaction;
        }

        public int Execute(string sql, params object[] parameters)
        {
            using (DbCommand command = CreateCommand(sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 对查询结果的每一行调用readRow
        /// </summary>
        public void Query(string sql, Action<DbDataReader> readRow, params object[] parameters)
        {
            using (DbCommand command = CreateCommand(sql, parameters))
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    readRow(reader);
                }
            }
        }

        private DbCommand CreateCommand(string sql, object[] parameters)
        {
            DbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            for (int i = 0; i < parameters.Length; i += 2)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = (string)parameters[i];
                parameter.Value = parameters[i + 1] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
