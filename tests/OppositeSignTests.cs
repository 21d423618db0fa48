/*
 * Tests for the opposite-sign command. Each test uses PlaceSign to put a sign reference at the
 * fixed post point, grouped with an "Opis" description reference. Turn then feeds the sign's
 * handle as the typed answer and calls CreateOppositeSign.Create, either replacing the sign
 * (false) or adding a turned one (true). The results are read back through Placed, Attribute,
 * Block and Layer, which open objects via Drawing. Block definitions and layers stay in the active
 * drawing between tests, so a name reused in a later test keeps whatever entities it was first
 * defined with.
 */
using System;
using System.Linq;
using Xunit;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using ZWLibrary;
using ZWTraffic.Vertical;
using ZWTraffic.Vertical.OppositeSign;
using Application = ZwSoft.ZwCAD.ApplicationServices.Core.Application;

namespace ZWTraffic.Tests
{
    public class OppositeSignTests
    {
        /// <summary>
        /// Layer name for pure red, created by PlaceSign when it is missing; the town-sign tests
        /// find the band by this layer.
        /// </summary>
        const string Red = "ZWTraffic_Color_255_0_0";
        static readonly Point3d post = new Point3d(1000, 2000, 0);

        /// <summary>
        /// Replace mode: the old sign is erased, the new one sits at the same post, the Value
        /// attribute carries over, the description's Symbol is rewritten, and the new reference
        /// joins the same group.
        /// </summary>
        [Fact]
        public void ReplaceSetsTheOppositeSignInThePlaceOfTheOldOne()
        {
            BlockReference description;
            Group group;
            BlockReference sign = PlaceSign("B-33", out description, out group);

            Turn(sign, false);

            BlockReference opposite = Placed("B-34");
            Assert.True(sign.IsErased);
            Assert.Equal(post, opposite.Position);
            Assert.Equal("50", Attribute(opposite, "Value"));
            Assert.Equal("B-34", Attribute(description, "Symbol"));
            Assert.Contains(opposite.Id, group.GetAllEntityIds());
        }

        /// <summary>
        /// Add mode keeps the old sign and turns the new one by π. It expects Y = 2000 + 2 × 600 =
        /// 3200. It also expects the group to end up with exactly four ids in this order: sign,
        /// description, opposite, copied description.
        /// </summary>
        [Fact]
        public void AddPutsTheOppositeSignTurnedAboveTheOldOneWithACopiedDescription()
        {
            BlockReference description;
            Group group;
            BlockReference sign = PlaceSign("C-13", out description, out group);

            Turn(sign, true);

            BlockReference opposite = Placed("C-13a"), copy = Placed("Opis");
            Assert.False(sign.IsErased);
            Assert.Equal(Math.PI, opposite.Rotation, 9);
            Assert.Equal(post.Y + 2 * 600, opposite.Position.Y, 6);
            Assert.Equal("C-13", Attribute(description, "Symbol"));
            Assert.Equal("C-13a", Attribute(copy, "Symbol"));
            Assert.Equal(new[] { sign.Id, description.Id, opposite.Id, copy.Id }, group.GetAllEntityIds());
        }

        /// <summary>
        /// A trailing underscore marks the grey variant; the pair block keeps the underscore, and
        /// every entity in it must lie on a grey layer whose colour has equal red, green and blue.
        /// </summary>
        [Fact]
        public void GreySignGetsAGreyOppositeBlock()
        {
            BlockReference description;
            Group group;
            Turn(PlaceSign("D-1_", out description, out group), false);

            Assert.Equal("D-2_", Placed("D-2_").Name);
            Assert.All(Block("D-2_"), e =>
            {
                Color c = Layer(e.Layer).Color;
                Assert.StartsWith("ZWTraffic_Grey_", e.Layer);
                Assert.True(c.Red == c.Green && c.Green == c.Blue);
            });
        }

        /// <summary>
        /// For a sign with no pair, the test expects only the message text in the output, with
        /// nothing erased or added; comparing model-space counts catches any stray entity.
        /// </summary>
        [Fact]
        public void SignWithNoPairIsLeftAsItIs()
        {
            BlockReference description;
            Group group;
            BlockReference sign = PlaceSign("B-1", out description, out group);
            int count = Drawing.ModelSpace().Count;

            string output = Turn(sign, false);

            Assert.Contains(new VTexts().get("IDS_OppositeSign_InvalidOppositeSign"), output);
            Assert.False(sign.IsErased);
            Assert.Equal(count, Drawing.ModelSpace().Count);
        }

