using System.Collections.Generic;
using Business.BusinessModel.Model;
using Business.Enum;
using DAL;

namespace Business.BusinessModel.Repository
{
    /// <summary>
    /// 节点模型的持久化。节点在父节点下的顺序即父节点SubNodeModels中的顺序，存为SortIndex
    /// </summary>
    public class NodeRepository
    {
        private const string SaveNodeSql =
            "REPLACE INTO nodes (Identifier, MapIdentifier, ParentIdentifier, SortIndex, NodeType, NodeDirection, NodeString, ImageBase64, " +
            "FontName, FontSize, FontStyle, TextColor, BorderColor, ContentColor, Alignment, MaxWidth, HideSubNode, Width, Height, X, Y) " +
            "VALUES (@Identifier, @MapIdentifier, @ParentIdentifier, @SortIndex, @NodeType, @NodeDirection, @NodeString, @ImageBase64, " +
            "@FontName, @FontSize, @FontStyle, @TextColor, @BorderColor, @ContentColor, @Alignment, @MaxWidth, @HideSubNode, @Width, @Height, @X, @Y)";

        private const string SaveFormulaSql =
            "INSERT INTO formulas (NodeIdentifier, FormulaIndex, FormulaLatex, FormulaLocation, FormulaBase64, FormulaSvgBase64) " +
            "VALUES (@NodeIdentifier, @FormulaIndex, @FormulaLatex, @FormulaLocation, @FormulaBase64, @FormulaSvgBase64)";

        private readonly DatabaseType databaseType;

        public NodeRepository(DatabaseType databaseType)
        {
            this.databaseType = databaseType;
        }

        public void SaveToDatabase(NodeModel nodeModel)
        {
            Database.Write(databaseType, session => Save(session, nodeModel));
        }

        public void SaveToDatabase(List<NodeModel> nodeModels)
        {
            Database.Write(databaseType, session => nodeModels.ForEach(nodeModel => Save(session, nodeModel)));
        }

        /// <summary>
        /// 把子节点模型插入父节点的第nodeIndex.TotalIndex个位置（nodeIndex为null时放在最后），取父节点的方向，并保存两者
        /// </summary>
        public void AddSubModel(NodeModel nodeModel, NodeIndex nodeIndex, NodeModel parentNodeModel)
        {
            if (nodeIndex == null)
            {
                parentNodeModel.SubNodeModels.Add(nodeModel);
            }
            else
            {
                parentNodeModel.SubNodeModels.Insert(nodeIndex.TotalIndex, nodeModel);
            }
            nodeModel.ParentIdentifier = parentNodeModel.Identifier;
            nodeModel.NodeDirection = parentNodeModel.NodeDirection;
            nodeModel.MapModel = parentNodeModel.MapModel;
            nodeModel.MapIdentifier = parentNodeModel.MapIdentifier;
            nodeModel.ParentNodeModel = parentNodeModel;
            Database.Write(databaseType, session =>
            {
                Save(session, parentNodeModel);
                Save(session, nodeModel);
            });
        }

        /// <summary>
        /// 从父节点中移除节点，并删除它和它的全部子孙节点
        /// </summary>
        public void Delete(NodeModel parentNodeModel, NodeModel nodeModel)
        {
            parentNodeModel.SubNodeModels.Remove(nodeModel);
            Database.Write(databaseType, session => DeleteTree(session, nodeModel));
        }

        /// <summary>
        /// 保存节点和它的全部子孙节点
        /// </summary>
        public void SaveData(NodeModel nodeModel)
        {
            Database.Write(databaseType, session => SaveTree(session, nodeModel));
        }

        /// <summary>
        /// 按NodeDirection把根节点的子节点分到左侧和右侧
        /// </summary>
        public void ConfigLeftAndRightModel(NodeModel rootNodeModel)
        {
            rootNodeModel.LeftNodeModels.Clear();
            rootNodeModel.RightNodeModels.Clear();
            foreach (NodeModel sub in rootNodeModel.SubNodeModels)
            {
                if (sub.NodeDirection == MMNodeDirection.LEFT)
                {
                    rootNodeModel.LeftNodeModels.Add(sub);
                }
                else
                {
                    rootNodeModel.RightNodeModels.Add(sub);
                }
            }
        }

        /// <summary>
        /// 按子节点集合设置整棵树的父节点和父节点标识
        /// </summary>
        public void ValidateChildModel(NodeModel rootNodeModel)
        {
            foreach (NodeModel sub in rootNodeModel.SubNodeModels)
            {
                sub.ParentNodeModel = rootNodeModel;
                sub.ParentIdentifier = rootNodeModel.Identifier;
                ValidateChildModel(sub);
            }
        }

