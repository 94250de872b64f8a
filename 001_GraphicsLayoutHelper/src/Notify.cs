/*
 * Declares the typed event keys used with the Prism event aggregator. Each nested class derives
 * from CompositePresentationEvent<T>, so code obtains one through GetEvent<T>() and publishes or
 * subscribes with a payload of type T. The classes carry no logic, so publishers and subscribers
 * are linked only by the event class and must agree on what the payload means.
 */
using GraphicsLayoutHelper.NodeControl;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// Has no members of its own and only groups the event classes, which are referred to as
    /// Notify.EventName.
    /// </summary>
    public class Notify
    {
        // 更新编辑区
        public class UpdateCanvasArea : CompositePresentationEvent<System.Drawing.Size> { }

        // 显示页面
        public class ShowPage : CompositePresentationEvent<String> { }

        // 更新目录标题
        public class UpdateMapTreeViewNodeText : CompositePresentationEvent<Business.BusinessModel.MapModel> { }

        public class SetCurrPageScrollPos : CompositePresentationEvent<Business.BusinessModel.MapModel> { }

        // 发送给属性面板工具
        public class SetToolPanel : CompositePresentationEvent<WPFNormalNode> { }

        // 滚动页面到中心
        public class ScrollPageRootNodeToCenter : CompositePresentationEvent<String> { }

        // 将目标节点移动到页面中央
        public class ScrollNodeToPageCenter : CompositePresentationEvent<MMBaseNode> { }

        // 设置NormalNode工具panel可用性
        public class SetMindNetToolFieldEnable : CompositePresentationEvent<Boolean> { }

        // 关闭二维码、条形码窗口
        public class CloseTwoBarCodeForm : CompositePresentationEvent<System.Drawing.Point> { }

        // 地图加载完成后
        public class SetMapLoadingCtrlState : CompositePresentationEvent<bool> { }

        public class RecordPrePageId : CompositePresentationEvent<string> { }
        /// <summary>
        /// CloseLoading and SetMapLoadingCtrlState both carry a bool but are separate event types,
        /// so a subscriber to one receives nothing published on the other.
        /// </summary>
        public class CloseLoading : CompositePresentationEvent<bool> { }

        public class OpenRecordPageId:CompositePresentationEvent<bool> { }

        public class ReflushUndoState:CompositePresentationEvent<MMUndoManager>{}

        public class SetNarrowAndEnlargeBtnState : CompositePresentationEvent<float> { }

        public class ChangePageSkin:CompositePresentationEvent<List<int>> { }

        public class EnableFontTool:CompositePresentationEvent<System.Collections.Generic.List<MMBaseNode>>{}

        /// <summary>
        /// The payload is a list of object, so subscribers must cast each element to whatever type
        /// the publisher put there.
        /// </summary>
        public class LoadPageByMapModel : CompositePresentationEvent<System.Collections.Generic.List<object>> { }

        public class SetFontToolTargetPage : CompositePresentationEvent<GraphCanvas> { }

        public class ExportNodeWithMapModel : CompositePresentationEvent<Business.BusinessModel.MapModel> { }

        public class ScreenShotNodeWithMapModel : CompositePresentationEvent<Business.BusinessModel.MapModel> { }

        /// <summary>
        /// Only a bool travels with this event; no image or other result data is passed along.
        /// </summary>
        public class ScreenShotToClipBoradSucceed : CompositePresentationEvent<bool> { }

        // 应用内任意位置的点击
        public class GlobalClickEvent : CompositePresentationEvent<GraphCanvas> { }
    }
}
