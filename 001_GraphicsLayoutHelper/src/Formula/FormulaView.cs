/*
 * Hosts a WebBrowser page that edits a graph node's text and embedded LaTeX formulas, and places
 * it over the node being edited as one shared control. ShowEditor binds a node; once the page has
 * loaded, InitWebData pushes the node's text, formulas and colours into the page script. The page
 * then reports its size through sendEditorInfo, and the first such report while hidden attaches,
 * positions and shows the control. HideEditor asks the page for its output, which sendFormatData
 * writes back to the node model before it hides, saves and queues RefreshPage on the UI thread to
 * relayout and run any pending action. Keyword association results pass through AssociateForm and
 * GetAssociate, and some key combinations are forwarded to that form.
 */
using Business.BusinessModel;
using Business.Enum;
using Business.JsonData;
using Business.Model;
using Infrastucture;
using EventNames = Infrastucture.EventNames;
using Infrastucture.EventNames;
using Microsoft.Practices.Prism.Events;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Common;
using LatexAssociation;
using Newtonsoft.Json;
using GraphicsLayoutHelper.NodeControl;

namespace GraphicsLayoutHelper.Formula
{
    [ComVisible(true)]
    public partial class FormulaView : UserControl , System.ComponentModel.INotifyPropertyChanged
    {
        #region 成员属性

        /// <summary>
        /// The single shared instance, created by GetInstance. The constructor is private, so every
        /// caller edits through this one control and its one browser.
        /// </summary>
        private static FormulaView _instance;
        /// <summary>
        /// Action to run once editing finishes. HideEditorWithAction sets it, RefreshPage runs and
        /// clears it, and ShowEditor discards it.
        /// </summary>
        private MethodInvoker MethodInvoker;
        /// <summary>
        /// True after the page fires DocumentCompleted. ShowEditor pushes data directly only when
        /// this is set and renavigates otherwise; sendError clears it to force a reload.
        /// </summary>
        private bool webViewLoaded = false;
        /// <summary>
        /// True while the control is not placed over a node. sendEditorInfo shows the editor only
        /// while this is true, ConfigueFormularEditor clears it and RefreshPage sets it again.
        /// </summary>
        private bool isHidden = true;
        /// <summary>
        /// Local page the browser loads, resolved from the application's startup folder.
        /// </summary>
        private string url = Application.StartupPath + "\\Formula\\RichTextEditor\\Index.html";
        private NodeModel currentNodeModel;
        /// <summary>
        /// Created on first use by SetupMoveFor and reused afterwards.
        /// </summary>
        private MoveforInfoPlistHelper moveforHelper;
        /// <summary>
        /// Page of the last refreshed node. It is kept after TargetNode is cleared so RefreshPage
        /// can return focus to that page's parent.
        /// </summary>
        private GraphCanvas page;

        /// <summary>
        /// Character that GetAssociate turns into a space in association LaTeX before sending it to
        /// the page.
        /// </summary>
        private static int replaceInt = 11034;
        private static char replaceChar = (char)replaceInt;
        /// <summary>
        /// Node being edited. It is null while nothing is bound and is cleared by RefreshPage after
        /// each edit.
        /// </summary>
        public WPFNormalNode TargetNode { get; set; }

        /// <summary>
        /// 当前绑定的数据Model
        /// </summary>
        public NodeModel CurrentNodeModel
        {
            get { return currentNodeModel; }
            set
            {
                currentNodeModel = value;
                OnPropertyChanged("CurrentNodeModel");
            }
        }

        /// <summary>
        /// Payload assembled by InitWebData; its parts are serialised separately, not as one
        /// object.
        /// </summary>
        public class FormulaData
        {
            public string nodeString { get; set; }
            public List<FormulaInformation>  formulaString { get; set; }
            public string nodeType { get; set; }
            public FormulaCSSInfo cssInfo { get; set; }
        }