        /// <summary>
        /// 清除节点自己的颜色和字体（背景色仅在isClearBackColor时清除），使用皮肤和页面默认值，并保存
        /// </summary>
        public void ClearColorAndFont(NodeModel nodeModel, bool isClearBackColor)
        {
            nodeModel.TextColor = "";
            nodeModel.BorderColor = "";
            if (isClearBackColor)
            {
                nodeModel.ContentColor = "";
            }
            nodeModel.FontName = "";
            nodeModel.FontSize = 0;
            nodeModel.FontStyle = 0;
            SaveToDatabase(nodeModel);
        }

        /// <summary>
        /// 保存用户拖动出的内容宽度，每种布局一个
        /// </summary>
        public void AddCustomContentWidth(string layoutName, int width, NodeModel nodeModel)
        {
            Database.Write(databaseType, session => session.Execute(
                "REPLACE INTO content_widths (NodeIdentifier, LayoutName, Width) VALUES (@NodeIdentifier, @LayoutName, @Width)",
                "@NodeIdentifier", nodeModel.Identifier, "@LayoutName", layoutName, "@Width", width));
        }

        /// <summary>
        /// 写入节点行和它的公式，并写入它的子节点的顺序
        /// </summary>
        private static void Save(DbSession session, NodeModel nodeModel)
        {
            NodeModel parent = nodeModel.ParentNodeModel;
            session.Execute(SaveNodeSql,
                "@Identifier", nodeModel.Identifier,
                "@MapIdentifier", nodeModel.MapIdentifier,
                "@ParentIdentifier", parent == null ? nodeModel.ParentIdentifier : parent.Identifier,
                "@SortIndex", parent == null ? 0 : parent.SubNodeModels.IndexOf(nodeModel),
                "@NodeType", (int)nodeModel.NodeType,
                "@NodeDirection", (int)nodeModel.NodeDirection,
                "@NodeString", nodeModel.NodeString,
                "@ImageBase64", nodeModel.ImageBase64,
                "@FontName", nodeModel.FontName,
                "@FontSize", nodeModel.FontSize,
                "@FontStyle", nodeModel.FontStyle,
                "@TextColor", nodeModel.TextColor,
                "@BorderColor", nodeModel.BorderColor,
                "@ContentColor", nodeModel.ContentColor,
                "@Alignment", (int)nodeModel.Alignment,
                "@MaxWidth", nodeModel.MaxWidth,
                "@HideSubNode", nodeModel.HideSubNode,
                "@Width", nodeModel.NodeSize.Key,
                "@Height", nodeModel.NodeSize.Value,
                "@X", nodeModel.NodeLocation.Key,
                "@Y", nodeModel.NodeLocation.Value);
            session.Execute("DELETE FROM formulas WHERE NodeIdentifier = @NodeIdentifier", "@NodeIdentifier", nodeModel.Identifier);
            if (nodeModel.FormulaModels != null)
            {
                for (int i = 0; i < nodeModel.FormulaModels.Count; i++)
                {
                    session.Execute(SaveFormulaSql,
                        "@NodeIdentifier", nodeModel.Identifier,
                        "@FormulaIndex", i,
                        "@FormulaLatex", nodeModel.FormulaModels[i].formulaLatex,
                        "@FormulaLocation", nodeModel.FormulaModels[i].formulaLocation,
                        "@FormulaBase64", nodeModel.FormulaModels[i].formulaBase64,
                        "@FormulaSvgBase64", nodeModel.FormulaModels[i].formulaSvgBase64);
                }
            }
            for (int i = 0; i < nodeModel.SubNodeModels.Count; i++)
            {
                session.Execute("UPDATE nodes SET ParentIdentifier = @ParentIdentifier, SortIndex = @SortIndex WHERE Identifier = @Identifier",
                    "@ParentIdentifier", nodeModel.Identifier, "@SortIndex", i, "@Identifier", nodeModel.SubNodeModels[i].Identifier);
            }
        }

        private static void SaveTree(DbSession session, NodeModel nodeModel)
        {
            Save(session, nodeModel);
            foreach (NodeModel sub in nodeModel.SubNodeModels)
            {
                SaveTree(session, sub);
            }
        }

        private static void DeleteTree(DbSession session, NodeModel nodeModel)
        {
            foreach (NodeModel sub in nodeModel.SubNodeModels)
            {
                DeleteTree(session, sub);
            }
            session.Execute("DELETE FROM nodes WHERE Identifier = @Identifier", "@Identifier", nodeModel.Identifier);
            session.Execute("DELETE FROM formulas WHERE NodeIdentifier = @Identifier", "@Identifier", nodeModel.Identifier);
            session.Execute("DELETE FROM content_widths WHERE NodeIdentifier = @Identifier", "@Identifier", nodeModel.Identifier);
        }
    }
}
