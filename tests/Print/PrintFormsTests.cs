/*
 * Tests for the print and preview forms, controls and helpers. The tests call non-public handlers
 * such as OnClick, OnMouseDown and ProcessCmdKey through reflection. They also check that controls
 * and popups paint by rendering them to bitmaps and counting distinct colours. The first test
 * shows a host form with a page canvas, a zoom control, a tab and a preview token, then closes the
 * result popup by clicking inside its close area and double-clicks the token to open a preview.
 * The other tests cover zoom limits, undo and redo in the rich text box, rewriting stored font
 * entries, and stripping the data-URI prefix from base64 text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Business.BusinessModel;
using Business.Enum;
using GraphicsLayoutHelper;
using Infrastucture;
using Infrastucture.EventNames;
using Xunit;

namespace Tests.Print
{
    public class PrintFormsTests
    {
        /// <summary>
        /// Looks up a non-public instance method by name on the control's runtime type and invokes
        /// it with the given arguments. It returns whatever that method returns, such as the boxed
        /// bool from ProcessCmdKey. If no method has that name, GetMethod returns null and the
        /// Invoke call throws.
        /// </summary>
        private static object Raise(Control control, string method, params object[] args)
        {
            return control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, args);
        }

        /// <summary>
        /// Draws the control as the screen would and returns the colours it shows.
        /// </summary>
        private static HashSet<int> PaintedColours(Control control)
        {
            // The bitmap matches the control's size, so a control with zero width or height cannot
            // be measured, because Bitmap rejects such sizes.
            using (Bitmap bitmap = new Bitmap(control.Width, control.Height))
            {
                control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
                HashSet<int> colours = new HashSet<int>();
                for (int x = 0; x < bitmap.Width; x++)
                {
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        // Colours are stored as ARGB integers, so a control painted in one flat
                        // colour yields a set of exactly one.
                        colours.Add(bitmap.GetPixel(x, y).ToArgb());
                    }
                }
                return colours;
            }
        }

        [Fact]
        public void FormsAndPopupsOpenAndPaintAndTheTokenOpensThePreview()
        {
            // The flag is static, so it is turned off before any canvas is built and stays off for
            // later tests in the same process.
            GraphCanvas.EnbaleReflushLayout = false;
            using (Form host = new Form { Size = new Size(800, 600) })
            using (MutiPrintForm printForm = new MutiPrintForm { MsgInfo = "3页" })
            {
                Panel panel = new Panel { Dock = DockStyle.Fill };
                host.Controls.Add(panel);
                GraphCanvas page = new GraphCanvas(ClientType.Student, panel, new MapModel());
                UserScaleControl scale = new UserScaleControl(page);
                page.Controls.Add(scale);
                PageTabControl tab = new PageTabControl("Map 1", "1");
                panel.Controls.Add(tab);
                // Page number 2 is what the preview's page label must show later in this test.
                PrintImage printImage = new PrintImage("n1", 1, new Bitmap(600, 400)) { PageNumber = 2 };
                // Setting PrintForm is what makes printForm the owner of the preview that the
                // double-click opens.
                PreViewTokenCtrl token = new PreViewTokenCtrl(printImage, false, "水印") { PrintForm = printForm };
                panel.Controls.Add(token);
                // Showing the forms and pumping messages creates handles and runs layout, so the
                // later paint checks see real content.
                host.Show();
                page.Show();
                Application.DoEvents();

                FormulaHelpForm help = FormulaHelpForm.GetInstance();
                PreViewFormUtil util = new PreViewFormUtil(printImage, printForm, false);
                PopForm result = util.GetScanccessfulPop();
                Rectangle closeRect = Rectangle.Empty;
                // The popup reports its close rectangle through this callback, and the captured
                // value supplies the click target further down.
                result.ChangeLayoutCallBackHandler += rect => closeRect = rect;
                List<Form> popups = new List<Form> { help, util.GetPreViewForm(), result };
                foreach (Form popup in popups)
                {
                    popup.Show();
                }
                Application.DoEvents();
                // Mono's DrawToBitmap leaves out child controls, so the tab is checked through its label.
                foreach (Control control in popups.Concat(new Control[] { tab.ContentLable, token }))
                {
                    // More than one colour means something besides the background was drawn. The
                    // type name labels whichever control fails.
                    Assert.True(PaintedColours(control).Count > 1, control.GetType().Name);
                }
                // The zoom buttons' images are blank placeholders, so the toolbar shows its panel.
                Panel tools = scale.Panel_EnlargeAnNarrowTool;
                Assert.Equal(new[] { tools.BackColor.ToArgb() }, PaintedColours(tools));

                // A click at (1,1) lies outside the close rectangle, so the popup must stay
                // visible.
                Raise(result, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                Assert.True(result.Visible);
                // This targets the centre of the close rectangle. For example, a rectangle at
                // (100,10) sized 20×20 gives (110,20).
                Point close = closeRect.Location + new Size(closeRect.Width / 2, closeRect.Height / 2);
                Raise(result, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, close.X, close.Y, 0));
                Assert.True(result.IsDisposed);

                Raise(token, "OnDoubleClick", EventArgs.Empty);
                // Single also asserts that exactly one preview form was opened by the
                // double-click.
                PrintPreViewForm preview = Application.OpenForms.OfType<PrintPreViewForm>().Single();
                Assert.True(preview.Visible);
                Assert.Same(printForm, preview.Owner);
                // The preview must show the token's own image object, inside exactly one panel
                // that holds exactly one PictureBox.
                Assert.Same(printImage.ResImg, preview.Controls.OfType<Panel>().Single().Controls.OfType<PictureBox>().Single().Image);
                Assert.Equal("页码2", preview.Controls.OfType<PageNumberLable>().Single().Text);
                preview.Close();
                // The popups are not inside a using block, so they are disposed here by hand.
                popups.ForEach(p => p.Dispose());
            }
        }

        /// <summary>
        /// Four narrowings reach 0.2 and the fifth clamps there and disables; from 0.2 four
        /// enlargings reach 1.0 and one more clamps and disables.
        /// </summary>
        [Fact]
        public void ZoomButtonsStepTheRatioAndDisableAtTheLimits()
        {
            GraphCanvas.EnbaleReflushLayout = false;
            using (Form host = new Form())
            {
                GraphCanvas page = new GraphCanvas(ClientType.Student, host, new MapModel());
                UserScaleControl scale = new UserScaleControl(page);
                host.Controls.Add(scale);
                // Find searches nested controls, and Single fails the test unless exactly one
                // control has the name.
                Func<string, PictureBox> button = name => (PictureBox)scale.Controls.Find(name, true).Single();
                PictureBox enlarge = button("pictureBtn_Enlarge"), narrow = button("pictureBtn_Narrow");
                // Each click first asserts the button is enabled, so clicking a disabled button
                // fails the test. The lambda then returns the ratio after the click.
                Func<PictureBox, float> click = box =>
                {
                    Assert.True(box.Enabled);
                    Raise(box, "OnClick", EventArgs.Empty);
                    return page.RotateRatio;
                };
                // At the starting ratio of 1, enlarge is already disabled, and the page buttons
                // Pre and Next are disabled throughout.
                Assert.Equal(1f, page.RotateRatio);
                Assert.False(enlarge.Enabled);
                Assert.False(button("pictureBtn_Pre").Enabled);
                Assert.False(button("pictureBtn_Next").Enabled);

                float[] down = Enumerable.Range(0, 5).Select(i => click(narrow)).ToArray();
                // Ratios are rounded to four places because repeated float steps drift slightly
                // from 0.8, 0.6 and so on.
                Assert.Equal(new[] { 0.8, 0.6, 0.4, 0.2, 0.2 }, down.Select(r => Math.Round(r, 4)));
                Assert.False(narrow.Enabled);
                Assert.True(enlarge.Enabled);

                float[] up = Enumerable.Range(0, 5).Select(i => click(enlarge)).ToArray();
                Assert.Equal(new[] { 0.4, 0.6, 0.8, 1, 1 }, up.Select(r => Math.Round(r, 4)));
                Assert.False(enlarge.Enabled);
                Assert.True(narrow.Enabled);
                Assert.False(button("pictureBtn_Pre").Enabled || button("pictureBtn_Next").Enabled);
            }
        }

        [Fact]
        public void RichTextBoxUndoesAndRedoesWithItsOwnStacks()
        {
            using (Form host = new Form())
            {
                MMRichTextBox box = new MMRichTextBox();
                host.Controls.Add(box);
                // Text set before the form is shown is the starting content, and the first Ctrl+Z
                // below shows there is nothing to undo yet.
                box.Text = "loaded";
                Func<Keys, bool> press = keys =>
                {
                    // ProcessCmdKey takes the message by reference, so the arguments go in an
                    // array that Invoke can write back into.
                    object[] args = { new Message(), keys };
                    return (bool)Raise(box, "ProcessCmdKey", args);
                };
                Assert.False(press(Keys.Control | Keys.Z));
                host.Show();
                // This edit happens after the form is shown, so it is the one that Ctrl+Z must
                // undo.
                box.Text = "edited";

                Assert.True(press(Keys.Control | Keys.Z));
                // Trailing whitespace is trimmed before comparing text.
                Assert.Equal("loaded", box.Text.TrimEnd());
                // Only one edit was made, so a second undo reports that nothing was handled. The
                // same holds for the second redo below.
                Assert.False(press(Keys.Control | Keys.Z));
                Assert.True(press(Keys.Control | Keys.Y));
                Assert.Equal("edited", box.Text.TrimEnd());
                Assert.False(press(Keys.Control | Keys.Y));
            }
        }

        [Fact]
        public void UpdateFontInfoRewritesTheStoredEntryOfKnownIdsOnly()
        {
            PageRotateMgr rotate = new PageRotateMgr(null);
            // The stored entry is five semicolon-separated fields. The first field is 10.5, and
            // the last field, 9, is the one a font size replaces.
            Dictionary<string, string> info = new Dictionary<string, string> { { "box", "10.5;20;100;40;9" } };
            rotate.AddInfo("n1", info);

            // Even with no font, the entry is rewritten: 10.5 becomes 10 while the size 9 is kept.
            rotate.UpdateFontInfo("n1", "box", null);
            Assert.Equal("10;20;100;40;9", info["box"]);
            // A 12-point font replaces only the last field, which turns 9 into 12.
            rotate.UpdateFontInfo("n1", "box", new Font(FontFamily.GenericSansSerif, 12));
            Assert.Equal("10;20;100;40;12", info["box"]);
            // An id with no stored info is neither added nor allowed to change entries stored
            // under another id.
            rotate.UpdateFontInfo("n2", "box", new Font(FontFamily.GenericSansSerif, 14));
            Assert.False(rotate.ContainsInfo("n2"));
            Assert.Equal("10;20;100;40;12", info["box"]);
        }

        [Fact]
        public void GetValidBase64StripsTheDataUriPrefix()
        {
            // The event aggregator is a shared singleton, so errors published by GetValidBase64
            // are captured here through its message event.
            List<TrackedMessage> errors = new List<TrackedMessage>();
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SendMessageEvent>()
                .Subscribe(m => errors.Add(m));

            // The prefix up to the comma is removed and the stripped value is written back into
            // image, so a second call returns the same result.
            FormulaData data = new FormulaData { image = "data:image/png;base64,iVBOR" };
            Assert.Equal("iVBOR", data.GetValidBase64());
            Assert.Equal("iVBOR", data.image);
            Assert.Equal("iVBOR", data.GetValidBase64());

            // Without a comma the call returns null, leaves image unchanged and publishes an error
            // message.
            data.image = "data:image/png;base64";
            Assert.Null(data.GetValidBase64());
            Assert.Equal("data:image/png;base64", data.image);
            Assert.Contains(errors, m => m.Type == MessageType.Error && m.Message == "get vaild base64 data error！");
        }
    }
}
