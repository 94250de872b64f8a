namespace DAL
{
    /// <summary>
    /// 节点和导图保存在哪个数据库：MySql（教师端），SQLite（Unity端），SQLite_ReadOnly（学生端，只读）
    /// </summary>
    public enum DatabaseType
    {
        MySql,
        SQLite,
        SQLite_ReadOnly
    }
}
