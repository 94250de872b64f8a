/*
 * The payload of TrackMessageEvent; it is declared in namespace LANVOTRA.Business.Enum, not in
 * Business.Enum like the other enums.
 */
namespace LANVOTRA.Business.Enum
{
    /// <summary>
    /// 用户行为统计的事件
    /// </summary>
    public enum EventType
    {
        Event_Cteate_NormalNode_ClickBtn,
        Event_Create_LableNode_ClickBtn,
        Event_DragNode_BeChild_Successed,
        Event_DragNode_Sort_Successed
    }
}
