/*
 * Builds the displayed content of one node and exposes its styling for WPF binding. The
 * constructor turns the node's text into TextBlocks, one per space-separated word, and places
 * formula controls after the words. Those TextBlocks bind TextFont and TextColor by name. The
 * color, font, alignment and width getters compute their values from the NodeModel and MapModel on
 * every read, using the private converters at the end. When a setter raises PropertyChanged,
 * bindings read the getter again and get a fresh value from the models.
 */
using Business.BusinessModel;
using Business.Model;
using System.Collections.Generic;
using System.Linq;
using Common;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Practices.Prism.Events;

namespace WPFControls.ViewModel
{
    public class NodeViewModel : INotifyPropertyChanged
    {
        private HorizontalAlignment alignment;
        private SolidColorBrush borderColor;
        private SolidColorBrush contentColor;
        private ObservableCollection<UIElement> dataContext;
        private readonly MapModel mapModel;

        private int maxWidth;
        private readonly NodeModel nodeModel;

        private SolidColorBrush textColor;

        public NodeViewModel(NodeModel _nodeModel, MapModel _mapModel)
        {
            nodeModel = _nodeModel;
            mapModel = _mapModel;
            // Assigned before the loop because every word and formula is appended to it in display
            // order.
            DataContext = new ObservableCollection<UIElement>();
            var tempstr = _nodeModel.NodeString;
            // The formulas are sorted by formulaLocation, so the n-th formula follows the n-th
            // non-empty word. The location value only sets the order, not the position among the
            // words.
            List<FormulaModel> formulas = _nodeModel.FormulaModels.OrderBy(p => p.formulaLocation).ToList();
            // Splitting on single spaces yields empty entries for doubled, leading or trailing
            // spaces. These are skipped below and do not advance formulaSum.
            var list = tempstr.Split(' ');
            var formulaSum = 0;
            for (var i = 0; i < list.Length; i++)
            {
                if (string.IsNullOrEmpty(list[i]))
                {
                    continue;
                }
                var textblock = new TextBlock();
                // The binding has no Source, so it resolves against the DataContext the TextBlock
                // inherits where it is displayed, not against the collection it is stored in.
                textblock.SetBinding(TextBlock.FontFamilyProperty, new Binding("TextFont"));
                textblock.VerticalAlignment = VerticalAlignment.Center;
                textblock.HorizontalAlignment = HorizontalAlignment.Center;
                textblock.SetBinding(TextBlock.ForegroundProperty, new Binding
                {
                    //框架只能绑定属性
                    Path = new PropertyPath("TextColor")
                });
                textblock.TextWrapping = TextWrapping.Wrap;
                textblock.Text = list[i];
                DataContext.Add(textblock);
                // For example, text "a b c" with two formulas gives a, F0, b, F1, c. Formulas
                // beyond the word count are never shown, and text with no words shows no formulas.
                if (formulas.Count > formulaSum)
                {
                    var formulaControl = new WpfMath.Controls.FormulaControl();
                    formulaControl.Formula = formulas[formulaSum].formulaLatex;
                    formulaControl.HorizontalAlignment = HorizontalAlignment.Center;
                    DataContext.Add(formulaControl);
                }
                // formulaSum counts the words placed so far and doubles as the index of the next
                // formula.
                formulaSum++;
            }
        }

        /// <summary>
        /// Each read builds a new brush from the node's CurrentTextColor hex string, or black when
        /// it is empty. The setter only stores the value and notifies.
        /// </summary>
        public SolidColorBrush TextColor
        {
            get
            {
                return StringToFontColor(nodeModel.CurrentTextColor);
            }
            set
            {
                textColor = value;
                OnPropertyChanged("TextColor");
            }
        }

        /// <summary>
        /// The node's current font, bound by the words. The bindings read TextFont and TextColor from
        /// the DataContext, which the view that shows the words sets to this view model.
        /// </summary>
        public FontFamily TextFont
        {
            get { return ConvertToFontFamily(nodeModel.CurrentFontName); }
        }

