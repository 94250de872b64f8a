using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using Business.Enum;
using Business.Model;
using DAL;

namespace Business.BusinessModel.Repository
{
    /// <summary>
    /// 页面（导图）的持久化
    /// </summary>
    public class MapRepository
    {
        private readonly DatabaseType databaseType;

        public MapRepository(DatabaseType databaseType)
        {
            this.databaseType = databaseType;
        }

        public void SaveToDatabase(MapModel mapModel)
        {
            Database.Write(databaseType, session => session.Execute(
                "REPLACE INTO maps (Identifier, Name, LayoutType, LineType, SkinIndex, BackColor, FontName, FontSize, FontStyle, RootNodeIdentifier) " +
                "VALUES (@Identifier, @Name, @LayoutType, @LineType, @SkinIndex, @BackColor, @FontName, @FontSize, @FontStyle, @RootNodeIdentifier)",
                "@Identifier", mapModel.Identifier,
                "@Name", mapModel.Name,
                "@LayoutType", (int)mapModel.LayoutType,
                "@LineType", (int)mapModel.LineType,
                "@SkinIndex", mapModel.SkinIndex,
                "@BackColor", mapModel.BackColor,
                "@FontName", mapModel.FontName,
                "@FontSize", mapModel.FontSize,
                "@FontStyle", mapModel.FontStyle,
                "@RootNodeIdentifier", mapModel.RootNodeIdentifier));
        }

        /// <summary>
        /// 读出页面的全部节点，按保存的顺序建立模型树，设置mapModel.RootNodeModel和NodeModels，返回根节点（在Task.Run中调用）
        /// </summary>
        public NodeModel CreateNodeTreeFromDB(string rootNodeIdentifier, MapModel mapModel)
        {
            List<NodeModel> rows = new List<NodeModel>();
            Dictionary<string, NodeModel> nodes = new Dictionary<string, NodeModel>();
            Database.Run(databaseType, session =>
            {
                session.Query("SELECT * FROM nodes WHERE MapIdentifier = @MapIdentifier ORDER BY SortIndex", reader =>
                {
                    NodeModel nodeModel = ReadNode(reader);
                    nodeModel.MapModel = mapModel;
                    rows.Add(nodeModel);
                    nodes[nodeModel.Identifier] = nodeModel;
                }, "@MapIdentifier", mapModel.Identifier);
                session.Query("SELECT formulas.* FROM formulas JOIN nodes ON nodes.Identifier = formulas.NodeIdentifier " +
                    "WHERE nodes.MapIdentifier = @MapIdentifier ORDER BY formulas.FormulaIndex", reader =>
                {
                    nodes[(string)reader["NodeIdentifier"]].FormulaModels.Add(new FormulaModel
                    {
                        formulaLatex = reader["FormulaLatex"] as string,
                        formulaLocation = Convert.ToInt32(reader["FormulaLocation"]),
                        formulaBase64 = reader["FormulaBase64"] as string,
                        formulaSvgBase64 = reader["FormulaSvgBase64"] as string
                    });
                }, "@MapIdentifier", mapModel.Identifier);
            });

            NodeModel parent;
            foreach (NodeModel nodeModel in rows)
            {
                if (nodeModel.ParentIdentifier != null && nodes.TryGetValue(nodeModel.ParentIdentifier, out parent))
                {
                    parent.SubNodeModels.Add(nodeModel);
                    nodeModel.ParentNodeModel = parent;
                }
            }
            NodeModel root;
            nodes.TryGetValue(rootNodeIdentifier, out root);
            mapModel.RootNodeModel = root;
            mapModel.NodeModels = new ObservableCollection<NodeModel>();
            if (root != null)
            {
                AddTree(mapModel.NodeModels, root);
            }
            return root;
        }

        private static void AddTree(ObservableCollection<NodeModel> nodeModels, NodeModel nodeModel)
        {
            nodeModels.Add(nodeModel);
            foreach (NodeModel sub in nodeModel.SubNodeModels)
            {
                AddTree(nodeModels, sub);
            }
        }

        private static NodeModel ReadNode(DbDataReader reader)
        {
            return new NodeModel
            {
                Identifier = (string)reader["Identifier"],
                MapIdentifier = reader["MapIdentifier"] as string,
                ParentIdentifier = reader["ParentIdentifier"] as string,
                NodeType = (MMNodeType)Convert.ToInt32(reader["NodeType"]),
                NodeDirection = (MMNodeDirection)Convert.ToInt32(reader["NodeDirection"]),
                NodeString = reader["NodeString"] as string,
                ImageBase64 = reader["ImageBase64"] as string,
                FontName = reader["FontName"] as string,
                FontSize = Convert.ToInt32(reader["FontSize"]),
                FontStyle = Convert.ToInt32(reader["FontStyle"]),
                TextColor = reader["TextColor"] as string,
                BorderColor = reader["BorderColor"] as string,
                ContentColor = reader["ContentColor"] as string,
                Alignment = (MMTextAlignment)Convert.ToInt32(reader["Alignment"]),
                MaxWidth = Convert.ToInt32(reader["MaxWidth"]),
                HideSubNode = Convert.ToBoolean(reader["HideSubNode"]),
                NodeSize = new KeyValuePair<int, int>(Convert.ToInt32(reader["Width"]), Convert.ToInt32(reader["Height"])),
                NodeLocation = new KeyValuePair<int, int>(Convert.ToInt32(reader["X"]), Convert.ToInt32(reader["Y"]))
            };
        }
    }
}