        /// <summary>
        /// The town sign's two white outlines plus the added red band and its solid hatch make four
        /// entities.
        /// </summary>
        [Fact]
        public void E17aIsReplacedByE18aWithARedBandAcrossTheInnerBorder()
        {
            BlockReference description;
            Group group;
            BlockReference sign = PlaceSign("E-17a", out description, out group, TownSign());

            Turn(sign, false);

            Entity[] e18 = Block("E-18a");
            Polyline band = e18.OfType<Polyline>().Single(p => p.Layer == Red);
            Hatch fill = e18.OfType<Hatch>().Single();
            Assert.Equal(4, e18.Length);
            Assert.True(band.Closed);
            // Every band vertex must lie on the inner border rectangle (x 5..95, y 5..45): at
            // least one of the four differences rounds to zero at 6 digits.
            Assert.All(Enumerable.Range(0, band.NumberOfVertices).Select(band.GetPoint2dAt), p =>
                Assert.Contains(0, new[] { p.X - 5, p.X - 95, p.Y - 5, p.Y - 45 }.Select(d => Math.Round(d, 6))));
            Assert.Equal("SOLID", fill.PatternName);
            Assert.Equal(Red, fill.Layer);
            Assert.True(sign.IsErased);
            Assert.Equal(post, Placed("E-18a").Position);
        }

        /// <summary>
        /// The E-18a-2 block is defined with a red square added to the town sign. The added E-17a-2
        /// must be the two white outlines alone, with no entity on the red layer.
        /// </summary>
        [Fact]
        public void E18aGetsAnE17aWithoutTheRedBandAddedToThePost()
        {
            BlockReference description;
            Group group;
            BlockReference sign = PlaceSign("E-18a-2", out description, out group, TownSign().Concat(new[] { Outline(Red, 0, 0, 40, 40) }).ToArray());

            Turn(sign, true);

            Assert.Equal(2, Block("E-17a-2").Length);
            Assert.DoesNotContain(Block("E-17a-2"), e => e.Layer == Red);
            Assert.Equal(Math.PI, Placed("E-17a-2").Rotation, 9);
            Assert.False(sign.IsErased);
        }

        /// <summary>
        /// In grey mode the band is expected on the grey counterpart of the red layer, with two
        /// entities there and the grey layer's colour asserted as 76, 76, 76.
        /// </summary>
        [Fact]
        public void GreyE17aGetsAGreyBand()
        {
            BlockReference description;
            Group group;
            Turn(PlaceSign("E-17a_", out description, out group, TownSign()), false);

            Assert.Equal(2, Block("E-18a_").Count(e => e.Layer == "ZWTraffic_Grey_255_0_0"));
            Color grey = Layer("ZWTraffic_Grey_255_0_0").Color;
            Assert.Equal(new byte[] { 76, 76, 76 }, new[] { grey.Red, grey.Green, grey.Blue });
        }

        /// <summary>
        /// The same block name is used in two drawings. The second, new document must receive its
        /// own four-entity E-18a-3, not rely on the definition in the first. The finally block
        /// restores the first document so later tests keep working on it.
        /// </summary>
        [Fact]
        public void E17aInASecondDrawingGetsItsE18aInThatDrawing()
        {
            BlockReference description;
            Group group;
            Document first = Drawing.Doc;
            Turn(PlaceSign("E-17a-3", out description, out group, TownSign()), false);
            Application.DocumentManager.MdiActiveDocument = new Document();
            try
            {
                Turn(PlaceSign("E-17a-3", out description, out group, TownSign()), false);
                Assert.Equal(4, Block("E-18a-3").Length);
            }
            finally { Application.DocumentManager.MdiActiveDocument = first; }
        }

        /// <summary>
        /// A closed rectangle from two corners; with a non-zero bulge only the first two corners
        /// are kept, so both closing segments are arcs, and bulge 1 makes them two semicircles,
        /// i.e. a full circle of diameter x1 − x0.
        /// </summary>
        static Polyline Outline(string layer, double x0, double y0, double x1, double y1, double bulge = 0)
        {
            Polyline pl = new Polyline { Layer = layer, Closed = true };
            foreach (Point2d p in new[] { new Point2d(x0, y0), new Point2d(x1, y0), new Point2d(x1, y1), new Point2d(x0, y1) }.Take(bulge == 0 ? 4 : 2))
                pl.AddVertexAt(pl.NumberOfVertices, p, bulge, 0, 0);
            return pl;
        }

