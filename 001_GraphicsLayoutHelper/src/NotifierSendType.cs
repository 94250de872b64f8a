namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 表示核心的通知类型，用于INotifier中
    /// </summary>
    public enum NotifierSendType
    {
        /// <summary>
        /// Members use default numbering, so inserting one shifts the values of those after it.
        /// </summary>
        SkinTab,            // 更改皮肤
        UndoAction,         // 撤销调用
        MouseDown,          // 鼠标按下
        MouseMove,          // 鼠标移动
        MouseUp,            // 鼠标弹起
    }
}
