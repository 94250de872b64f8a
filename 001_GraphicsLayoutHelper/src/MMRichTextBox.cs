/*
 * Extends RichTextBox with its own undo and redo, built from whole RTF snapshots, and can render
 * its contents into a bitmap. OnTextChanged pushes the previous RTF onto UndoList whenever the
 * visible control changes outside an undo or redo. ProcessCmdKey answers Ctrl+Z and Ctrl+Y by
 * swapping whole RTF strings between the two stacks. GetImage draws the text through the
 * EM_FORMATRANGE message into a device context taken from a new bitmap and returns a copy of that
 * bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GraphicsLayoutHelper
{
    public partial class MMRichTextBox : RichTextBox
    {
        protected override bool ProcessCmdKey(ref Message m, Keys keyData)
        {
            // Ctrl+Z moves the current RTF onto RedoList and restores the newest snapshot from
            // UndoList. Returning true marks the key as handled, so the base RichTextBox undo does
            // not also run.
            if (keyData == (Keys.Z | Keys.Control))
            {
                if (UndoList.Any())
                {
                    // Assigning Rtf below raises TextChanged; without this flag OnTextChanged
                    // would push that restore as a new undo step and clear RedoList.
                    isRedo = true;

                    var str = this.Rtf;
                    this.Rtf = UndoList.Pop();
                    RedoList.Push(str);
                    isRedo = false;
                    return true;
                }
                else
                {
                    // With nothing to undo, the method returns false without calling the base, so
                    // the key goes on through normal key processing.
                    return false;
                }
            }
            else if (keyData == (Keys.Y | Keys.Control))
            {
                // Ctrl+Y mirrors Ctrl+Z with the stacks swapped, so the current RTF becomes an
                // undo step again.
                if (RedoList.Any())
                {
                    isRedo = true;
                    var str = this.Rtf;
                    this.Rtf = RedoList.Pop();
                    UndoList.Push(str);
                    isRedo = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return base.ProcessCmdKey(ref m, keyData);
        }

        /// <summary>
        /// 加载 rich text 控件是在选中 rich 控件页面之后的才完成
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextChanged(EventArgs e)
        {
            this.count += 1;
            // Changes made while restoring or while the control is hidden do not create undo
            // steps. oldRtfValue is still updated below, so the first visible edit undoes back to
            // the text loaded while hidden. A new edit ends what could be redone.
            if (!this.isRedo && this.Visible)
            {
                UndoList.Push(this.oldRtfValue);
                RedoList.Clear();
            }
            oldRtfValue = this.Rtf;
            base.OnTextChanged(e);
        }

        Stack<string> RedoList = new Stack<string>();
        Stack<string> UndoList = new Stack<string>();
        string oldRtfValue = "";
        bool isRedo = false;
        
        int count = 0;

        public MMRichTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These structs are passed to the rich edit control as raw memory, so their field order
        /// must match the Win32 CHARRANGE, FORMATRANGE and RECT layouts that StructureToPtr writes
        /// out in declaration order.
        /// </summary>
        private struct CHARRANGE
        {
            public int cpMin;
            public int cpMax;
        }

        private struct FORMATRANGE
        {
            public System.IntPtr hdc;
            public System.IntPtr hdcTarget;
            public RECT rc;
            public RECT rcPage;
            public CHARRANGE chrg;
        }

        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern bool HideCaret(System.IntPtr hWnd);

        public void HideCursor()
        {
            HideCaret(this.Handle);
        }

        [DllImport("USER32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam);

        const int WM_USER = 1024;
        /// <summary>
        /// EM_FORMATRANGE makes the rich edit control format a range of text into the device
        /// context named in FORMATRANGE, and draw it when wParam is nonzero.
        /// </summary>
        const int EM_FORMATRANGE = (WM_USER + 57);

        public Bitmap GetImage()
        {
            try
            {
                int start = 0;

                Bitmap img = null;
                // A zero width or height skips all drawing, and the method then returns null.
                if (this.Width != 0 && this.Height != 0)
                {
                    img = new Bitmap(this.Width, this.Height);
                    using (Graphics g = Graphics.FromImage(img))
                    {
                        const double anInchX = 14.91, anInchY = 14.99;
                        RECT rect;
                        rect = new RECT();


                        FORMATRANGE fmtRange;
                        fmtRange = new FORMATRANGE();


                        System.IntPtr nPrintObject = System.IntPtr.Zero;
                        System.IntPtr nPrintDC = System.IntPtr.Zero;
                        System.IntPtr lParam = System.IntPtr.Zero;

                        rect.Top = 0;
                        // The bitmap's clip bounds in pixels are multiplied by the two fixed
                        // factors above to size the format rectangle.
                        rect.Bottom = (int)Math.Ceiling(g.VisibleClipBounds.Height * anInchY);
                        rect.Left = 0;
                        rect.Right = (int)Math.Ceiling(g.VisibleClipBounds.Width * anInchX);

                        nPrintDC = g.GetHdc();

                        fmtRange.chrg.cpMin = start;
                        // cpMin 0 with cpMax -1 selects the whole text.
                        fmtRange.chrg.cpMax = -1;
                        fmtRange.hdc = nPrintDC;
                        fmtRange.hdcTarget = nPrintDC;
                        fmtRange.rc = rect;

                        // SendMessage takes the struct as a pointer, so it is copied into
                        // unmanaged memory; the block is freed right after the synchronous call
                        // returns.
                        lParam = Marshal.AllocCoTaskMem(Marshal.SizeOf(fmtRange));
                        Marshal.StructureToPtr(fmtRange, lParam, false);
                        SendMessage(this.Handle, EM_FORMATRANGE, 1, lParam);
                        Marshal.FreeCoTaskMem(lParam);

                        // The HDC must be released before the Graphics is disposed and before the
                        // bitmap is used again.
                        g.ReleaseHdc(nPrintDC);
                    }
                }

                // The clone is returned, and the using block disposes the drawn bitmap.
                if (img != null)
                    using (img)
                        return (Bitmap)img.Clone();
            }
            catch (Exception ex)
            {
                // Any failure is published as an error TrackedMessage through the event
                // aggregator, and null is returned instead of throwing.
                var trackedMessage = new Infrastucture.EventNames.TrackedMessage(this.GetType().FullName, Infrastucture.EventNames.MessageType.Error, ex);
                Infrastucture.EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<Infrastucture.EventNames.SendMessageEvent>().Publish(trackedMessage);
            }
            return null;
        }
    }
}
