/*
 * Round-trip tests for the map and node repositories against a real database, run for MySQL and
 * SQLite through DatabaseType. The static constructor recreates the SQLite file once from the
 * schema script, and all tests share that file, so each test builds its own map and filters by its
 * identifier. SaveSmallMap writes a five-node tree through the repository calls under test, and
 * Load reads it back by root identifier. Describe flattens a tree into one string, so a whole tree
 * is compared in a single assert. Further tests cover transaction rollback, the read-only SQLite
 * mode, and deleting and reordering nodes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Business.BusinessModel;
using Business.BusinessModel.Model;
using Business.BusinessModel.Repository;
using Business.Enum;
using Business.Model;
using DAL;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Tests.Persistence
{
    public class PersistenceTests
    {
        /// <summary>
        /// Reads the "SQLite" entry of the application config; its Data Source is the file that is
        /// recreated below.
        /// </summary>
        private static readonly string SqliteConnectionString = ConfigurationManager.ConnectionStrings["SQLite"].ConnectionString;

        static PersistenceTests()
        {
            // Clearing the pools first means no pooled connection still holds the old file when it
            // is deleted.
            SqliteConnection.ClearAllPools();
            // Deleting the file gives each run an empty database before the schema is applied.
            File.Delete(new SqliteConnectionStringBuilder(SqliteConnectionString).DataSource);
            using (SqliteConnection connection = new SqliteConnection(SqliteConnectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // The schema script is read from DAL/schema.sqlite.sql next to the test binaries
                // and run as one command.
                command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DAL", "schema.sqlite.sql"));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 根节点，左侧一个子节点（带孙节点），右侧两个子节点（一个带公式），第一个子节点按序号插入
        /// </summary>
        private static NodeModel SaveSmallMap(DatabaseType databaseType, MapModel map)
        {
            // The root gets the map identifier and the map records the root identifier before
            // either is saved, and both rows are written in one transaction.
            NodeModel root = new NodeModel { NodeType = MMNodeType.ROOT, NodeString = "根", MapModel = map, MapIdentifier = map.Identifier };
            map.RootNodeIdentifier = root.Identifier;
            new TransactionManager(databaseType).ExecuteTransaction(() =>
            {
                new MapRepository(databaseType).SaveToDatabase(map);
                new NodeRepository(databaseType).SaveToDatabase(root);
            });
            NodeRepository repository = new NodeRepository(databaseType);
            // Colour, hidden children, formula images, image data, alignment and NodeSize are set
            // so that Describe covers them after a reload.
            NodeModel left = new NodeModel { NodeString = "左", TextColor = "#FF112233", HideSubNode = true };
            NodeModel right = new NodeModel { NodeString = "公式", NodeType = MMNodeType.FORMULA };
            right.FormulaModels.Add(new FormulaModel { formulaLatex = "x^2", formulaLocation = 1, formulaBase64 = "iVBO" });
            right.FormulaModels.Add(new FormulaModel { formulaLatex = "\\frac{1}{2}", formulaLocation = 0 });
            repository.AddSubModel(left, null, root);
            // The direction is set after AddSubModel returns, and ConfigLeftAndRightModel later
            // puts this node alone on the left.
            left.NodeDirection = MMNodeDirection.LEFT;
            repository.AddSubModel(right, null, root);
            // With this index, 右一 ends up first: the reload expects the order 右一, 左, 公式.
            repository.AddSubModel(new NodeModel { NodeString = "右一" }, new NodeIndex(-1, 0, 0), root);
            NodeModel grandchild = new NodeModel { NodeString = "孙", NodeType = MMNodeType.IMAGE, ImageBase64 = "R0lG", Alignment = MMTextAlignment.BaseRight };
            repository.AddSubModel(grandchild, null, left);
            // NodeSize is changed after the grandchild is added, so SaveData on the root must
            // persist it for the Describe comparison to pass.
            grandchild.NodeSize = new KeyValuePair<int, int>(80, 24);
            repository.SaveData(root);
            return root;
        }

        private static string Describe(NodeModel node)
        {
            // Includes every compared field and recurses into children in order, so equal strings
            // mean equal trees with the same child order; NodeSize prints as a key/value pair.
            return node.NodeString + "/" + node.NodeDirection + "/" + node.ImageBase64 + node.Alignment + "/" + node.TextColor + "/" + node.HideSubNode + "/" + node.NodeSize
                + "/" + string.Join(";", node.FormulaModels.Select(f => f.formulaLatex + "@" + f.formulaLocation + f.formulaBase64))
                + "(" + string.Join(",", node.SubNodeModels.Select(Describe)) + ")";
        }

        private static NodeModel Load(DatabaseType databaseType, NodeModel root)
        {
            // The fresh MapModel carries only the identifier, and the loader fills in the rest of
            // the tree.
            return new MapRepository(databaseType).CreateNodeTreeFromDB(root.Identifier, new MapModel { Identifier = root.MapIdentifier });
        }

        [Theory]
        [InlineData(DatabaseType.MySql)]
        [InlineData(DatabaseType.SQLite)]
        public void SavedMapReadsBackAsTheSameTree(DatabaseType databaseType)
        {
            MapModel map = new MapModel { Name = "页面", LayoutType = PageLayoutType.CLASSICAL };
            NodeModel root = SaveSmallMap(databaseType, map);

            MapModel loadedMap = new MapModel { Identifier = map.Identifier };
            NodeModel loaded = new MapRepository(databaseType).CreateNodeTreeFromDB(root.Identifier, loadedMap);

            Assert.Equal("右一,左,公式", string.Join(",", loaded.SubNodeModels.Select(n => n.NodeString)));
            Assert.Equal(Describe(root), Describe(loaded));
            Assert.Same(loaded, loadedMap.RootNodeModel);
            // The five nodes are the root, 左, 公式, 右一 and the grandchild; the loader also sets the
            // parent and map back-references.
            Assert.Equal(5, loadedMap.NodeModels.Count);
            NodeModel grandchild = loaded.SubNodeModels[1].SubNodeModels[0];
            Assert.Same(loaded.SubNodeModels[1], grandchild.ParentNodeModel);
            Assert.Same(loadedMap, grandchild.MapModel);

            // Only 左 was given LEFT, so it alone lands in LeftNodeModels, and the rest keep their
            // order on the right.
            new NodeRepository(databaseType).ConfigLeftAndRightModel(loaded);
            Assert.Equal(new[] { "左" }, loaded.LeftNodeModels.Select(n => n.NodeString));
            Assert.Equal(new[] { "右一", "公式" }, loaded.RightNodeModels.Select(n => n.NodeString));
        }

        [Theory]
        [InlineData(DatabaseType.MySql)]
        [InlineData(DatabaseType.SQLite)]
        public void ActionThatThrowsInsideTransactionWritesNothing(DatabaseType databaseType)
        {
            MapModel map = new MapModel();
            NodeModel root = new NodeModel { MapIdentifier = map.Identifier };
            // The exception must come out of ExecuteTransaction unchanged. Afterwards the root is
            // not found, so the map and node writes were both rolled back.
            Assert.Throws<InvalidOperationException>(() => new TransactionManager(databaseType).ExecuteTransaction(() =>
            {
                new MapRepository(databaseType).SaveToDatabase(map);
                new NodeRepository(databaseType).SaveToDatabase(root);
                throw new InvalidOperationException();
            }));
            Assert.Null(Load(databaseType, root));
        }

        [Fact]
        public void ReadOnlyRepositoriesReadButLeaveTheFileUnchanged()
        {
            NodeModel root = SaveSmallMap(DatabaseType.SQLite, new MapModel());
            string path = new SqliteConnectionStringBuilder(SqliteConnectionString).DataSource;
            // MD5 of the file before the read-only calls; an equal hash afterwards shows that no
            // byte changed.
            byte[] before = MD5.Create().ComputeHash(File.ReadAllBytes(path));

            NodeModel loaded = Load(DatabaseType.SQLite_ReadOnly, root);
            NodeRepository repository = new NodeRepository(DatabaseType.SQLite_ReadOnly);
            // Every call below tries to change data, but through SQLite_ReadOnly: the in-memory
            // tree changes, while the file must not.
            repository.AddSubModel(new NodeModel(), null, loaded);
            repository.Delete(loaded, loaded.SubNodeModels[1]);
            repository.ClearColorAndFont(loaded.SubNodeModels[0], isClearBackColor: true);
            repository.AddCustomContentWidth("VertiLayout", 300, loaded);
            repository.SaveData(loaded);
            new MapRepository(DatabaseType.SQLite_ReadOnly).SaveToDatabase(loaded.MapModel);

            // Reloading through the writable type still gives the tree that SaveSmallMap wrote.
            Assert.Equal(Describe(root), Describe(Load(DatabaseType.SQLite, root)));
            Assert.Equal(before, MD5.Create().ComputeHash(File.ReadAllBytes(path)));
        }

        [Fact]
        public void DeleteRemovesTheSubtreeRowsAndSavingTheParentKeepsANewOrder()
        {
            NodeModel root = SaveSmallMap(DatabaseType.SQLite, new MapModel());
            NodeModel left = root.SubNodeModels[1];
            NodeRepository repository = new NodeRepository(DatabaseType.SQLite);
            // Delete removes 左 and its grandchild. Move then swaps the remaining 右一 and 公式, and
            // saving through the parent stores that new order.
            repository.Delete(root, left);
            root.SubNodeModels.Move(1, 0);
            repository.SaveToDatabase(new List<NodeModel> { root });

            Assert.Equal("公式,右一", string.Join(",", Load(DatabaseType.SQLite, root).SubNodeModels.Select(n => n.NodeString)));
            using (SqliteConnection connection = new SqliteConnection(SqliteConnectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // Filtering by MapIdentifier counts only this map's rows in the shared file: 5 - 2
                // deleted = 3. SQLite returns COUNT as a 64-bit integer, hence 3L.
                command.CommandText = "SELECT COUNT(*) FROM nodes WHERE MapIdentifier = @MapIdentifier";
                command.Parameters.AddWithValue("@MapIdentifier", root.MapIdentifier);
                Assert.Equal(3L, command.ExecuteScalar());
            }
        }
    }
}
