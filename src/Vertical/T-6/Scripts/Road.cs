/*
 * Draws a road strip as a wide polyline, either picked point by point or converted from a selected
 * polyline, arc or line, then styles it through editor commands. Draw scales the configured width,
 * fillet radius and offset distance by the drawing scale and obtains the polyline. Configurate
 * then moves it to the ZWTraffic_T6 layer and runs FILLET and OFFSET on it. ChangePolyline
 * rebuilds a converted shape with uniform width inside Draw's transaction, and PutEntitiesOnLayer
 * creates the layer when needed.
 */
using Library;
using ZWLibrary;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.ApplicationServices;
using Application = ZwSoft.ZwCAD.ApplicationServices.Core.Application;

namespace ZWTraffic.Vertical.T6
{
    public class Road
    {
        public static void Draw(T6_cfg cfg, ITextProvider txts)
        {
            // Each config value is multiplied by the drawing scale, e.g. width 0.5 at DWGScale 100
            // gives 50.
            double dwgScale = new CurrentSettings().DWGScale;
            double szerokosc = cfg.szerokosc * dwgScale;
            double zaokraglenie = cfg.zaokraglenie * dwgScale;
            double odsuniecie = cfg.odsuniecie * dwgScale;


            //Drawing polyline
            Document dwg = Application.DocumentManager.MdiActiveDocument;
            Editor ed = dwg.Editor;

            PromptPointOptions opt = new PromptPointOptions(txts.get("IDS_T6_First_prompt"));
            // The keyword switches from picking points to converting an existing object.
            opt.Keywords.Add(txts.get("IDS_Select"));

            PromptPointResult NextPointResult = ed.GetPoint(opt);
            if (NextPointResult.Status == PromptStatus.Keyword)
            {
                PromptEntityOptions peo = new PromptEntityOptions("\n" + txts.get("IDS_SelectPolyToConvert"));
                PromptEntityResult per = dwg.Editor.GetEntity(peo);
                if (per.Status == PromptStatus.OK)
                {
                    Polyline poly = null;
                    using (Transaction Tr = dwg.Database.TransactionManager.StartTransaction())
                    {
                        Entity obj = Tr.GetObject(per.ObjectId, OpenMode.ForWrite) as Entity; // Obiekt do edycji
                        if (obj is Polyline)
                        {
                            poly = obj as Polyline;
                        }
                        else if (obj is Arc)
                        {
                            Arc tmparc = obj as Arc;
                            poly = PolylineServices.ArcToPolyline(tmparc);
                        }
                        else if (obj is Line)
                        {
                            Line tmpline = obj as Line;
                            Point2d tmpvert1 = new Point2d(tmpline.StartPoint.X, tmpline.StartPoint.Y);
                            Point2d tmpvert2 = new Point2d(tmpline.EndPoint.X, tmpline.EndPoint.Y);
                            // A line becomes a two-vertex polyline; its width is set again by
                            // ChangePolyline.
                            poly = new Polyline();
                            poly.AddVertexAt(0, tmpvert1, 0, szerokosc, szerokosc);
                            poly.AddVertexAt(1, tmpvert2, 0, szerokosc, szerokosc);
                        }
                        else
                        {
                            // Any other entity type ends the command; the transaction is disposed
                            // without a commit, so nothing changes.
                            dwg.Editor.WriteMessage("\n" + txts.get("IDS_NotAPolyline"));
                            return;
                        }
                        // The source object is removed so only the rebuilt polyline remains; an
                        // erase failure is ignored and the copy is still added.
                        try { obj.Erase(); } catch { }

                        poly = ChangePolyline(poly, szerokosc, Tr);

                        Tr.Commit();
                    }
                    // The first vertex of the rebuilt polyline becomes the reference point for the
                    // offset sides.
                    Configurate(poly, zaokraglenie, odsuniecie, poly.GetPoint3dAt(0));
                }
            }

            // After the keyword branch the status is still Keyword, so this return keeps Draw from
            // also drawing a new polyline; cancel and errors end here too.
            if (NextPointResult.Status != PromptStatus.OK) return;

            Point3d firstPoint = NextPointResult.Value;
            Polyline pline = PolylineServices.DrawPolylineWithPreview(NextPointResult.Value, txts, szerokosc, Color.FromColorIndex(ColorMethod.ByLayer, 256));

            Configurate(pline, zaokraglenie, odsuniecie, firstPoint);
        }

        /// <summary>
        /// For positive values only, fillets the polyline with the given radius and replaces it
        /// with offset copies; zero or negative values skip those steps, but the layer change
        /// always happens.
        /// </summary>
        private static void Configurate(Polyline polilinia, double zaokraglenie, double odsuniecie, ZwSoft.ZwCAD.Geometry.Point3d firstPoint)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            //Changing polyline attributes
            string LayerName = "ZWTraffic_T6";
            ObjectIdCollection EntityIDs = new ObjectIdCollection();
            EntityIDs.Add(polilinia.Id);
            PutEntitiesOnLayer(LayerName, EntityIDs, Color.FromRgb(0, 0, 0));

            short CMDECHO_VALUE;
            // CMDECHO is saved and set to 0 for the scripted commands, then restored at the end.
            CMDECHO_VALUE = (short)Application.GetSystemVariable("CMDECHO");
            Application.SetSystemVariable("CMDECHO", 0);

