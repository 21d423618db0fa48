/*
 * Finds or creates the greyscale counterpart of a layer within the caller's transaction. The grey
 * name is derived from the colourful name, and an existing layer with that name is returned
 * unchanged. A new layer gets the luminance grey of the source layer's colour through
 * GreyScaleColorCreator.
 */
using System;
using System.Linq;
using ZwSoft.ZwCAD.DatabaseServices;

namespace ZWTraffic.Vertical.Services
{
    public class ZW_Modify_Color
    {
        // Monochrome layer suffix constant
        private const string _MonochromeSuffix = "_Mono";

        // Retrieves Grey-Scale Layer or Creates one if missing
        public static ObjectId MonochromeLayerOf(string colorfulLayerName, Transaction tr, Database db)
        {
            string greyLayerName;

            // E.g. ZWTraffic_Color_255_0_0 becomes ZWTraffic_Grey_255_0_0; Replace changes every
            // occurrence, and names without Color get _Mono appended.
            if (colorfulLayerName.Contains("Color"))
                greyLayerName = colorfulLayerName.Replace("Color", "Grey");
            else
                greyLayerName = colorfulLayerName + _MonochromeSuffix;

            LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
            if (lt.Has(greyLayerName))
                return lt[greyLayerName];

            LayerTableRecord ltr = new LayerTableRecord()
            {
                Name = greyLayerName
            };

            // Derive Grey Color from existing colorful layer
            if (lt.Has(colorfulLayerName))
            {
                var srcColor = ((LayerTableRecord)tr.GetObject(lt[colorfulLayerName], OpenMode.ForRead)).Color;
                // Luminance of the source RGB, e.g. 0,0,255 gives 0.114 × 255 = 29.07, truncated
                // to 29,29,29.
                ltr.Color = GreyScaleColorCreator.Get(srcColor);
            }
            else
            {
                // Mid grey when the colourful layer is absent, so the new layer still gets a
                // colour.
                ltr.Color = ZwSoft.ZwCAD.Colors.Color.FromRgb(128, 128, 128);
            }

            // The table was opened for read and must be upgraded before Add.
            lt.UpgradeOpen();
            ObjectId ltId = lt.Add(ltr);
            tr.AddNewlyCreatedDBObject(ltr, true);

            return ltId;
        }
    }
}
