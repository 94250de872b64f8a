/*
 * xUnit facts for shared helpers and models: hex colour conversion, NodeIndex comparison, skin
 * lookup by index, and NodeModel's notification when its parent changes.
 */
using System.ComponentModel;
using System.Drawing;
using Business.BusinessModel;
using Business.BusinessModel.Model;
using Common;
using Xunit;

namespace Tests.Business
{
    public class SharedLayerTests
    {
        [Fact]
        public void ColorHexRoundTripsWithAlpha()
        {
            Color color = Color.FromArgb(0x80, 0x11, 0x22, 0x33);
            // The alpha byte is written first, as #AARRGGBB, and a six-digit hex without alpha
            // reads back fully opaque (A = 255).
            Assert.Equal("#80112233", ColorUtil.ColorToHex(color));
            Assert.Equal(color.ToArgb(), ColorUtil.HexToColor(ColorUtil.ColorToHex(color)).ToArgb());
            Assert.Equal(255, ColorUtil.HexToColor("#112233").A);
        }

        [Fact]
        public void NodeIndexComparesSidesOnlyUnderTheRoot()
        {
            // The expectation is that indexes with the same third argument compare equal by
            // default even when the first two are swapped, that they differ once the sides are
            // compared (true), and that they differ when the third argument differs.
            NodeIndex index = new NodeIndex(0, -1, 2);
            NodeIndex otherSide = new NodeIndex(-1, 0, 2);
            Assert.True(index.EqualsTo(otherSide));
            Assert.False(index.EqualsTo(otherSide, true));
            Assert.False(index.EqualsTo(new NodeIndex(0, -1, 3)));
        }

        [Fact]
        public void SkinIndexOutsideTheTableGivesTheFirstSkin()
        {
            SkinModel first = SkinManager.GetSkinModel(new MapModel { SkinIndex = 0 });
            SkinModel second = SkinManager.GetSkinModel(new MapModel { SkinIndex = 1 });
            // Index 99 is past the end of the skin table, so both the background and root-node
            // colours must equal skin 0's. Skins 0 and 1 must differ so that this equality means
            // something.
            SkinModel outside = SkinManager.GetSkinModel(new MapModel { SkinIndex = 99 });
            Assert.NotEqual(first.backColor, second.backColor);
            Assert.Equal(first.backColor, outside.backColor);
            Assert.Equal(first.rootNodeBackColor, outside.rootNodeBackColor);
        }

        [Fact]
        public void SettingTheParentRaisesParentNodeModel()
        {
            NodeModel node = new NodeModel();
            string raised = null;
            // Only the last property name raised is kept, so the assertion needs ParentNodeModel
            // to be the final notification from the setter.
            node.PropertyChanged += (object sender, PropertyChangedEventArgs e) => raised = e.PropertyName;
            node.ParentNodeModel = new NodeModel();
            Assert.Equal("ParentNodeModel", raised);
        }
    }
}
