/*
 * Builds a two-tab WinForms window. The first tab holds a GraphCanvas on a scrolling panel, fed
 * with the in-memory map from CreateMap, and a UserScaleControl docked on top. The second tab
 * hosts the WPF Formula control through an ElementHost. The form registers itself as an
 * application message filter and forwards each mouse-move and left-button-up message the
 * application pumps to the canvas. LoadData runs last, after the canvas, its scale control and the
 * filter exist.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Business.BusinessModel;
using Business.Enum;
using Business.Model;
using GraphicsLayoutHelper;
using MindMath.Controls;

namespace Demo
{
    /// <summary>
    /// 示例窗口：第一页是导图页面（教师端），第二页是公式编辑器
    /// </summary>
    public class DemoForm : Form, IMessageFilter
    {
        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONUP = 0x0202;

        private readonly GraphCanvas canvas;

        public DemoForm()
        {
            Text = "思维导图示例";
            Size = new Size(1000, 700);
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            Controls.Add(tabs);

            TabPage mapPage = new TabPage("导图");
            Panel container = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            mapPage.Controls.Add(container);
            MapModel map = CreateMap();
            canvas = new GraphCanvas(ClientType.Teacher, container, map);
            // This control is added after the Fill panel, so it docks first and the panel fills
            // the space below it; WinForms docks controls from the back of the z-order, where the
            // control added last sits.
            mapPage.Controls.Add(new UserScaleControl(canvas) { Dock = DockStyle.Top });
            tabs.TabPages.Add(mapPage);

            TabPage formulaPage = new TabPage("公式");
            formulaPage.Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = new Formula() });
            tabs.TabPages.Add(formulaPage);

            // Node drags and resizes follow the mouse anywhere in the window, so the window hands
            // every move and left release to the page.
            Application.AddMessageFilter(this);
            canvas.LoadData(map.NodeModels, map);
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_MOUSEMOVE)
            {
                canvas.MouseMoveSender();
            }
            else if (m.Msg == WM_LBUTTONUP)
            {
                canvas.MouseUpSender();
            }
            // Returning false lets each message go on to its own target control after the canvas
            // has been told.
            return false;
        }

        /// <summary>
        /// 中心主题，两侧的主题和子主题，一个标注，一个带公式的节点
        /// </summary>
        private static MapModel CreateMap()
        {
            MapModel map = new MapModel { Name = "示例导图", LayoutType = PageLayoutType.CLASSICAL };
            NodeModel root = AddNode(map, null, "中心主题", MMNodeType.ROOT);
            NodeModel plan = AddNode(map, root, "计划", MMNodeType.ROOT_TO_NORMAL);
            AddNode(map, plan, "目标", MMNodeType.SMALL);
            AddNode(map, plan, "步骤", MMNodeType.SMALL);
            AddNode(map, plan, "先完成这一步", MMNodeType.NOTE);
            NodeModel math = AddNode(map, root, "数学", MMNodeType.ROOT_TO_NORMAL);
            math.NodeDirection = MMNodeDirection.LEFT;
            NodeModel pythagoras = AddNode(map, math, "勾股定理", MMNodeType.FORMULA);
            // formulaLocation stays 0, the first position in the node's text.
            pythagoras.FormulaModels.Add(new FormulaModel { formulaLatex = "a^2+b^2=c^2" });
            // Both the root object and its identifier are set on the map once the tree is built;
            // the root was the first node added to NodeModels.
            map.RootNodeModel = root;
            map.RootNodeIdentifier = root.Identifier;
            return map;
        }

        private static NodeModel AddNode(MapModel map, NodeModel parent, string text, MMNodeType type)
        {
            NodeModel node = new NodeModel { NodeString = text, NodeType = type, MapModel = map, MapIdentifier = map.Identifier };
            // The root has a null parent, so it goes only into the map's flat NodeModels list;
            // every other node also joins its parent's SubNodeModels, in call order.
            parent?.SubNodeModels.Add(node);
            map.NodeModels.Add(node);
            return node;
        }
    }
}