        // White closed polylines of a town sign: outer background and inner border.
        static Polyline[] TownSign()
        {
            // Background 100 × 50 with an inner border inset by 5 on each side, which fixes the
            // 5/95/5/45 lines checked for the E-18a band.
            Polyline[] sign = { Outline("0", 0, 0, 100, 50), Outline("0", 5, 5, 95, 45) };
            foreach (Polyline pl in sign) pl.Color = Color.FromColorIndex(ColorMethod.ByAci, 7);
            return sign;
        }

        /// <summary>Places a reference to the block (defined from the entities when missing) with a value attribute, in a group
        /// with a description whose Symbol is the sign.</summary>
        static BlockReference PlaceSign(string name, out BlockReference description, out Group group, params Entity[] entities)
        {
            // Tables are opened for write because the red layer, the missing blocks and the group
            // are added in this one transaction.
            using (Transaction tr = Drawing.Doc.Database.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)tr.GetObject(Drawing.Doc.Database.BlockTableId, OpenMode.ForWrite);
                LayerTable lt = (LayerTable)tr.GetObject(Drawing.Doc.Database.LayerTableId, OpenMode.ForWrite);
                if (!lt.Has(Red)) lt.Add(new LayerTableRecord { Name = Red, Color = Color.FromRgb(255, 0, 0) });
                // Blocks that already exist are left untouched. With no entities given, a 600-wide
                // circle is used as the default content.
                foreach (string block in new[] { name, "Opis" }.Where(b => !bt.Has(b)))
                {
                    BlockTableRecord btr = new BlockTableRecord { Name = block };
                    bt.Add(btr);
                    foreach (Entity e in entities.Length > 0 ? entities : new[] { Outline("0", -300, 0, 300, 0, 1) }) btr.AppendEntity(e);
                }
                BlockReference sign = new BlockReference(post, bt[name]);
                sign.AttributeCollection.AppendAttribute(new AttributeReference { Tag = "Value", TextString = "50" });
                description = new BlockReference(new Point3d(1400, 2000, 0), bt["Opis"]);
                // The trailing underscore is trimmed, so a grey "D-1_" gets Symbol "D-1".
                description.AttributeCollection.AppendAttribute(new AttributeReference { Tag = "Symbol", TextString = name.TrimEnd('_') });
                description.AttributeCollection.AppendAttribute(new AttributeReference { Tag = "Text", TextString = "50 km/h" });
                group = new Group();
                Drawing.Doc.Database.AddDBObject(group);
                // References are added to the drawing before their ids are appended to the group,
                // since a group holds only ids of database-resident objects.
                foreach (BlockReference br in new[] { sign, description })
                {
                    ZWDrawer.Add(br, tr);
                    group.Append(br.Id);
                }
                tr.Commit();
                return sign;
            }
        }

        static string Turn(BlockReference sign, bool adding)
        {
            // The handle plus a newline becomes the answer read by GetEntity; the returned string
            // is everything written to the console during the command.
            return Drawing.Run(sign.Handle + "\n", () => CreateOppositeSign.Create(Drawing.Doc.Editor.GetEntity(new PromptEntityOptions("")), new VTexts(), adding));
        }

        /// <summary>
        /// Takes the last match because references with the same name from earlier tests stay in
        /// model space.
        /// </summary>
        static BlockReference Placed(string name) { return Drawing.ModelSpace().OfType<BlockReference>().Last(b => b.Name == name); }
        static string Attribute(BlockReference br, string tag) { return br.AttributeCollection.Select(Drawing.Open<AttributeReference>).Single(a => a.Tag == tag).TextString; }
        static Entity[] Block(string name) { return Drawing.Entities(Drawing.Open<BlockTable>(Drawing.Doc.Database.BlockTableId)[name]).ToArray(); }
        static LayerTableRecord Layer(string name) { return Drawing.Open<LayerTableRecord>(Drawing.Open<LayerTable>(Drawing.Doc.Database.LayerTableId)[name]); }
    }
}
