/*
 * Tests for Road.Draw with sections read by T6_cfgs. Points or a "Select" reply plus a handle are
 * typed through Drawing.Run, and the wide polyline left last in model space is checked. The
 * console output is searched for the _FILLET, _OFFSET and _ERASE command strings the draw emits.
 * Two tests change the config file, the current culture or model-space XData and restore them in
 * finally blocks.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using ZWLibrary;
using ZWTraffic.Base;
using ZWTraffic.Vertical;
using ZWTraffic.Vertical.T6;
using Application = ZwSoft.ZwCAD.ApplicationServices.Core.Application;

namespace ZWTraffic.Tests
{
    public class RoadTests
    {
        static void MainRoad() { Road.Draw(T6_cfgs.Get("[MainRoad]"), new VTexts()); }
        static Polyline LastPolyline() { return Drawing.ModelSpace().OfType<Polyline>().Last(); }

        [Fact]
        public void MainRoadByPointsIsAWidePolylineOnTheT6LayerFilleted()
        {
            // Three points, then an empty line to end input.
            string output = Drawing.Run("0,0\n100,0\n100,50\n\n", MainRoad);

            Polyline road = LastPolyline();
            Assert.Equal(new[] { new Point2d(0, 0), new Point2d(100, 0), new Point2d(100, 50) }, Enumerable.Range(0, road.NumberOfVertices).Select(road.GetPoint2dAt));
            Assert.Equal(10, road.GetStartWidthAt(2));
            Assert.Equal("ZWTraffic_T6", road.Layer);
            // The echoed fillet uses radius 5 and picks the whole polyline by handle; a main road
            // must not be offset.
            Assert.Contains("_FILLET r 5.0000 _FILLET p " + road.Handle, output);
            Assert.DoesNotContain("_OFFSET", output);
            // CMDECHO is expected back at 1 after the command sequence.
            Assert.Equal((short)1, Application.GetSystemVariable("CMDECHO"));
        }

        [Fact]
        public void TramTracksAreOffsetToBothSidesAndTheMiddleErased()
        {
            string output = Drawing.Run("0,0\n100,0\n\n", () => Road.Draw(T6_cfgs.Get("[TramTracks]"), new VTexts()));

            long middle = LastPolyline().Handle;
            // The tram centre line is offset by 3 toward both sides, picking points −10,0 and
            // 10,0, and is then erased by handle.
            Assert.Contains("_OFFSET 3.0000 " + middle + " i -10,0 10,0   _ERASE " + middle + " ", output);
        }

        [Fact]
        public void SelectedLineArcOrPolylineBecomesAWidePolylineAndOtherEntitiesStay()
        {
            Polyline polyline = new Polyline();
            polyline.AddVertexAt(0, new Point2d(0, 0), 0.5, 0, 0);
            polyline.AddVertexAt(1, new Point2d(10, 0), 0, 0, 0);
            // Expected bulges: 0 for the line; tan(π/8) ≈ 0.4142 for the quarter arc, since bulge
            // is tan of a quarter of the swept angle; and 0.5 kept from the polyline's first
            // segment.
            var picks = new[] { Tuple.Create((Entity)new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)), 0.0),
                Tuple.Create((Entity)new Arc(new Point3d(0, 0, 0), 10, 0, Math.PI / 2), Math.Tan(Math.PI / 8)), Tuple.Create((Entity)polyline, 0.5) };
            foreach (var pick in picks)
            {
                Drawing.Run("Select\n" + Drawing.Add(pick.Item1).Handle + "\n", MainRoad);

                Polyline road = LastPolyline();
                Assert.True(pick.Item1.IsErased);
                Assert.Equal(2, road.NumberOfVertices);
                Assert.Equal(pick.Item2, road.GetBulgeAt(0), 9);
                Assert.Equal(10, road.GetStartWidthAt(0));
            }

            // An empty hatch is not a line, arc or polyline, so only the message must appear and
            // the model-space count must stay the same.
            Hatch other = Drawing.Add(new Hatch());
            int count = Drawing.ModelSpace().Count;
            string output = Drawing.Run("Select\n" + other.Handle + "\n", MainRoad);
            Assert.Contains(new VTexts().get("IDS_NotAPolyline"), output);
            Assert.False(other.IsErased);
            Assert.Equal(count, Drawing.ModelSpace().Count);
        }

        [Fact]
        public void DecimalWidthWithADotIsReadTheSameUnderAPolishLocale()
        {
            // The shipped text is kept so the finally block can undo the appended "[Narrow]"
            // section.
            string ini = ZWTraffic_App.ConfigsPath + @"\T-6.ini", shipped = File.ReadAllText(ini);
            CultureInfo culture = CultureInfo.CurrentCulture;
            File.AppendAllText(ini, "\n[Narrow],2.5,5,0\n");
            // Under pl-PL the decimal separator is a comma, so the test expects "2.5" to be parsed
            // culture-independently as 2.5.
            CultureInfo.CurrentCulture = new CultureInfo("pl-PL");
            try
            {
                Drawing.Run("0,0\n10,0\n\n", () => Road.Draw(T6_cfgs.Get("[Narrow]"), new VTexts()));
                Assert.Equal(2.5, LastPolyline().GetStartWidthAt(0));
            }
            finally
            {
                File.WriteAllText(ini, shipped);
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DrawingScaleFromDrogiXDataWinsOverTheDefaultsFile()
        {
            BlockTableRecord ms = Drawing.Open<BlockTableRecord>(new Blocks().ModelSpace());
            // With the "Drogi" DWGScale=2 XData on model space, the main road's width of 10 from
            // the first test becomes 10 × 2 = 20.
            ms.XData = new ResultBuffer(new TypedValue(1001, "Drogi"), new TypedValue(1000, "DWGScale=2"));
            try
            {
                Drawing.Run("0,0\n10,0\n\n", MainRoad);
                Assert.Equal(20, LastPolyline().GetStartWidthAt(0));
            }
            finally { ms.XData = null; }
        }
    }
}
