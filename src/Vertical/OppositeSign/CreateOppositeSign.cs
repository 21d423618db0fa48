/*
 * Swaps a selected vertical traffic sign for its counterpart. It either replaces the sign in place
 * or adds the counterpart turned 180 degrees beside it. Create reads the selected block's name and
 * picks a template folder from its first letter through typZnaku. It then finds the partner name
 * in the pair lists loaded by OppositeSign, while E-17a and E-18a blocks go through OppositeSignE
 * and reuse a block already in the drawing. alterSideView builds the new block reference, copies
 * attributes through synchronizeAttributes, renames or clones the description blocks whose Symbol
 * matches, and appends everything to the sign's group. A trailing underscore on a block name marks
 * a grey variant, drawn from a block whose entities sit on monochrome layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.ApplicationServices;
using kosztorysowanie;
using ZWTraffic.Vertical.Services;
using ZWLibrary;
using Library;
using ZWTraffic.Base;
using Application = ZwSoft.ZwCAD.ApplicationServices.Core.Application;

namespace ZWTraffic.Vertical.OppositeSign
{
    class CreateOppositeSign
    {
        
        /// <summary>
        /// per must point at a sign's block reference; adding chooses between placing the
        /// counterpart next to the original (true) and replacing the original (false).
        /// </summary>
        internal static void Create(PromptEntityResult per, ITextProvider texts, bool adding = false)
        {
            Document dokument;
            dokument = Application.DocumentManager.MdiActiveDocument;
            Editor edytor = dokument.Editor;

            kosztorysowanie.VerticalSign znak;
            SignFactory fabrykaZnaku = new SignFactory();
            Group grupaZnaku;
            // znak holds the sign's description blocks and grupaZnaku the group they belong to;
            // both are handed on to alterSideView.
            znak = fabrykaZnaku.createSign(per.ObjectId, texts, null, out grupaZnaku);

            OppositeSign alterlist = new OppositeSign();
            // The pair list is read from the config file on every call, so edits to it apply from
            // the next run.
            alterlist.InitiateList();


            BlockReference BR = null;
            string signtype = null;
            bool isGrey;
            using (Transaction tr = dokument.Database.TransactionManager.StartTransaction())
            {
                BR = (BlockReference)tr.GetObject(per.ObjectId, OpenMode.ForWrite);
                // Only names starting with B, C, D or T yield a template folder; any other first
                // letter gives null and takes the E-sign branch.
                signtype = typZnaku(BR.Name, texts);
                tr.Commit();
            }

            // A trailing underscore marks the grey variant, so "ABC_" is the grey form of "ABC".
            isGrey = BR.Name.EndsWith("_");
            if (signtype == null)
            //wypowietrzne
            {
                string entry = null;
                using (Transaction tr = dokument.Database.TransactionManager.StartTransaction())
                {
                    // Only the first five characters are compared, so any suffix after E-17a or
                    // E-18a is kept and carried into the partner's name.
                    if (BR.Name.Substring(0, 5) == "E-17a")
                    {
                        OppositeSignE.E17(BR, isGrey, tr);
                        entry = "E-18a";
                    }
                    else if (BR.Name.Substring(0, 5) == "E-18a")
                    {
                        OppositeSignE.E18(BR, isGrey, tr);
                        entry = "E-17a";
                    }
                }

                using (Transaction tr = dokument.Database.TransactionManager.StartTransaction())
                {
                    // btName is the partner block's full name: for "E-17a_" it is "E-18" + "a_" =
                    // "E-18a_", so only the number changes and suffixes, including the grey
                    // underscore, stay; passing it makes alterSideView use that existing block.
                    alterSideView(null, BR, znak, grupaZnaku, BR.Name.Substring(0, 5), entry, tr, adding, isGrey, entry.Substring(0,4)+BR.Name.Substring(4));
                    tr.Commit();
                }
            }
            else
            {
                using (Transaction tr = dokument.Database.TransactionManager.StartTransaction())
                {
                    string name = BR.Name;
                    // The underscore is stripped so the name matches the plain entries in the pair
                    // list.
                    if (isGrey) name = name.Remove(name.Length - 1, 1);
                    // The name is searched first among the left-hand entries, then among the
                    // right-hand ones, so each pair works in both directions.
                    if (alterlist.original.Contains(name))
                    {
                        for (int i = 0; i < alterlist.original.Count; i++)
                            if (alterlist.original[i] == name)
                            {
                                // The template path is TemplatesPath\Vertical traffic signs\<type
                                // folder>\<partner>.dwg; the first matching pair wins and the
                                // method returns right after committing.
                                alterSideView(ZWTraffic_App.TemplatesPath + "\\Vertical traffic signs\\" + signtype + "\\" + alterlist.alter[i] + ".dwg",
                                    BR, znak, grupaZnaku, name, alterlist.alter[i], tr, adding,isGrey);
                                tr.Commit();
                                return;
                            }
                    }
                    else if (alterlist.alter.Contains(name))
                    {
                        for (int i = 0; i < alterlist.alter.Count; i++)
                            if (alterlist.alter[i] == name)
                            {
                                alterSideView(ZWTraffic_App.TemplatesPath + "\\Vertical traffic signs\\" + signtype + "\\" + alterlist.original[i] + ".dwg", BR,
                                    znak, grupaZnaku, name, alterlist.original[i], tr, adding,isGrey);
                                tr.Commit();
                                return;
                            }
                    }
                    else
                    {
                        // When neither list holds the name, nothing is changed and the user is
                        // told the sign has no counterpart.
                        edytor.WriteMessage("\n" + texts.get("IDS_OppositeSign_InvalidOppositeSign"));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the counterpart of SV. path is the template drawing, name and newName are the old
        /// and new Symbol texts, and btName, when given, names an existing block to use as is.
        /// </summary>
        private static void alterSideView(string path, BlockReference SV, VerticalSign znak, Group grupaZnaku, string name, string newName,
          Transaction tr, bool adding,bool isGrey, string btName = null)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            BlockReference OldSV = (BlockReference)tr.GetObject(SV.Id, OpenMode.ForWrite);
            BlockImporter blkimp = new BlockImporter();
            BlockReference newsignoppo = null;
            double inputheight, width;
            ObjectId btrid = ObjectId.Null;

            // For a grey counterpart taken from a template, a block named newName plus an
            // underscore is reused if the drawing has one; otherwise it is built once from the
            // imported template.
            if(isGrey&&btName==null)
            {


                BlockTable btrsdb = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                string btr_name = newName + "_";
                if (!btrsdb.Has(btr_name))
                {
                    ObjectId originalbtrid;

                    blkimp.Import(path, doc.Database, tr, out originalbtrid);

                    BlockTableRecord originalbtr = (BlockTableRecord)tr.GetObject(originalbtrid, OpenMode.ForRead);
                    BlockTableRecord newbtr = new BlockTableRecord();
                    newbtr.Name = btr_name;
                    btrsdb.UpgradeOpen();
                    ObjectId newbtrid = btrsdb.Add(newbtr);
                    tr.AddNewlyCreatedDBObject(newbtr, true);

                    // Each template entity is cloned into the new block and moved to the
                    // monochrome layer that matches its original layer, which gives the grey look.
                    foreach (ObjectId id in originalbtr)
                    {
                        Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
                        Entity ent_copy = (Entity)ent.Clone();
                        ObjectId monochromelayerId = ZW_Modify_Color.MonochromeLayerOf(ent.Layer, tr, doc.Database);
                        ent_copy.LayerId = monochromelayerId;
                        newbtr.AppendEntity(ent_copy);
                        tr.AddNewlyCreatedDBObject(ent_copy, true);
                    }

                    btrid = newbtrid;
                }
                else
                {
                    btrid = btrsdb[btr_name];
                }
            }

            // For a coloured counterpart, the template block is imported and used directly.
            if(!isGrey)//nieszare
            {
                blkimp.Import(path, doc.Database, tr, out btrid);
            }

            // An explicit block name overrides any block chosen above.
            if (btName != null)
            {
                BlockTable btrsdb = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                btrid = btrsdb[btName];
            }

            //wstawienie nowego znaku
            newsignoppo = new BlockReference(SV.Position, btrid);
            newsignoppo.ScaleFactors = SV.ScaleFactors;
            newsignoppo.Rotation = SV.Rotation;
            newsignoppo.Transparency = SV.Transparency;
            // Extended data is copied so the new sign carries the same attached data as the old
            // one.
            newsignoppo.XData = SV.XData;

            ZWLibrary.ZWDrawer.Add(newsignoppo, tr);
            // Rotation is zeroed only while the extents are read, so height and width are measured
            // along the sign's own axes rather than from a rotated bounding box; it is restored
            // right after.
            newsignoppo.Rotation = 0;
            inputheight = ((newsignoppo.GeometricExtents.MaxPoint.Y - newsignoppo.GeometricExtents.MinPoint.Y));
            width = ((newsignoppo.GeometricExtents.MaxPoint.X - newsignoppo.GeometricExtents.MinPoint.X));
            newsignoppo.Rotation = SV.Rotation;

            // Rotates local offsets by the sign's angle about its insertion point, so an offset
            // (0, h) points along the sign's own up direction.
            Matrix3d ucs = Matrix3d.Rotation(SV.Rotation, Vector3d.ZAxis, newsignoppo.Position);


            // Two sign heights along the sign's up axis; this offset only matters when adding.
            Vector3d displacement = new Vector3d(0, 2 * inputheight, 0);
            displacement = displacement.TransformBy(ucs);
            ObjectIdCollection collection = new ObjectIdCollection();

            // In replace mode the offset is zero, so attributes keep their positions, and the zero
            // offset also keeps synchronizeAttributes from turning them.
            if (!adding)
            {
                Vector3d displ = new Vector3d(0, 0, 0);
                displ = displ.TransformBy(ucs);
                synchronizeAttributes(SV, newsignoppo, displ, tr);
                // The old sign is erased only after its attributes have been copied.
                SV.Erase();


                // Descriptions whose Symbol equals the old name are relabelled with the new name
                // and gathered for the group.
                foreach (BlockReference br in znak.Descriptions)
                {
                    AttributeReference attr = br.GetAttribute("Symbol", tr);
                    if (attr.TextString == name)
                    {
                        AttributeReference Rename = (AttributeReference)tr.GetObject(attr.Id, OpenMode.ForWrite);
                        Rename.TextString = newName;

                        collection.Add(br.Id);
                    }
                }
            }

            else
            {
                // In add mode the counterpart sits two heights further along the original's up
                // axis and is turned 180 degrees, so it faces the opposite way.
                newsignoppo.Position = newsignoppo.Position + displacement;
                newsignoppo.Rotation = SV.Rotation + Math.PI;
                // Attributes move by one height, not two, and because this offset is non-zero,
                // synchronizeAttributes also turns them 180 degrees.
                displacement = new Vector3d(0, inputheight, 0);
                displacement = displacement.TransformBy(ucs);
                synchronizeAttributes(SV, newsignoppo, displacement, tr);

                foreach (BlockReference br in znak.Descriptions)
                {
                    AttributeReference attr = br.GetAttribute("Symbol", tr);
                    if (attr.TextString == name)
                    {
                        // Each matching description is cloned rather than changed, so the original
                        // sign keeps its own label.
                        BlockReference newbr = (BlockReference)br.Clone();
                        ZWLibrary.ZWDrawer.Add(newbr, tr);
                        newbr.SetAttribute("Symbol", newName, tr);
                        AttributeReference at = newbr.GetAttribute("Symbol", tr);
                        // The offset is (-2 × width, height) in the sign's axes. For an unrotated
                        // sign 1 wide and 1.5 high, the Symbol text and the attribute at index 1
                        // move by (-2, 1.5) and turn 180 degrees.
                        displacement = new Vector3d(-2 * width, inputheight, 0).TransformBy(ucs);
                        at.Position = at.Position + displacement;
                        at.Rotation = at.Rotation + Math.PI;
                        AttributeReference at2 = (AttributeReference)tr.GetObject(newbr.AttributeCollection[1], OpenMode.ForWrite);
                        at2.Position = at2.Position + displacement;
                        at2.Rotation = at2.Rotation + Math.PI;
                        collection.Add(newbr.Id);
                    }
                }
            }
            // Any exception while opening or extending the group is swallowed, so the counterpart
            // stays in the drawing even when there is no usable group.
            try
            {
                Group group = (Group)tr.GetObject(grupaZnaku.Id, OpenMode.ForWrite);
                group.Append(newsignoppo.Id);
                group.Append(collection);
            }
            catch { }
        }

        /// <summary>
        /// Maps the first letter of a block name to the localized name of its template folder.
        /// </summary>
        static string typZnaku(string name,ITextProvider texts)
        {
            char letter = name[0];
            switch (letter)
            {
                case 'B': return texts.get("IDS_OppositeSign_B");
                case 'C': return texts.get("IDS_OppositeSign_C");
                case 'D': return texts.get("IDS_OppositeSign_D");
                case 'T': return texts.get("IDS_OppositeSign_T");
                default: return null;
            }
        }

        /// <summary>
        /// Copies each attribute of OldBR onto NewBR shifted by displacement; a non-zero
        /// displacement also turns each copy 180 degrees, while a zero one leaves the copied
        /// rotation unchanged.
        /// </summary>
        static void synchronizeAttributes(BlockReference OldBR, BlockReference NewBR, Vector3d displacement, Transaction tr)
        {
            AttributeCollection col = OldBR.AttributeCollection;

            BlockReference newbr = (BlockReference)tr.GetObject(NewBR.Id, OpenMode.ForWrite);
            for (int i = 0; i < col.Count; i++)
            {

                AttributeReference attr = (AttributeReference)tr.GetObject(col[i], OpenMode.ForWrite);
                newbr.AttributeCollection.AppendAttribute((AttributeReference)attr.Clone());
                // The copy is reopened at index i, so the new reference's attributes are expected
                // to line up one to one with the old ones.
                AttributeReference attr2 = (AttributeReference)tr.GetObject(newbr.AttributeCollection[i], OpenMode.ForWrite);
                attr2.TextString = attr.TextString;

                if (displacement != new Vector3d(0, 0, 0)) attr2.Rotation = attr.Rotation + Math.PI;
                attr2.Position = attr.Position + displacement;
                // The alignment point moves with the position so justified text keeps its
                // placement.
                attr2.AlignmentPoint = attr.AlignmentPoint + displacement;

            }
        }
    }
}