        /// <summary>
        /// Read from CurrentBorderColor on each access, falling back to CornflowerBlue.
        /// </summary>
        public SolidColorBrush BorderColor
        {
            get
            {
                return StringToBorderColor(nodeModel.CurrentBorderColor);
            }
            set
            {
                borderColor = value;
                OnPropertyChanged("BorderColor");
            }
        }

        /// <summary>
        /// Read from CurrentContentColor on each access, falling back to white.
        /// </summary>
        public SolidColorBrush ContentColor
        {
            get
            {
                return StringToBackgroundColor(nodeModel.CurrentContentColor);
            }
            set
            {
                contentColor = value;
                OnPropertyChanged("ContentColor");
            }
        }

        public HorizontalAlignment Alignment
        {
            get
            {
                //枚举值需要转换持久化时保存的值与界面显示时要用的值
                switch (nodeModel.Alignment)
                {
                    case Business.Enum.MMTextAlignment.BaseCenter: return HorizontalAlignment.Center;
                    case Business.Enum.MMTextAlignment.BaseLeft: return HorizontalAlignment.Left;
                    case Business.Enum.MMTextAlignment.BaseRight: return HorizontalAlignment.Right;
                    // Default is shown centered, like BaseCenter. Any other unlisted value falls
                    // back to Left.
                    case Business.Enum.MMTextAlignment.Default: return HorizontalAlignment.Center;
                    default: return HorizontalAlignment.Left;
                }
            }
            set
            {
                alignment = value;
                OnPropertyChanged("Alignment");
            }
        }

        public int MaxWidth
        {
            get
            {
                // Bracket-map layouts cap every node at 126. Other layouts give child nodes 200
                // and the root node, which has no parent, 126.
                if (mapModel.LayoutType == Business.Enum.PageLayoutType.BracketMap)
                {
                    return 126;
                }
                if (nodeModel.ParentNodeModel != null)
                {
                    return 200;
                }
                return 126;
            }
            set
            {
                maxWidth = value;
                OnPropertyChanged("MaxWidth");
            }
        }

        /// <summary>
        /// Holds the word and formula elements, in display order, for the view to present.
        /// </summary>
        public ObservableCollection<UIElement> DataContext
        {
            get { return dataContext; }
            set
            {
                dataContext = value;
                OnPropertyChanged("DataContext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when there is a subscriber. Bindings then read the named
        /// property again.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// A null or empty name falls back to a fixed default family. Any other string is passed to
        /// FontFamily as it is.
        /// </summary>
        private FontFamily ConvertToFontFamily(string fontname)
        {
            if (string.IsNullOrEmpty(fontname))
            {
                return new FontFamily("宋体");
            }
            return new FontFamily(fontname);
        }

        /// <summary>
        /// Parses the hex string with ColorUtil.HexToColor and copies its alpha, red, green and
        /// blue into a WPF color. A null or empty string gives white.
        /// </summary>
        private SolidColorBrush StringToBackgroundColor(string colorstring)
        {
            if (!string.IsNullOrEmpty(colorstring))
            {
                var c = ColorUtil.HexToColor(colorstring);
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
            }
            return new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// Same conversion as the background helper, but a null or empty string gives black.
        /// </summary>
        private SolidColorBrush StringToFontColor(string colorstring)
        {
            if (!string.IsNullOrEmpty(colorstring))
            {
                var c = ColorUtil.HexToColor(colorstring);
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
            }
            return new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// Same conversion, with CornflowerBlue as the default for a null or empty string.
        /// </summary>
        private SolidColorBrush StringToBorderColor(string colorstring)
        {
            if (!string.IsNullOrEmpty(colorstring))
            {
                var c = ColorUtil.HexToColor(colorstring);
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
            }
            return new SolidColorBrush(Colors.CornflowerBlue);
        }
    }
}