        /// <summary>
        /// One formula within the node text, serialised as JSON in both directions, with the
        /// property names used as the JSON keys. InitWebData does not fill formulaBase64, but
        /// sendFormatData reads it back.
        /// </summary>
        [Serializable]
        public class FormulaInformation
        {
            public string formulaLatex { get; set; }
            public int formulaLocation { get; set; }
            public string formulaBase64 { get; set; }
            public string formulaSvgBase64 { get; set; }
        }

        /// <summary>
        /// Text styling sent to the page; InitWebData builds both colours as CSS rgba strings.
        /// </summary>
        [Serializable]
        public class FormulaCSSInfo
        {
            public int fontSize { get; set; }
            public string fontColor { get; set; }
            public string backgroundColor { get; set; }
        }

        /// <summary>
        /// Message parsed in sendEditorInfo. Only width, height and associateInfo.text are read
        /// here.
        /// </summary>
        public class EditorSize
        {
            public float width { get; set; }
            public float height { get; set; }
            public string init { get; set; }
            public AssociateInfo associateInfo { get; set; }
        }

        public class AssociateInfo
        {
            public string text { get; set; }
            public float top { get; set; }
            public float left { get; set; }
        }


        /// <summary>
        /// Smallest control width that sendEditorInfo allows.
        /// </summary>
        private int minWidth = 50;     
        private int fixedMargin = 3;    // 不知道为什么是3
        /// <summary>
        /// Gap above the node where the editor sits. It is added to the height in sendEditorInfo
        /// and subtracted from Top when positioning.
        /// </summary>
        private int offsetY = 19;
        #endregion
        #region 代理方法

        /// <summary>
        /// Signature for RefreshPage, so threadWork can marshal it to the UI thread with
        /// BeginInvoke.
        /// </summary>
        private delegate void DeleWork();

        #endregion