            if (zaokraglenie > 0) //Adding fillet
            {
                ResultBuffer filletBuffer = new ResultBuffer();
                SelectionSet FilletSet = SelectionSet.FromObjectIds(new ObjectId[] { polilinia.Id });
                // The first FILLET call only sets the radius, passed as text from UIS_String.Rtos;
                // the second uses option p with the polyline selection.
                filletBuffer.Add(new TypedValue((int)LispDataType.Text, "_FILLET"));
                filletBuffer.Add(new TypedValue((int)LispDataType.Text, "r"));
                filletBuffer.Add(new TypedValue((int)LispDataType.Text, UIS_String.Rtos(zaokraglenie, ".", 4)));
                filletBuffer.Add(new TypedValue((int)LispDataType.Text, "_FILLET"));
                filletBuffer.Add(new TypedValue((int)LispDataType.Text, "p"));
                filletBuffer.Add(new TypedValue((int)LispDataType.SelectionSet, FilletSet));
                ed.Command(filletBuffer);
            }

            if (odsuniecie > 0)
            {
                ResultBuffer offsetBuffer = new ResultBuffer();
                SelectionSet OffsetSet = SelectionSet.FromObjectIds(new ObjectId[] { polilinia.Id });
                offsetBuffer.Add(new TypedValue((int)LispDataType.Text, "_OFFSET"));
                offsetBuffer.Add(new TypedValue((int)LispDataType.Text, UIS_String.Rtos(odsuniecie, ".", 4)));
                offsetBuffer.Add(new TypedValue((int)LispDataType.SelectionSet, OffsetSet));
                offsetBuffer.Add(new TypedValue((int)LispDataType.Text, "i"));
                // Side points 10 drawing units left and right of the reference point, e.g. (90,50)
                // and (110,50) for (100,50), go to OFFSET; this 10 is not multiplied by the
                // drawing scale.
                offsetBuffer.Add(new TypedValue((int)LispDataType.Point2d, new Point2d(firstPoint.X - 10, firstPoint.Y)));
                offsetBuffer.Add(new TypedValue((int)LispDataType.Point2d, new Point2d(firstPoint.X + 10, firstPoint.Y)));
                offsetBuffer.Add(new TypedValue((int)LispDataType.Text, ""));
                offsetBuffer.Add(new TypedValue((int)LispDataType.Text, ""));
                // The source polyline is erased afterwards, so with a positive offset only the
                // offset copies remain.
                offsetBuffer.Add(new TypedValue((int)LispDataType.Text, "_ERASE"));
                offsetBuffer.Add(new TypedValue((int)LispDataType.SelectionSet, OffsetSet));
                offsetBuffer.Add(new TypedValue((int)LispDataType.Text, ""));
                ed.Command(offsetBuffer);
            }

            Application.SetSystemVariable("CMDECHO", CMDECHO_VALUE);

        }

        /// <summary>
        /// Copies vertices, bulges and the closed flag into a new polyline with the given start and
        /// end width at each vertex, and adds it through ZWDrawer in the caller's transaction.
        /// </summary>
        private static Polyline ChangePolyline(Polyline poly, double szerokosc, Transaction tr)
        {
            Polyline tmppoly = new Polyline();
            for (int i = 0; i < poly.NumberOfVertices; i++)
            {
                tmppoly.AddVertexAt(i, poly.GetPoint2dAt(i), poly.GetBulgeAt(i), szerokosc, szerokosc);
            }
            tmppoly.Closed = poly.Closed;
            ZWDrawer.Add(tmppoly, tr);
            return tmppoly;
        }

        /// <summary>
        /// Creates the layer if missing (the colour applies only then), unlocks it, moves each
        /// entity onto it and returns the layer id; an entity that cannot be opened or reassigned
        /// is skipped.
        /// </summary>
        public static ObjectId PutEntitiesOnLayer(string layerName, ObjectIdCollection Entities, Color color)
        {
            Document AcadDoc = Application.DocumentManager.MdiActiveDocument;
            using (Transaction Tr = AcadDoc.Database.TransactionManager.StartTransaction())
            {
                LayerTable Lt = (LayerTable)Tr.GetObject(AcadDoc.Database.LayerTableId, OpenMode.ForWrite);
                if (!Lt.Has(layerName))
                {
                    LayerTableRecord tmpLtr = new LayerTableRecord();
                    tmpLtr.Name = layerName;
                    tmpLtr.Color = color;
                    Lt.UpgradeOpen();
                    Lt.Add(tmpLtr);
                    Tr.AddNewlyCreatedDBObject(tmpLtr, true);
                }
                LayerTableRecord Ltr = (LayerTableRecord)Tr.GetObject(Lt[layerName], OpenMode.ForWrite);
                Ltr.IsLocked = false;
                foreach (ObjectId entityId in Entities)
                {
                    try
                    {
                        Entity tmp = Tr.GetObject(entityId, OpenMode.ForWrite) as Entity;
                        tmp.LayerId = Ltr.ObjectId;
                    }
                    catch { }
                }
                Tr.Commit();
                return Lt[layerName];
            }
        }

    }
}
