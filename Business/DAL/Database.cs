using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using MySqlConnector;

namespace DAL
{
    /// <summary>
    /// 打开宿主程序配置（connectionStrings的"MySql"和"SQLite"）中的数据库，
    /// 并让同一线程上的操作加入已经开始的事务
    /// </summary>
    internal static class Database
    {
        [ThreadStatic]
        private static Dictionary<DatabaseType, DbSession> currentSessions;

        /// <summary>
        /// 在本线程当前的事务中执行；没有时打开连接，开始事务，work返回后提交，抛出异常时回滚
        /// </summary>
        public static void Run(DatabaseType databaseType, Action<DbSession> work)
        {
            if (currentSessions == null)
            {
                currentSessions = new Dictionary<DatabaseType, DbSession>();
            }
            DbSession session;
            if (currentSessions.TryGetValue(databaseType, out session))
            {
                work(session);
                return;
            }
            using (DbConnection connection = Open(databaseType))
            using (DbTransaction transaction = connection.BeginTransaction())
            {
                currentSessions[databaseType] = new DbSession(connection, transaction);
                try
                {
                    work(currentSessions[databaseType]);
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
                finally
                {
                    currentSessions.Remove(databaseType);
                }
            }
        }

        /// <summary>
        /// 写操作：只读的SQLite什么也不写
        /// </summary>
        public static void Write(DatabaseType databaseType, Action<DbSession> work)
        {
            if (databaseType != DatabaseType.SQLite_ReadOnly)
            {
                Run(databaseType, work);
            }
        }

        private static DbConnection Open(DatabaseType databaseType)
        {
            DbConnection connection;
            if (databaseType == DatabaseType.MySql)
            {
                connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["MySql"].ConnectionString);
            }
            else
            {
                SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder(ConfigurationManager.ConnectionStrings["SQLite"].ConnectionString);
                if (databaseType == DatabaseType.SQLite_ReadOnly)
                {
                    builder.Mode = SqliteOpenMode.ReadOnly;
                }
                connection = new SqliteConnection(builder.ToString());
            }
            connection.Open();
            return connection;
        }
    }
}
