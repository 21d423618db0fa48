using System;
using System.IO;
using Library;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using Application = ZwSoft.ZwCAD.ApplicationServices.Core.Application;

namespace ZWLibrary
{
    public class Blocks
    {
        /// <summary>The model space of the active drawing.</summary>
        public ObjectId ModelSpace()
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                return bt[BlockTableRecord.ModelSpace];
            }
        }
    }

    public static class XData
    {
        /// <summary>The object's XData of the application (its name first), or null when it has none.</summary>
        public static ResultBuffer Get(ObjectId id, string appName)
        {
            using (Transaction tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                return tr.GetObject(id, OpenMode.ForRead).GetXDataForApplication(appName);
            }
        }
    }

    public static class ZWDrawer
    {
        /// <summary>Appends the entity to model space and to the transaction.</summary>
        public static ObjectId Add(Entity entity, Transaction tr)
        {
            BlockTableRecord ms = (BlockTableRecord)tr.GetObject(new Blocks().ModelSpace(), OpenMode.ForWrite);
            ObjectId id = ms.AppendEntity(entity);
            tr.AddNewlyCreatedDBObject(entity, true);
            return id;
        }
    }

    public static class PolylineServices
    {
        /// <summary>Asks for next points, with a rubber band from the last one, until Enter; the polyline grows in the drawing as points come.</summary>
        public static Polyline DrawPolylineWithPreview(Point3d firstPoint, ITextProvider texts, double width, Color color)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Polyline pline = new Polyline();
            pline.Color = color;
            pline.AddVertexAt(0, new Point2d(firstPoint.X, firstPoint.Y), 0, width, width);
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                ZWDrawer.Add(pline, tr);
                PromptPointOptions opt = new PromptPointOptions("\n" + texts.get("IDS_NextPoint_prompt"));
                opt.UseBasePoint = true;
                opt.AllowNone = true;
                while (true)
                {
                    opt.BasePoint = pline.GetPoint3dAt(pline.NumberOfVertices - 1);
                    PromptPointResult res = doc.Editor.GetPoint(opt);
                    if (res.Status != PromptStatus.OK) break;
                    pline.AddVertexAt(pline.NumberOfVertices, new Point2d(res.Value.X, res.Value.Y), 0, width, width);
                }
                tr.Commit();
            }
            return pline;
        }

        /// <summary>The arc as a one-segment polyline, its bulge tan(sweep/4).</summary>
        public static Polyline ArcToPolyline(Arc arc)
        {
            double sweep = arc.EndAngle - arc.StartAngle;
            if (sweep < 0) sweep += 2 * Math.PI;
            Polyline poly = new Polyline();
            poly.AddVertexAt(0, new Point2d(arc.StartPoint.X, arc.StartPoint.Y), Math.Tan(sweep / 4), 0, 0);
            poly.AddVertexAt(1, new Point2d(arc.EndPoint.X, arc.EndPoint.Y), 0, 0, 0);
            return poly;
        }
    }

    public class BlockImporter
    {
        /// <summary>Defines the drawing at path as a block named after the file, reusing a definition that exists.
        /// A null path or a missing file gives ObjectId.Null.</summary>
        public void Import(string path, Database db, Transaction tr, out ObjectId btrId)
        {
            btrId = ObjectId.Null;
            if (path == null || !File.Exists(path)) return;
            string name = Path.GetFileNameWithoutExtension(path);
            BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            if (bt.Has(name))
            {
                btrId = bt[name];
                return;
            }
            using (Database source = new Database(false, true))
            {
                source.ReadDwgFile(path, FileShare.Read, true, "");
                btrId = db.Insert(name, source, true);
            }
        }
    }

    public static class BlockReferenceExtensions
    {
        /// <summary>The block reference's attribute with the tag, or null.</summary>
        public static AttributeReference GetAttribute(this BlockReference br, string tag, Transaction tr)
        {
            foreach (ObjectId id in br.AttributeCollection)
            {
                AttributeReference attr = (AttributeReference)tr.GetObject(id, OpenMode.ForRead);
                if (string.Equals(attr.Tag, tag, StringComparison.OrdinalIgnoreCase)) return attr;
            }
            return null;
        }

        public static void SetAttribute(this BlockReference br, string tag, string value, Transaction tr)
        {
            AttributeReference attr = br.GetAttribute(tag, tr);
            attr.UpgradeOpen();
            attr.TextString = value;
        }
    }
}