        #region 入口
        /// <summary>
        /// InitializeComponent must create the browser before SetFormProperties configures it and
        /// navigates. The subscriptions let the singleton receive LaTeX and association events for
        /// its whole lifetime.
        /// </summary>
        private FormulaView()
        {
            InitializeComponent();
            FormulaStateParameter.IsFixed = false;
            this.VisibleChanged += FormulaView_VisibleChanged;
            SetFormProperties();
            SetExplorerVersion();
            SetSubscribeEvent();
            Util.AddToolTip(pictureBox1, "插入公式");
        }
        /// <summary>
        /// Each matched key combination is forwarded to the association form as a numbered hotkey
        /// from 1 to 9 and reported as handled. The first combination starts LaTeX editing instead
        /// when the form is hidden. Any other key falls through to the base handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg,Keys keyData)
        {
            if(keyData == (Keys.Space|Keys.LButton|Keys.ShiftKey|Keys.Control))
            {
                if(!AssociateForm.Instance().Visible)
                {
                   EnterLatexEditState();
                }
                else
                {
                    AssociateForm.Instance().OnResponseHotkey(1);
                }
                return true;
            }else if(keyData == (Keys.Space | Keys.RButton | Keys.ShiftKey | Keys.Control))
            {
                AssociateForm.Instance().OnResponseHotkey(2);
                return true;
            }
            else if (keyData == (Keys.Space | Keys.RButton | Keys.LButton | Keys.ShiftKey | Keys.Control))
            {
                AssociateForm.Instance().OnResponseHotkey(3);
                return true;
            }
            else if (keyData == (Keys.Space | Keys.MButton | Keys.ShiftKey | Keys.Control))
            {
                AssociateForm.Instance().OnResponseHotkey(4);
                return true;
            }
            else if (keyData == (Keys.Space | Keys.LButton | Keys.MButton | Keys.ShiftKey | Keys.Control))
            {
                AssociateForm.Instance().OnResponseHotkey(5);
                return true;
            }
            else if (keyData == (Keys.Space | Keys.MButton | Keys.RButton | Keys.ShiftKey | Keys.Control))
            {
                AssociateForm.Instance().OnResponseHotkey(6);
                return true;
            }
            else if (keyData == (Keys.Space | Keys.LButton | Keys.MButton | Keys.RButton | Keys.ShiftKey | Keys.Control))
            {
                AssociateForm.Instance().OnResponseHotkey(7);
                return true;
            }
            else if (keyData == (Keys.Space | Keys.Back | Keys.ShiftKey | Keys.Control))
            {
                AssociateForm.Instance().OnResponseHotkey(8);
                return true;
            }else if (keyData == (Keys.Space | Keys.LButton | Keys.Back | Keys.ShiftKey | Keys.Control))
            {
                AssociateForm.Instance().OnResponseHotkey(9);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Creates the control on the first call and returns the same instance afterwards.
        /// </summary>
        public static FormulaView GetInstance()
        {
            if (_instance == null)
            {
                _instance = new FormulaView();
            }
            return _instance;
        }

        #endregion

        #region 事件
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// After this, GetLatex and GetAssociate run whenever these aggregator events are
        /// published.
        /// </summary>
        private void SetSubscribeEvent()
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<WPFControls.EventNames.SendLatex>().Subscribe(GetLatex);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<WPFControls.EventNames.AssociateEvent>().Subscribe(GetAssociate);
        }
        #endregion

        #region 页面布局
        /// <summary>
        /// The browser starts at the panel's top-left corner and is fixedMargin*2 larger than the
        /// web panel, so a width of 796 becomes 802. ObjectForScripting exposes this control's
        /// public methods to the page script, which needs the ComVisible attribute. The
        /// DocumentCompleted handler is attached before Navigate so the first load is caught.
        /// </summary>
        private void SetFormProperties()
        {
            formulaWebBrowser.Left = 0;
            formulaWebBrowser.Top = 0;
            formulaWebBrowser.Width = this.webPanel.Width + fixedMargin * 2;
            formulaWebBrowser.Height = this.webPanel.Height + fixedMargin * 2;
            formulaWebBrowser.ScriptErrorsSuppressed = true;
            formulaWebBrowser.ObjectForScripting = this;
            formulaWebBrowser.BackColor = Color.White;
            formulaWebBrowser.DocumentCompleted += FormulaWebBrowser_DocumentCompleted;
            formulaWebBrowser.Navigate(url);
        }
        /// <summary>
        /// Writes per-executable FeatureControl values under the current user's Internet Explorer
        /// key, so the embedded browser uses emulation value 11000. A failure is published as a
        /// warning message instead of being thrown.
        /// </summary>
        private void SetExplorerVersion()
        {
            var appName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
            uint codeVersion = GeoEmulationMode(11);
            string ieRegPath = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\";
            try
            {
                Microsoft.Win32.Registry.SetValue(ieRegPath + "FEATURE_BROWSER_EMULATION", appName, codeVersion, RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(ieRegPath + "FEATURE_ENABLE_CLIPCHILDREN_OPTIMIZATION", appName, 1, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                TrackedMessage ms = new TrackedMessage("setting browser version error！", EventNames.MessageType.WARN, ex);
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<EventNames.SendMessageEvent>().Publish(ms);
            }
        }
        /// <summary>
        /// Maps an IE major version to its FEATURE_BROWSER_EMULATION value: the version times 1000
        /// for 7 to 11. Any other input gives 11000.
        /// </summary>
        private UInt32 GeoEmulationMode(int browserVersion)
        {
            UInt32 mode = 11000;
            switch (browserVersion)
            {
                case 7:
                    mode = 7000;
                    break;
                case 8:
                    mode = 8000;
                    break;
                case 9:
                    mode = 9000;
                    break;
                case 10:
                    mode = 10000;
                    break;
                case 11:
                    mode = 11000;
                    break;
            }
            return mode;
        }

        /// <summary>
        /// Hiding the editor also hides the association popup.
        /// </summary>
        private void FormulaView_VisibleChanged(object sender, EventArgs e)
        {
            if(!this.Visible)
            {
                AssociateForm.Instance().HideForm();
            }
        }
        #endregion
        #region 关键词联动
        /// <summary>
        /// A null association is ignored.
        /// </summary>
        private void GetAssociate(Associate obj)
        {
            if (obj != null)
            {
                // Collapses each doubled backslash in the keyword to a single one.
                string keyword = obj.keyword.Replace("\\\\", @"\");
                // Runs before serialising, so a movefor value found in the list is included in the
                // payload.
                SetupMoveFor(obj);
                // Serialising writes each backslash in the LaTeX as two, and the trailing Replace
                // collapses those pairs, so the page receives single backslashes. For example,
                // \frac serialises as \\frac and is sent as \frac.
                string data = JsonConvert.SerializeObject(
                   new Dictionary<string, object>()
                   {
                        { "latex",obj.latex.Replace(replaceChar.ToString()," ") },
                        { "movefor",obj.movefor }

                   }).Replace("\\\\", "\\");
                //获取对应的元素  
                HtmlDocument doc = formulaWebBrowser.Document;
                //执行JS中的方法associativeButton  
                object[] param = { keyword, data };
                // The popup is hidden only after the page has applied the choice.
                doc.InvokeScript("associativeButton", param);
                AssociateForm.Instance().HideForm();
            }
        }

        /// <summary>
        /// Overwrites obj.movefor with the first list item whose keyword equals the LaTeX with each
        /// ⬚ turned into a space. Without a match, obj.movefor keeps its value. The item list is
        /// fetched again on every call.
        /// </summary>
        private void SetupMoveFor(Associate obj)
        {
            if(moveforHelper == null)
            {
                moveforHelper = new MoveforInfoPlistHelper();
            }
            List<MoveforItem> itemList =  moveforHelper.GetMoveforItems();
            string rmKeyword = obj.latex.Replace("⬚"," ");
            foreach(MoveforItem item in itemList)
            {
                if(item.keyword.Equals(rmKeyword))
                {
                    obj.movefor = item.movefor;
                    return;
                }
            }
        }
#endregion

#region 触发时设置
        /// <summary>
        /// Data is pushed here only if ShowEditor has already bound a node. Otherwise ShowEditor
        /// pushes it itself once the page has loaded.
        /// </summary>
        private void FormulaWebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            webViewLoaded = true;
            if (currentNodeModel != null && TargetNode != null)
            {
                InitWebData();
            }
        }
        /// <summary>
        /// Clears any bitmap on the clipboard, then resets per-edit state before binding, so a null
        /// node leaves the editor unbound and sends nothing to the page. If the page has not
        /// loaded, navigating again lets DocumentCompleted call InitWebData.
        /// </summary>
        public void ShowEditor(WPFNormalNode node)
        {
            if(Clipboard.GetDataObject().GetDataPresent(DataFormats.Bitmap))
            {
                Clipboard.Clear();
            }
            MethodInvoker = null;
            TargetNode = null;
            currentNodeModel = null;
            // RefreshPage disables the web panel after each edit; it is re-enabled here.
            webPanel.Enabled = true;
            if (node != null)
            {
                TargetNode = node;
                TargetNode.ShowMouseClickBorder();
                currentNodeModel = node.NodeModel;
                BorderPanel.BackColor = ColorUtil.HexToColor(currentNodeModel.CurrentBorderColor);
                if (webViewLoaded == true)
                {
                    InitWebData();
                }
                else
                {
                    formulaWebBrowser.Navigate(url);
                }
            }
        }
        #endregion
        #region Web交互
        /// <summary>
        /// Converts CurrentNodeModel into the four arguments of the page's initData function, then
        /// sets the page's maximum width. Nothing is sent when the browser has no document.
        /// </summary>
        private void InitWebData()
        {
            FormulaData dataModel = new FormulaData();
            // Replaces the literal \r\n and \n sequences, backslashes, single quotes and double
            // quotes with %9MB tokens in this order. The two-character sequences must go before
            // single backslashes, or the backslash step would split them. For example, a\nb typed
            // as text becomes a%9MB102;b. sendFormatData reverses the tokens.
            dataModel.nodeString = CurrentNodeModel.NodeString?.Replace("\\r\\n", "%9MB101;").Replace("\\n", "%9MB102;").Replace("\\", "%9MB103;").Replace("'", "%9MB104;").Replace("\"", "%9MB105;");
            dataModel.formulaString = new List<FormulaInformation>();
            if (CurrentNodeModel.FormulaModels != null)
            {
                foreach (FormulaModel x in CurrentNodeModel.FormulaModels)
                {
                    FormulaInformation model = new FormulaInformation();
                    model.formulaLatex = x.formulaLatex;
                    model.formulaLocation = x.formulaLocation;
                    model.formulaSvgBase64 = x.formulaSvgBase64;
                    // Only quotes are tokenised in formula LaTeX. Backslashes stay, and the
                    // Replace after serialising keeps them single.
                    model.formulaLatex = model.formulaLatex.Replace("'", "%9MB104;").Replace("\"", "%9MB105;");
                    dataModel.formulaString.Add(model);
                }
            }
            // "1" marks a FORMULA node; every other type is sent as "0".
            dataModel.nodeType = currentNodeModel.NodeType == MMNodeType.FORMULA ? "1" : "0";
            Color textColor = ColorUtil.HexToColor(currentNodeModel.CurrentTextColor);
            Color contentColor = ColorUtil.HexToColor(currentNodeModel.CurrentContentColor);
            // A text alpha of 0 is sent as 1; the background alpha is sent unchanged.
            string fontColor = string.Format("rgba({0},{1},{2},{3})", textColor.R, textColor.G, textColor.B, textColor.A > 0 ? textColor.A : 1);
            string bgColor = string.Format("rgba({0},{1},{2},{3})", contentColor.R, contentColor.G, contentColor.B, contentColor.A);
            dataModel.cssInfo = new FormulaCSSInfo() { fontSize = currentNodeModel.CurrentFontSize, fontColor = fontColor, backgroundColor = bgColor };

            webPanel.BackColor = ColorUtil.HexToColor(currentNodeModel.CurrentContentColor);
            string nodeString = dataModel.nodeString;
            // A null or empty node string is sent as a single space.
            if (string.IsNullOrEmpty(nodeString) && string.IsNullOrEmpty(nodeString))
            {
                nodeString = " ";
            }
            var formulaInfo = JsonConvert.SerializeObject(dataModel.formulaString).Replace("\\\\", "\\");
            var cssInfo = JsonConvert.SerializeObject(dataModel.cssInfo);
            var nodeType = dataModel.nodeType;
            if (formulaWebBrowser.Document != null)
            {
                //获取对应的元素  
                HtmlDocument doc = formulaWebBrowser.Document;
                //执行JS中的方法initData  
                object[] param = { nodeString, formulaInfo, nodeType, cssInfo };
                doc.InvokeScript("initData", param);
                // Sent after initData, with the node's MaxWidth.
                formulaWebBrowser.Document.InvokeScript("modifyMaxWidth", new object[] { CurrentNodeModel.MaxWidth });
            }
        }
        /// <summary>
        /// 窗口的大小变化时候，获取大小
        /// </summary>
        /// <param name="info"></param>
        public void sendEditorInfo(string info)
        {
            // A payload that parses to null is ignored.
            EditorSize sizeInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<EditorSize>(info);
            if (sizeInfo != null)
            {
                // Example with the designer's BorderPanel padding of 1 on each side and
                // fixedMargin 3: width 100.4 rounds to 100, plus 2 gives 102, plus 6 gives 108.
                // Height 40 gives 40 + 2 + 6 = 48, and 67 once offsetY is added. A width of 30
                // gives 32 + 6 = 38, which is below 50, so 50 is used. Convert.ToInt16 throws
                // OverflowException for values above 32767.
                int width = System.Convert.ToInt16(sizeInfo.width) + this.BorderPanel.Padding.Left + this.BorderPanel.Padding.Right;
                int height = System.Convert.ToInt16(sizeInfo.height) + this.BorderPanel.Padding.Top + this.BorderPanel.Padding.Bottom + fixedMargin * 2;
                width = (width + fixedMargin * 2 < minWidth) ? minWidth : width + fixedMargin * 2;
                int newWidth = width;
                int newHeight = height + offsetY;
                // The size is reassigned only when it changes or while the editor is hidden.
                if (newWidth != Width || newHeight != Height || isHidden == true)
                {
                    Width = newWidth;
                    Height = newHeight;
                }
                // Resized after the control, so the browser follows the new web panel size, again
                // fixedMargin*2 larger.
                formulaWebBrowser.Left = 0;
                formulaWebBrowser.Top = 0;
                formulaWebBrowser.Width = this.webPanel.Width + fixedMargin * 2;
                formulaWebBrowser.Height = this.webPanel.Height + fixedMargin * 2;
                // The first size report after ShowEditor places and shows the editor; later
                // reports only resize it.
                if (isHidden && TargetNode != null)
                {
                    ConfigueFormularEditor(new Size(Width, Height));
                }
                if (sizeInfo.associateInfo != null && AssociateForm.Instance().CanAssociate)
                {
                    string latexUncompleteExpression = sizeInfo.associateInfo.text;
                    // Walks every ancestor node. If any ancestor's text contains "向量", the flag
                    // passed to AssociaText is true.
                    NodeModel targetNode = TargetNode.NodeModel?.ParentNodeModel;
                    bool vecotr = false;
                    while (targetNode != null && !vecotr)
                    {
                        string content = targetNode.NodeString;
                        if (!string.IsNullOrEmpty(content) && content.Contains("向量"))
                        {
                            vecotr = true;
                        }
                        targetNode = targetNode.ParentNodeModel;
                    }
                    string latex = string.Copy(latexUncompleteExpression);
                    List<Associate> resultList = AssociateManager.ShareInstance().AssociaText(latex, vecotr);
                    // Non-empty results show the popup and return; empty results hide it.
                    if (resultList.Count > 0 && TargetNode != null)
                    {
                        AssociateForm.Instance().ShowForm(this, resultList, false);
                        return;
                    }
                    AssociateForm.Instance().HideForm();
                }
            }
        }
        /// <summary>
        /// Scrolls the page first and hides the control while attaching and moving it, so it
        /// appears in its final place. It is added to the node's page only when it has no parent,
        /// sits offsetY above the node's top-left corner, and hides the node's content beneath it.
        /// </summary>
        private void ConfigueFormularEditor(Size newSize)
        {
            AdaptivePageToMakeNodeVisible();
            Visible = false;
            isHidden = false;
            if (Parent == null)
            {
                TargetNode.ParentPage.Controls.Add(this);
            }
            Left = TargetNode.Left;
            Top = TargetNode.Top - offsetY;
            Width = newSize.Width;
            Height = newSize.Height;
            BringToFront();
            TargetNode.Editing = true;
            TargetNode.HideContent();
            Show();
        }
        /// <summary>
        /// Clamps the page offset so the node stays within the outer size, moving 50 past the
        /// violated bound. Example: node X 900, node width 100, outer width 800 gives xmin 200 and
        /// xmax 900. An offset of 100 becomes 250, and an offset of 1000 becomes 850.
        /// </summary>
        private void AdaptivePageToMakeNodeVisible()
        {
            Point pageOffset = TargetNode.ParentPage.GetPageOffsetPosition();
            Size pageOuterSize = TargetNode.ParentPage.Parent.Size;
            Size nodeSize = TargetNode.Size;
            int nodeXOffsetMin = 50;
            int nodeYOffsetMin = 50;
            int xmin = (TargetNode.Location.X - (pageOuterSize.Width - nodeSize.Width));
            int xmax = TargetNode.Location.X;
            int ymin = (TargetNode.Location.Y - (pageOuterSize.Height - nodeSize.Height));
            int ymax = TargetNode.Location.Y;
            if (pageOffset.X < xmin) pageOffset.X = xmin + nodeXOffsetMin;
            else if (pageOffset.X > xmax) pageOffset.X = xmax - nodeXOffsetMin;
            if (pageOffset.Y < ymin) pageOffset.Y = ymin + nodeYOffsetMin;
            else if (pageOffset.Y > ymax) pageOffset.Y = ymax - nodeYOffsetMin;
            TargetNode.ParentPage.UpdatePageOffset(pageOffset);
        }
        /// <summary>
        /// Aligns with the node's content position, offsetY above it.
        /// </summary>
        private void ReLocationFormulaView()
        {
            int newX = TargetNode.GetContentX();
            int newY = TargetNode.GetContentY();
            Left = newX;
            Top = newY - offsetY;
        }

        /// <summary>
        /// Acts only when a node is bound and the editor is shown, and then calls the page's
        /// outputFormat.
        /// </summary>
        public void HideEditor()
        {
            if (TargetNode != null)
            {
                if (!isHidden)
                {
                    //outputFormat
                    formulaWebBrowser.Document.InvokeScript("outputFormat");
                }
            }
        }
        /// <summary>
        /// When already hidden, a non-null action runs at once. Otherwise it is stored and runs at
        /// the end of RefreshPage. A null action always takes the second branch and clears any
        /// stored action.
        /// </summary>
        public void HideEditorWithAction(MethodInvoker methodInvoker)
        {
            if (isHidden == true && methodInvoker != null)
            {
                methodInvoker.Invoke();
            }
            else
            {
                this.MethodInvoker = methodInvoker;
                HideEditor();
            }
        }
        /// <summary>
        /// Decodes the node text and rebuilds the formula list on TargetNode's model. Publishing
        /// SetEditState false, hiding and scheduling the refresh happen even when no node is bound.
        /// </summary>
        public void sendFormatData(string _nodeString, string _formulaString)
        {
            if (TargetNode != null)
            {
                // Reverses the tokens from InitWebData; %9MB101; and %9MB102; come back as the
                // literal text they stood for, not as line breaks.
                var nodeString = _nodeString
                .Replace("%9MB101;", "\\r\\n")
                .Replace("%9MB102;", "\\n")
                .Replace("%9MB103;", "\\")
                .Replace("%9MB104;", "'")
                .Replace("%9MB105;", "\"");
                // The space placeholder is used only when both raw inputs are empty.
                if (string.IsNullOrEmpty(_nodeString) && string.IsNullOrEmpty(_formulaString))
                {
                    nodeString = " ";
                }
                TargetNode.NodeModel.NodeString = nodeString;
                // When the formula JSON parses to null, an empty collection replaces the old
                // formulas, so earlier formulas are never kept.
                List<FormulaInformation> info = Newtonsoft.Json.JsonConvert.DeserializeObject<List<FormulaInformation>>(_formulaString);
                if (info != null)
                {
                    TargetNode.NodeModel.FormulaModels = new ObservableCollection<FormulaModel>();
                    foreach (FormulaInformation formulaInformation in info)
                    {
                        FormulaModel model = new FormulaModel();
                        model.formulaLatex = formulaInformation.formulaLatex;
                        model.formulaBase64 = formulaInformation.formulaBase64;
                        model.formulaLocation = formulaInformation.formulaLocation;
                        model.formulaSvgBase64 = formulaInformation.formulaSvgBase64;
                        TargetNode.NodeModel.FormulaModels.Add(model);
                    }
                }
                else
                {
                    TargetNode.NodeModel.FormulaModels = new ObservableCollection<FormulaModel>();
                }
            }
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<Infrastucture.EventNames.SetEditState>().Publish(false);
            this.Hide();            
            if (TargetNode != null)
            {
                TargetNode.Editing = false;
                TargetNode.SaveData();
                TargetNode.ShowContent();
            }
            // The background thread only posts RefreshPage through BeginInvoke, so the refresh
            // runs on the UI thread after this call returns, not inside it.
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(threadWork));
            t.IsBackground = true;
            t.Start();

        }
        /// <summary>
        /// Ignores the data and behaves like HideEditor.
        /// </summary>
        public void endRichTextEditor(string data) 
        {
            HideEditor();
        }
        /// <summary>
        /// Inserts the LaTeX into the page with a second argument of 0; nothing happens when there
        /// is no document. EnterLatexEditState passes an empty string.
        /// </summary>
        private void GetLatex(string latex)
        {

            if (formulaWebBrowser.Document != null)
            {
                formulaWebBrowser.Document.InvokeScript("clickLatexButton", new object[] { latex, 0 });
            }
        }
        private void threadWork()
        {
            DeleWork deleWork = new DeleWork(RefreshPage);
            this.BeginInvoke(deleWork);
        }
        /// <summary>
        /// Relayouts only while the node is still on a visible parent. A node at Level 0 also
        /// renames the map model from its text.
        /// </summary>
        private void RefreshPage()
        {
            GraphCanvas.EnbaleReflushLayout = true;
            if (TargetNode != null && TargetNode.Parent != null && TargetNode.Parent.Visible == true)
            {
                TargetNode.IsOnMove = false;
                TargetNode.ChangeMyFoldState(TargetNode.NodeModel.HideSubNode, false);
                TargetNode.UpdateNodeSize();
                TargetNode.ParentPage.RefreshLayout();
                TargetNode.ParentPage.DrawConnectPaths();
                page = TargetNode.ParentPage;
                // Deselects both the view and the model.
                TargetNode.IsSelected = TargetNode.NodeModel.IsSelected = false;
                TargetNode.ShowMouseClickBorder();
                page.CurrNode = TargetNode;
                if (TargetNode.Level == 0)
                {
                    page.UpdateMapModelName(TargetNode.NodeModel.NodeString);
                }
            }
            // This reset always runs, even for a detached node, so the next sendEditorInfo can
            // show the editor again.
            TargetNode = null;
            isHidden = true;
            webPanel.Enabled = false;
            if (page != null && page.Parent != null)
            {
                page.Parent.Focus();
            }
            if (MethodInvoker != null)
            {
                // Cleared right after invocation, so the action runs only once.
                MethodInvoker.Invoke();
                MethodInvoker = null;
            }
        }
        /// <summary>
        /// Detaching lets the next ConfigueFormularEditor add the control to the target node's
        /// page.
        /// </summary>
        public void RemoveFromSuper()
        {
            if (Parent != null)
            {
                Parent.Controls.Remove(this);
                Parent = null;
            }
        }

        /// <summary>
        /// "0" publishes nothing; any other value marks that editing has started.
        /// </summary>
        public void latexStatus(string data)
        {
            if (data != "0")
            {
                //表示开始编辑了
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<Infrastucture.EventNames.SetEditState>().Publish(true);
            }
        }
        /// <summary>
        /// Clearing the flag makes the next ShowEditor renavigate. The page's error text is
        /// published as an Error message.
        /// </summary>
        public void sendError(string info)
        {
            webViewLoaded = false;
            TrackedMessage message = new TrackedMessage(info, EventNames.MessageType.Error, null);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<EventNames.SendMessageEvent>().Publish(message);
        }
        /// <summary>
        /// Page log text is published as an INFO message.
        /// </summary>
        public void sendRichLog(string info)
        {
            TrackedMessage message = new TrackedMessage(info, EventNames.MessageType.INFO, null);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<EventNames.SendMessageEvent>().Publish(message);
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            EnterLatexEditState();
        }

        /// <summary>
        /// Inserts empty LaTeX into the page, then marks editing as started.
        /// </summary>
        public void EnterLatexEditState()
        {
            GetLatex("");
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<Infrastucture.EventNames.SetEditState>().Publish(true);
        }
        #endregion


    }

}
