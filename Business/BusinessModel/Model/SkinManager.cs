using Common;

namespace Business.BusinessModel.Model
{
    /// <summary>
    /// 官方标准皮肤
    /// </summary>
    public static class SkinManager
    {
        /// <summary>
        /// Each row: background, line, then border, back and text colour of root, main, normal and
        /// label nodes.
        /// </summary>
        private static readonly string[][] Skins =
        {
            new[] { "#FFFFFFFF", "#FF5B9BD5", "#FF2E75B6", "#FF2E75B6", "#FFFFFFFF", "#FF5B9BD5", "#FFDEEBF7", "#FF000000",
                    "#FF5B9BD5", "#FFFFFFFF", "#FF000000", "#FFFFC000", "#FFFFF2CC", "#FF7F6000" },
            new[] { "#FFF5F5F0", "#FF70AD47", "#FF548235", "#FF548235", "#FFFFFFFF", "#FF70AD47", "#FFE2F0D9", "#FF000000",
                    "#FF70AD47", "#FFFFFFFF", "#FF000000", "#FFED7D31", "#FFFBE5D6", "#FF843C0C" },
            new[] { "#FF262626", "#FFBFBFBF", "#FFFF6600", "#FFFF6600", "#FFFFFFFF", "#FFBFBFBF", "#FF404040", "#FFFFFFFF",
                    "#FF7F7F7F", "#FF262626", "#FFFFFFFF", "#FFFFC000", "#FF262626", "#FFFFC000" }
        };

        /// <summary>
        /// 通过皮肤索引号获取官方标准的皮肤模型；索引无效时返回第一套皮肤
        /// </summary>
        public static SkinModel GetSkinModel(MapModel mapModel)
        {
            int index = mapModel == null ? 0 : mapModel.SkinIndex;
            string[] c = index >= 0 && index < Skins.Length ? Skins[index] : Skins[0];
            return new SkinModel
            {
                backColor = ColorUtil.HexToColor(c[0]),
                lineColor = ColorUtil.HexToColor(c[1]),
                rootNodeBorderColor = ColorUtil.HexToColor(c[2]),
                rootNodeBackColor = ColorUtil.HexToColor(c[3]),
                rootNodeTextColor = ColorUtil.HexToColor(c[4]),
                mainNodeBorderColor = ColorUtil.HexToColor(c[5]),
                mainNodeBackColor = ColorUtil.HexToColor(c[6]),
                mainNodeTextColor = ColorUtil.HexToColor(c[7]),
                normalNodeBorderColor = ColorUtil.HexToColor(c[8]),
                normalNodeBackColor = ColorUtil.HexToColor(c[9]),
                normalNodeTextColor = ColorUtil.HexToColor(c[10]),
                labelNodeBorderColor = ColorUtil.HexToColor(c[11]),
                labelNodeBackColor = ColorUtil.HexToColor(c[12]),
                labelNodeTextColor = ColorUtil.HexToColor(c[13])
            };
        }
    }
}
