namespace DAL
{
    /// <summary>
    /// 数据库类型：教师端MySql，Unity端SQLite，学生端只读的SQLite。未设置的客户端取第一个成员
    /// </summary>
    public enum DatabaseType
    {
        MySql,
        SQLite,

        /// <summary>
        /// 只读打开SQLite文件，仓储不写入
        /// </summary>
        SQLite_ReadOnly
    }
}
