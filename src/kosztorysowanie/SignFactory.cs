using System.Collections.Generic;
using Library;
using ZwSoft.ZwCAD.DatabaseServices;
using ZWLibrary;
using Application = ZwSoft.ZwCAD.ApplicationServices.Core.Application;

namespace kosztorysowanie
{
    /// <summary>A placed vertical sign and the description blocks of its group.</summary>
    public class VerticalSign
    {
        public List<BlockReference> Descriptions { get; } = new List<BlockReference>();
    }

    public class SignFactory
    {
        /// <summary>Finds the group that holds the sign and returns the sign with its descriptions: the group's block references
        /// that carry a "Symbol" attribute. No group: no descriptions and a null group. tr: an open transaction, or null for one of its own.</summary>
        public VerticalSign createSign(ObjectId signId, ITextProvider texts, Transaction tr, out Group group)
        {
            if (tr == null)
            {
                using (Transaction own = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    VerticalSign found = createSign(signId, texts, own, out group);
                    own.Commit();
                    return found;
                }
            }
            VerticalSign sign = new VerticalSign();
            group = null;
            foreach (ObjectId id in tr.GetObject(signId, OpenMode.ForRead).GetPersistentReactorIds())
            {
                group = tr.GetObject(id, OpenMode.ForRead) as Group;
                if (group != null) break;
            }
            if (group == null) return sign;
            foreach (ObjectId id in group.GetAllEntityIds())
            {
                BlockReference br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                if (br != null && br.GetAttribute("Symbol", tr) != null) sign.Descriptions.Add(br);
            }
            return sign;
        }
    }
}
