/*
 * Resizes the image nodes on a canvas page by a ratio, always starting from stored baseline sizes
 * rather than the controls' current sizes, so repeated calls do not compound. Callers first
 * register, per node id, a map from control name to an "x;y;width;height;fontSize" string through
 * AddInfo. Rotate then walks the page's direct child controls and, for each MMImageNode,
 * multiplies the stored width and height of the node and its sub-controls by the ratio.
 * UpdateFontInfo rewrites the font field of a stored entry. Missing or malformed entries parse to
 * zeros, and exceptions are published as a TrackedMessage through SendMessageEvent instead of
 * being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using DAL;
using Infrastucture;
using Infrastucture.EventNames;
using Microsoft.Practices.Prism.Events;
using GraphicsLayoutHelper.NodeControl;
using System.Windows.Forms;

namespace GraphicsLayoutHelper
{
    public class PageRotateMgr
    {
        #region 字段
        GraphCanvas _targetPage;
        /// <summary>
        /// Outer key is a node id, inner key a control name, and the value is the
        /// semicolon-separated baseline string parsed by GetInfoValues.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> _pageCtrlInfo;
        #endregion

        public PageRotateMgr(GraphCanvas page)
        {
            _pageCtrlInfo = new Dictionary<string, Dictionary<string, string>>();
            _targetPage = page;
        }

        /// <summary>
        /// Adds or replaces the whole inner map for an id. The dictionary object is stored as
        /// passed, so later UpdateFontInfo calls write into that same instance.
        /// </summary>
        public void AddInfo(string key, Dictionary<string, string> value)
        {
            if (!_pageCtrlInfo.ContainsKey(key))
            {
                _pageCtrlInfo.Add(key, value);
            }
            else
            {
                _pageCtrlInfo[key] = value;
            }
        }

        public void Rotate(float ratio)
        {
            try
            {
                // A zero or negative ratio leaves every control untouched.
                if (!isValidRotateRatio(ratio))
                {
                    return;
                }

                foreach (var ctrl in _targetPage.Controls)
                {
                    MMBaseNode node = ctrl as MMBaseNode;
                    if (node != null)
                    {
                        RotateNode(node, ratio);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception part way through the loop stops it there, so nodes already resized
                // keep their new sizes and later ones keep their old sizes.
                var msgTrack = new TrackedMessage(this.GetType().FullName, MessageType.Error, e);
                EventAggregatorRepository.GetInstance().eventAggregator.
                    GetEvent<SendMessageEvent>().Publish(msgTrack);
            }
        }

        void RotateNode(MMBaseNode node, float ratio)
        {
            //更新子控件的尺寸大小
            if (node is WPFNormalNode)
            {
                // WPFNormalNode, and any node type other than MMImageNode, is left at its current
                // size.
                return;
            }
            else if (node is MMImageNode)
            {
                MMImageNode imgNode = (MMImageNode)node;
                // Every size below comes from the entry stored under the node's Id and the
                // sub-control's Name, so each sub-control must have been registered under exactly
                // that name.
                float[] bgSize = GetInfoValues(imgNode.Id, imgNode.Name);

                // Indexes 2 and 3 are the stored width and height, and the int cast truncates. A
                // stored width of 100 gives 150 at ratio 1.5 and 33 at ratio 0.333. A missing
                // entry yields zeros, so that control becomes 0×0. Positions and fonts are not
                // changed.
                int imgWidth = (int)(bgSize[2] * ratio);
                int imgHeight = (int)(bgSize[3] * ratio);

                imgNode.Width = imgWidth;
                imgNode.Height = imgHeight;
                
                //背景面板
                //更新WTL_UControl背景面板的大小
                float[] bgInfo = GetInfoValues(imgNode.Id, imgNode.BackCtrl.Name);

                int bgWidth = (int)(bgInfo[2] * ratio);
                int bgHeight = (int)(bgInfo[3] * ratio);

                imgNode.BackCtrl.Width = bgWidth;
                imgNode.BackCtrl.Height = bgHeight;

                //图片
                //更新图片控件的大小
                float[] imgInfo = GetInfoValues(imgNode.Id, imgNode.ImageCtrl.Name);

                int imageCtrlWidth = (int)(imgInfo[2] * ratio);
                int imageCtrlHeight = (int)(imgInfo[3] * ratio);

                imgNode.ImageCtrl.Width = imageCtrlWidth;
                imgNode.ImageCtrl.Height = imageCtrlHeight;

                //添加普通节点按钮
                //更新这两个按钮的大小
                float[] nnInfo = GetInfoValues(imgNode.Id, imgNode.AddNormalNodeBtn.Name);

                int nnBtnWidth = (int)(nnInfo[2] * ratio);
                int nnBtnHeight = (int)(nnInfo[3] * ratio);

                imgNode.AddNormalNodeBtn.Size = new Size(nnBtnWidth, nnBtnHeight);

                //添加备注节点按钮
                //更新这两个按钮的大小
                float[] ntInfo = GetInfoValues(imgNode.Id, imgNode.AddNoteNodeBtn.Name);

                int ntBtnWidth = (int)(ntInfo[2] * ratio);
                int ntBtnHeight = (int)(ntInfo[3] * ratio);

                imgNode.AddNoteNodeBtn.Size = new Size(ntBtnWidth, ntBtnHeight);
                
                //展开按钮
                float[] ebInfo = GetInfoValues(imgNode.Id, imgNode.ExpandButton.Name);

                int ebBtnWidth = (int)(ebInfo[2] * ratio);
                int ebBtnHeight = (int)(ebInfo[3] * ratio);

                imgNode.ExpandButton.Size = new Size(ebBtnWidth, ebBtnHeight);
            }
        }

        /// <summary>
        /// 缩放控件，设置字体信息
        /// </summary>
        /// <param name="id">控件ID</param>
        /// <param name="name">控件名字</param>
        /// <param name="newFont">控件字体</param>
        public void UpdateFontInfo(string id, string name, Font newFont)
        {
            // Nothing happens for an unknown id. A known id with an unknown name still writes,
            // because the indexer adds the name, and the stored string then has zero position and
            // size.
            if (_pageCtrlInfo.ContainsKey(id))
            {
                float[] infoArray = GetInfoValues(id, name);

                // Position and size are written back as integers, so a stored "10.6" becomes "10"
                // after this call.
                int x = (int)infoArray[0];
                int y = (int)infoArray[1];
                int width = (int)infoArray[2];
                int height = (int)infoArray[3];
                float fontSize = infoArray[4];

                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append(x + ";");
                strBuilder.Append(y + ";");
                strBuilder.Append(width + ";");
                strBuilder.Append(height + ";");

                //重新设置位置信息
                if (newFont == null)
                {
                    // A null font keeps the stored font size. Otherwise newFont.Size replaces it,
                    // expressed in that font's own unit.
                    strBuilder.Append(fontSize);
                }
                else
                {
                    strBuilder.Append(newFont.Size);
                }

                _pageCtrlInfo[id][name] = strBuilder.ToString();
            }
        }

        public bool ContainsInfo(string id)
        {
            return _pageCtrlInfo.ContainsKey(id);
        }

        bool isValidRotateRatio(float ratio)
        {
            if (ratio <= 0)
            {
                return false;
            }

            return true;
        }

        float[] GetInfoValues(string id, string name)
        {
            //0x, 1y, 2width, 3height, 4fontSize
            float[] infoArray = new float[5];
            try
            {
                string infoStr = GetInfoStr(id, name);
                if (String.IsNullOrEmpty(infoStr))
                {
                    return infoArray;
                }

                string[] splitInfoArray = infoStr.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // RemoveEmptyEntries drops empty pieces, so "1;;2;3;4;5" still yields five fields.
                // Any count other than five returns all zeros.
                if (splitInfoArray.Length != 5)
                {
                    return infoArray;
                }
                
                for (int index = 0; index < splitInfoArray.Length; ++index)
                {
                    // Convert.ToSingle uses the current culture and throws on bad text. The catch
                    // below then returns the array as filled so far, so "10;abc;100;40;9" gives
                    // [10,0,0,0,0].
                    infoArray[index] = Convert.ToSingle(splitInfoArray[index].Trim());
                }

                return infoArray;
            }
            catch (Exception e)
            {
                var msgTrack = new TrackedMessage(this.GetType().FullName, MessageType.Error, e);
                EventAggregatorRepository.GetInstance().eventAggregator.
                    GetEvent<SendMessageEvent>().Publish(msgTrack);
            }
            
            return infoArray;
        }

        string GetInfoStr(string id, string name)
        {
            // Returns an empty string when either the id or the name is absent, which
            // GetInfoValues turns into five zeros.
            string info = "";

            if (_pageCtrlInfo.ContainsKey(id))
            {
                Dictionary<string, string> info1 = _pageCtrlInfo[id];
                if (info1.ContainsKey(name))
                {
                    info = info1[name];
                }
            }

            return info;
        }
    }
}
