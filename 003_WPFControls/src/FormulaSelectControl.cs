/*
 * Shows association results as a horizontal row of numbered, clickable entries and reports the
 * size the row needs. Setting latexItems rebuilds the row from the first nine items. LoadData sets
 * the items and measures the panel at once to return its width and height, and the panel's
 * SizeChanged later raises UpdateSize. Clicking an entry and ResponseHotkey both go through
 * Select, which publishes the chosen item on the shared event aggregator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Business.JsonData;
using Infrastucture;
using WPFControls.EventNames;

namespace WPFControls
{
    /// <summary>
    /// 公式联想列表：横排显示最多9条联想的LaTeX（⬚为待填的位置），编号1到9。
    /// 单击一条或按Ctrl+编号（ResponseHotkey）时发布AssociateEvent，由FormulaView插入这条LaTeX。
    /// </summary>
    public class FormulaSelectControl : UserControl
    {
        // 快捷键只有Ctrl+1到Ctrl+9
        private const int MaxItems = 9;

        private readonly StackPanel itemPanel = new StackPanel();
        private List<Associate> items = new List<Associate>();

        /// <summary>
        /// 列表需要的大小（宽，高）变化时发生
        /// </summary>
        public event Action<int, int> UpdateSize;

        public FormulaSelectControl()
        {
            Background = Brushes.White;
            itemPanel.Orientation = Orientation.Horizontal;
            // 不拉伸，面板的大小就是列表需要的大小
            itemPanel.HorizontalAlignment = HorizontalAlignment.Left;
            itemPanel.VerticalAlignment = VerticalAlignment.Top;
            // Sizes are rounded up to whole units, so 120.3 becomes 121.
            itemPanel.SizeChanged += (s, e) =>
                UpdateSize?.Invoke((int)Math.Ceiling(e.NewSize.Width), (int)Math.Ceiling(e.NewSize.Height));
            Content = itemPanel;
        }

        /// <summary>
        /// 当前的联想结果，设置时重建列表
        /// </summary>
        public List<Associate> latexItems
        {
            get { return items; }
            set
            {
                // The full list is kept, but only the first nine get entries. The panel's child
                // count therefore bounds the hotkeys. A null value would fail at Take.
                items = value;
                itemPanel.Children.Clear();
                int number = 1;
                foreach (Associate item in items.Take(MaxItems))
                {
                    var border = new Border
                    {
                        Padding = new Thickness(6, 4, 6, 4),
                        Background = Brushes.Transparent,
                        Cursor = Cursors.Hand,
                        Child = new TextBlock { Text = number + "." + item.latex }
                    };
                    // Each lambda captures its own iteration's item, so each entry publishes the
                    // item it shows.
                    border.MouseLeftButtonUp += (s, e) => Select(item);
                    itemPanel.Children.Add(border);
                    number++;
                }
            }
        }

        /// <summary>
        /// 显示联想结果，并通过width、height返回列表需要的大小。
        /// studentVersion：调用方都传false，看不出学生版有何不同，两者显示相同的列表。
        /// </summary>
        public void LoadData(List<Associate> datas, ref int width, ref int height, bool studentVersion)
        {
            latexItems = datas;
            // Measuring with unlimited space gives the row's natural one-line size right away,
            // without waiting for a layout pass.
            itemPanel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            width = (int)Math.Ceiling(itemPanel.DesiredSize.Width);
            height = (int)Math.Ceiling(itemPanel.DesiredSize.Height);
        }

        /// <summary>
        /// Ctrl+hotkey选中第hotkey条联想；没有这一条时什么也不做
        /// </summary>
        public void ResponseHotkey(int hotkey)
        {
            // Valid hotkeys run from 1 up to the number of entries shown. Hotkey 1 maps to index
            // 0.
            if (hotkey >= 1 && hotkey <= itemPanel.Children.Count)
            {
                Select(items[hotkey - 1]);
            }
        }

        private void Select(Associate item)
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<AssociateEvent>().Publish(item);
        }
    }
}
