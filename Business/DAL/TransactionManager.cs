/*
 * Runs the action inside Database.Run for the chosen database type; the session passed to the
 * lambda is ignored, and the action takes no arguments.
 */
using System;

namespace DAL
{
    /// <summary>
    /// 事务：action中本线程的仓储操作都在同一个事务里，正常返回时提交，抛出异常时回滚并重新抛出
    /// </summary>
    public class TransactionManager
    {
        private readonly DatabaseType databaseType;

        public TransactionManager(DatabaseType databaseType)
        {
            this.databaseType = databaseType;
        }

        public void ExecuteTransaction(Action action)
        {
            Database.Run(databaseType, session => action());
        }
    }
}
