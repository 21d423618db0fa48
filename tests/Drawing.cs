using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZWLibrary;
using Application = ZwSoft.ZwCAD.ApplicationServices.Core.Application;

// The jobs share ZWCAD's one active document and the console: run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZWTraffic.Tests
{
    static class Drawing
    {
        /// <summary>
        /// Read on every use, so a test that switches the active document gets the new one.
        /// </summary>
        public static Document Doc { get { return Application.DocumentManager.MdiActiveDocument; } }

        /// <summary>Runs the job with the lines as the user's answers and returns what the command line showed.</summary>
        public static string Run(string answers, Action job)
        {
            // The output is restored in finally, so a job that throws does not leave later tests
            // writing into this test's buffer.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetIn(new StringReader(answers));
            Console.SetOut(output);
            try { job(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        public static T Open<T>(ObjectId id) where T : DBObject
        {
            using (Transaction tr = Doc.Database.TransactionManager.StartTransaction())
                return (T)tr.GetObject(id, OpenMode.ForRead);
        }

        /// <summary>
        /// Each entity is opened in its own short transaction, one per Open call.
        /// </summary>
        public static List<Entity> Entities(ObjectId btrId) { return Open<BlockTableRecord>(btrId).Select(Open<Entity>).ToList(); }
        public static List<Entity> ModelSpace() { return Entities(new Blocks().ModelSpace()); }

        /// <summary>
        /// The commit keeps the entity in the drawing. The same instance is returned so callers can
        /// read its handle and IsErased.
        /// </summary>
        public static T Add<T>(T entity) where T : Entity
        {
            using (Transaction tr = Doc.Database.TransactionManager.StartTransaction())
            {
                ZWDrawer.Add(entity, tr);
                tr.Commit();
            }
            return entity;
        }
    }
}
