/*
 * Builds derived variants of a sign block definition from a selected block reference, inside a
 * transaction supplied by the caller. E17 copies the source block under a name whose fourth
 * character becomes 8. It then adds a filled, round-cornered bar that runs along the diagonal of
 * the copied graphics and is clipped to the second largest closed white polyline, which
 * findWhitePolylines locates. E18 copies the source under a name with 7 in that position and
 * leaves out entities on red layers, or on the RGB 76 grey layer when isGrey is set; these are the
 * layers E17 puts its bar on. Both methods do nothing when a block of the derived name already
 * exists, and they commit the transaction only after creating one.
 */
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Colors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZWTraffic.Vertical.OppositeSign
{
    internal class OppositeSignE
    {
        /// <summary>
        /// Resolved once, when the class is first used, from whichever document is active at that
        /// moment; E17 and E18 declare their own db from the reference, which hides this field
        /// inside them.
        /// </summary>
        private static Document doc = ZwSoft.ZwCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        private static Database db = doc.Database;
        private static Editor ed = doc.Editor;

        /// <summary>
        /// Requires a block name of at least four characters, at least two closed white polylines
        /// in the source, and enough geometry for four intersection points; SV supplies both the
        /// source definition and the database.
        /// </summary>
        internal static void E17(BlockReference SV, bool isGrey, Transaction tr)
        {
            Database db = SV.Database;
            BlockTableRecord blk = (BlockTableRecord)tr.GetObject(SV.BlockTableRecord, OpenMode.ForRead);
            BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            LayerTable layerTbl = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);

            // Generate block name
            string blockName = blk.Name.Substring(0, 3) + "8" + blk.Name.Substring(4);

            // An existing block of that name is left as it is: nothing is copied, drawn or
            // committed.
            if (!bt.Has(blockName))
            {
                bt.UpgradeOpen();
                // Create block
                BlockTableRecord newBlk = new BlockTableRecord()
                {
                    Name = blockName,
                    Origin = blk.Origin
                };

                // Add block to block table and transaction
                bt.Add(newBlk);
                // Registering the record before the copy loop gives the clones a database-resident
                // owner to be appended to.
                tr.AddNewlyCreatedDBObject(newBlk, true);

                // Copy all entities from source block
                foreach (ObjectId objId in blk)
                {
                    Entity srcEnt = tr.GetObject(objId, OpenMode.ForRead) as Entity;
                    if (srcEnt == null) continue;

                    // Clones keep the source coordinates, and the new block shares the source
                    // origin, so the copy lines up with the original.
                    Entity newEnt = srcEnt.Clone() as Entity;
                    if (newEnt != null)
                    {
                        newBlk.AppendEntity(newEnt);
                        tr.AddNewlyCreatedDBObject(newEnt, true);
                    }
                }

                // Get white polylines from the source block
                List<Polyline> srcPls = findWhitePolylines(blk, layerTbl, tr);
                // Sorted largest area first, so index 0 is the outer border and index 1 the next
                // one in.
                List<Polyline> closedPls = srcPls.Where(p => p.Closed).OrderByDescending(p => p.Area).ToList();

                // Find the target polyline
                Polyline targetBox = closedPls[1]; // Second largest (inner border)

                // Compute extents of ALL entities already copied into newBlk (graphics part)
                Extents3d? graphicsExtents = null;
                // Unions the bounding boxes of every copied entity into one box; the bar is sized
                // from this box rather than from the border.
                foreach (ObjectId objId in newBlk)
                {
                    Entity ent = tr.GetObject(objId, OpenMode.ForRead) as Entity;
                    if (ent == null || ent.IsErased) continue;
                    // Entities that have no geometric extents throw here and are left out of the
                    // union.
                    try
                    {
                        Extents3d eExt = ent.GeometricExtents;
                        if (graphicsExtents == null)
                            graphicsExtents = eExt;
                        else
                        {
                            Extents3d merged = graphicsExtents.Value;
                            double minX = Math.Min(merged.MinPoint.X, eExt.MinPoint.X);
                            double minY = Math.Min(merged.MinPoint.Y, eExt.MinPoint.Y);
                            double minZ = Math.Min(merged.MinPoint.Z, eExt.MinPoint.Z);
                            double maxX = Math.Max(merged.MaxPoint.X, eExt.MaxPoint.X);
                            double maxY = Math.Max(merged.MaxPoint.Y, eExt.MaxPoint.Y);
                            double maxZ = Math.Max(merged.MaxPoint.Z, eExt.MaxPoint.Z);
                            graphicsExtents = new Extents3d(new Point3d(minX, minY, minZ), new Point3d(maxX, maxY, maxZ));
                        }
                    }
                    catch { }
                }

                // If we have extents, build the diagonal and its two offsets
                List<Polyline> newPls = null;
                if (graphicsExtents.HasValue)
                {
                    // Two-vertex line from the lower-left to the upper-right corner of the union
                    // box; it serves only as a guide and is never added to the database.
                    Polyline diagonal = new Polyline();
                    Point2d p1 = new Point2d(graphicsExtents.Value.MinPoint.X, graphicsExtents.Value.MinPoint.Y);
                    Point2d p2 = new Point2d(graphicsExtents.Value.MaxPoint.X, graphicsExtents.Value.MaxPoint.Y);
                    diagonal.AddVertexAt(0, p1, 0, 0, 0);
                    diagonal.AddVertexAt(1, p2, 0, 0, 0);
                    
            // Offset the diagonal by ±25
            Polyline crossBorder1 = diagonal.GetOffsetCurves(25)
                .OfType<Polyline>()
                .FirstOrDefault();
            // Offsetting by +25 and -25 gives two parallels 50 units apart, one on each side of
            // the diagonal; these become the long edges of the bar.
            Polyline crossBorder2 = diagonal.GetOffsetCurves(-25)
                .OfType<Polyline>()
                .FirstOrDefault();
                    newPls = new List<Polyline> { crossBorder1, crossBorder2 };
                }

                // Find intersection points
                List<Point3d> intersectionPoints = new List<Point3d>();
                
                // Points are gathered line by line, so the first offset's hits with the inner
                // border come first, then the second's; the vertex order of the bar depends on
                // this.
                foreach (Polyline newPl in newPls)
                {

                    Point3dCollection pointsOfCollision = new Point3dCollection();
                    newPl.IntersectWith(targetBox, Intersect.OnBothOperands,
                        pointsOfCollision, IntPtr.Zero, IntPtr.Zero);
                    foreach (Point3d point in pointsOfCollision)
                    {
                        intersectionPoints.Add(point);
                    }
                }
                

                // Vertices 0 to 3 are the intersection points in the order they were found; the
                // rounding below reads indexes 0 to 3, so at least four points are needed.
                Polyline crossBar = new Polyline();
                // Creating new Polyline using intersection Points
                for (int i = 0; i < intersectionPoints.Count; i++)
                {
                    Point2d pt = new Point2d(intersectionPoints[i].X, intersectionPoints[i].Y);
                    crossBar.AddVertexAt(i, pt, 0, 0, 0);
                }

                // Builds a corner point from the X of vertex 3 and the Y of vertex 0, then two
                // points 5 units from it along each axis to round that corner.
                Point2d p0 = new Point2d(crossBar.GetPoint2dAt(3).X, crossBar.GetPoint2dAt(0).Y);
                Point2d pS = new Point2d(p0.X, p0.Y + 5);
                Point2d pE = new Point2d(p0.X + 5, p0.Y);
                // Bulge is the tan of a quarter of the included angle: the chord is 5√2 ≈ 7.071,
                // divided by 10 gives 0.7071, Asin gives π/4, doubling gives π/2 for a quarter
                // circle, and dividing by 4 gives π/8, so the bulge is ≈ 0.4142, an arc of radius
                // 5. The same value serves both corners.
                double bulge = Math.Tan(2 * Math.Asin(pS.GetDistanceTo(pE) / 10) / 4);

                // Appended after the four hits, the arc runs from pS, which carries the bulge, to
                // pE, and the outline then returns to vertex 0 when it closes.
                crossBar.AddVertexAt(4, pS, bulge, 0, 0);
                crossBar.AddVertexAt(5, pE, 0, 0, 0);

                // The second corner uses the X of vertex 1 and the Y of vertex 2, read before
                // anything is inserted in the middle, so these indexes still refer to the original
                // hits; the offsets are mirrored with -5.
                p0 = new Point2d(crossBar.GetPoint2dAt(1).X, crossBar.GetPoint2dAt(2).Y);
                pS = new Point2d(p0.X, p0.Y - 5);
                pE = new Point2d(p0.X - 5, p0.Y);
                
                // Inserted between original vertices 1 and 2, which shifts the later vertices to
                // index 4 onwards; pS gets the bulge because a segment's bulge is stored on its
                // start vertex.
                crossBar.AddVertexAt(2, pS, bulge, 0, 0);
                crossBar.AddVertexAt(3, pE, 0, 0, 0);

                crossBar.Closed = true;
                newBlk.AppendEntity(crossBar);
                tr.AddNewlyCreatedDBObject(crossBar, true);

                // Both names carry 255_0_0; only the grey variant gets a grey colour.
                string layerName = isGrey ? "ZWTraffic_Grey_255_0_0" : "ZWTraffic_Color_255_0_0";

                // Create or Check Layer
                if (!layerTbl.Has(layerName))
                {
                    layerTbl.UpgradeOpen();
                    LayerTableRecord newLayer = new LayerTableRecord()
                    {
                        Name = layerName,
                    };
                    if (!isGrey)
                    {
                        newLayer.Color = Color.FromRgb(255, 0, 0);
                    }

                    else
                    {
                        // 76 is the luminance of pure red as GreyScaleColorCreator computes it:
                        // 0.299 × 255 = 76.2, truncated to 76. E18 filters on this exact RGB.
                        newLayer.Color = Color.FromRgb(76, 76, 76);
                    }
                    layerTbl.Add(newLayer);
                    tr.AddNewlyCreatedDBObject(newLayer, true);
                }

                // Apply color/ByLayer
                crossBar.Layer = layerName;
                // ByLayer, so the bar takes its colour from the layer ensured just above.
                crossBar.Color = Color.FromColorIndex(ColorMethod.ByLayer, 256);

                // Solid Fill
                Hatch hatch = new Hatch();
                hatch.SetDatabaseDefaults();
                hatch.SetHatchPattern(HatchPatternType.PreDefined,"SOLID");
                // Both the hatch and the bar must be in the database before AppendLoop, because
                // the loop refers to the bar by its ObjectId.
                newBlk.AppendEntity(hatch);
                tr.AddNewlyCreatedDBObject(hatch , true);
                hatch.AppendLoop(HatchLoopTypes.Outermost, new ObjectIdCollection { crossBar.Id });
                // Computes the fill geometry from the loop just added.
                hatch.EvaluateHatch(true);
                hatch.Layer = layerName;
                hatch.Color = Color.FromColorIndex(ColorMethod.ByLayer, 256);

                // Commits the caller's transaction; when the block already exists, the method
                // returns without committing.
                tr.Commit();
            }
        }

        /// <summary>
        /// Needs the same four-character minimum on the block name as E17.
        /// </summary>
        internal static void E18(BlockReference SV, bool isGrey, Transaction tr)
        {
            Database db = SV.Database;
            BlockTableRecord blk = (BlockTableRecord)tr.GetObject(SV.BlockTableRecord, OpenMode.ForRead);
            BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            LayerTable layerTbl = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);

            // Generate block name
            string blockName = blk.Name.Substring(0, 3) + "7" + blk.Name.Substring(4);

            if (!bt.Has(blockName))
            {
                bt.UpgradeOpen();
                // Create block
                BlockTableRecord newBlk = new BlockTableRecord()
                {
                    Name = blockName,
                    Origin = blk.Origin
                };

                // Add block to block table and transaction
                bt.Add(newBlk);
                tr.AddNewlyCreatedDBObject(newBlk, true);

                // Copy all entities except those on a red (or grey) layer
                foreach (ObjectId objId in blk)
                {
                    Entity srcEnt = tr.GetObject(objId, OpenMode.ForRead) as Entity;
                    if (srcEnt == null) continue;

                    // Only the colour of the entity's layer is tested, not the entity's own
                    // colour; layers missing from the table never count as matches.
                    bool onRedLayer = false;
                    if (layerTbl.Has(srcEnt.Layer))
                    {
                        var layerRec = (LayerTableRecord)tr.GetObject(layerTbl[srcEnt.Layer], OpenMode.ForRead);
                        var lc = layerRec.Color;
                        if (!isGrey)
                        {
                            // Red counts as either ACI 1 or true colour 255,0,0; in grey mode only
                            // the exact true colour 76,76,76 matches, which is what E17 assigns to
                            // its grey layer.
                            if ((lc.ColorMethod == ColorMethod.ByAci && lc.ColorIndex == 1) ||
                                (lc.ColorMethod == ColorMethod.ByColor && lc.Red == 255 && lc.Green == 0 && lc.Blue == 0))
                                onRedLayer = true;
                        }
                        else if (lc.ColorMethod == ColorMethod.ByColor && lc.Red == 76  && lc.Green == 76 && lc.Blue == 76)
                        {
                            onRedLayer = true;
                        }
                    }
                    if (onRedLayer) continue; // exclude entities on that layer

                    Entity newEnt = srcEnt.Clone() as Entity;
                    if (newEnt != null)
                    {
                        newBlk.AppendEntity(newEnt);
                        tr.AddNewlyCreatedDBObject(newEnt, true);
                    }
                }

                tr.Commit();
            }
        }

        /// <summary>
        /// Returns height, then width, of the reference's extents, measured with rotation set to 0
        /// for the duration so the values describe the unrotated sign; the reference must be open
        /// for write for the rotation changes.
        /// </summary>
        private static (double,double) getDimensions(BlockReference SV)
        {
        // Do everything while you are at zero degree
        double blkRotation = SV.Rotation;
        SV.Rotation = 0;


            double height = SV.GeometricExtents.MaxPoint.Y - SV.GeometricExtents.MinPoint.Y;
            double width = SV.GeometricExtents.MaxPoint.X - SV.GeometricExtents.MinPoint.X;
        
        // Revert back to original rotation
        SV.Rotation = blkRotation;

        return (height, width);
    }

        /// <summary>
        /// Returns the source block's own Polyline objects, opened for read in the caller's
        /// transaction, not copies; entities of any other type are ignored.
        /// </summary>
        private static List<Polyline> findWhitePolylines(BlockTableRecord sourceBlock, LayerTable lt, Transaction tr)
        {
            List<Polyline> whitePolylines = new List<Polyline>();

            foreach (ObjectId objId in sourceBlock)
            {
                Entity entity = tr.GetObject(objId, OpenMode.ForRead) as Entity;
                if (entity is Polyline polyline)
                {
                    // Check if polyline is colored with white (ColorIndex 7 or 255)
                    // Also accept entities that are ByLayer when the layer is white
                    bool isWhite = false;
                    if (entity.Color.ColorMethod == ColorMethod.ByAci && ((entity.Color.ColorIndex == 7 || entity.ColorIndex == 255) ))
                    {
                        isWhite = true;
                    }
                    
                    // Also check for white color by RGB
                    else if (entity.Color.ColorMethod == ColorMethod.ByColor && 
                            entity.Color.Red == 255 && 
                            entity.Color.Green == 255 && 
                            entity.Color.Blue == 255)
                    {
                        isWhite = true;
                    }
                    // If explicitly ByLayer, consult the layer color
                    else if (entity.Color.ColorMethod == ColorMethod.ByLayer && lt.Has(entity.Layer))
                    {
                        var layerRec = (LayerTableRecord)tr.GetObject(lt[entity.Layer], OpenMode.ForRead);
                        var lc = layerRec.Color;
                        if ((lc.ColorMethod == ColorMethod.ByAci && (lc.ColorIndex == 7 || lc.ColorIndex == 255)) ||
                            (lc.ColorMethod == ColorMethod.ByColor && lc.Red == 255 && lc.Green == 255 && lc.Blue == 255))
                        {
                            isWhite = true;
                        }
                    }

                    if (isWhite)
                    {
                        whitePolylines.Add(polyline);
                    }
                }
            }
            return whitePolylines;
        }
    }
}
