/*
 * Kinds of client: the demo uses Teacher, and the layout tests use Student.
 */
namespace Business.Enum
{
    /// <summary>
    /// 客户端类型
    /// </summary>
    public enum ClientType
    {
        Teacher,
        Student,
        Unity,
        PrepareCourse,
        Web,
        OnlineWeb
    }
}
