// Stand-in for ZWCAD's .NET API (ZwSoft.ZwCAD.ApplicationServices, .EditorInput, .Runtime): an active document that
// exists from first use; setting MdiActiveDocument switches to another drawing. The Editor answers its prompts from
// standard input, one line each as ZWCAD's command line takes them: a point as x,y, a keyword, an entity by the handle
// that the stand-in gave it, an empty line for Enter.
// ZWCAD's own commands (FILLET, OFFSET, ERASE) are not rebuilt: Command echoes the command line it is given.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.ApplicationServices
{
    public class Document
    {
        public Document() { Database = new Database(true, false); Editor = new Editor(this); }
        public Database Database { get; }
        public Editor Editor { get; }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; } = new Document();
    }
}

namespace ZwSoft.ZwCAD.ApplicationServices.Core
{
    public static class Application
    {
        /// <summary>
        /// Only CMDECHO is defined in this stub, so getting or setting any other system variable
        /// throws KeyNotFoundException, while ZWCAD keeps its full set of system variables.
        /// </summary>
        static readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "CMDECHO", (short)1 } };
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static object GetSystemVariable(string name) { return variables[name]; }
        public static void SetSystemVariable(string name, object value) { variables[name] = Convert.ChangeType(value, variables[name].GetType()); }
    }
}

namespace ZwSoft.ZwCAD.Runtime
{
    public enum ErrorStatus { OK = 0, NotApplicable = 3 }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }
}

namespace ZwSoft.ZwCAD.EditorInput
{
    public enum PromptStatus { OK, Cancel, None, Error, Keyword }

    public class PromptOptions
    {
        public PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
        public List<string> Keywords { get; } = new List<string>();
        public bool AllowNone { get; set; }
    }

    public class PromptKeywordOptions : PromptOptions { public PromptKeywordOptions(string message) : base(message) { } }
    public class PromptEntityOptions : PromptOptions { public PromptEntityOptions(string message) : base(message) { } }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public bool UseBasePoint { get; set; }
        public Point3d BasePoint { get; set; }
    }

    public class PromptResult
    {
        public PromptStatus Status { get; internal set; }
        public string StringResult { get; internal set; }
    }

    public class PromptPointResult : PromptResult { public Point3d Value { get; internal set; } }
    public class PromptEntityResult : PromptResult { public ObjectId ObjectId { get; internal set; } }

    public class SelectionSet
    {
        ObjectId[] ids;
        public static SelectionSet FromObjectIds(ObjectId[] ids) { return new SelectionSet { ids = ids }; }
        public ObjectId[] GetObjectIds() { return ids; }
    }

    public class Editor
    {
        readonly Document document;
        internal Editor(Document document) { this.document = document; }

        public void WriteMessage(string message) { Console.Write(message); }

        // Shows the prompt and reads one line: Cancel at the end of input, None for Enter, Keyword, or Error for the caller to parse.
        T Read<T>(PromptOptions options) where T : PromptResult, new()
        {
            Console.Write(options.Message + (options.Keywords.Count > 0 ? " [" + string.Join("/", options.Keywords) + "]" : "") + ": ");
            string line = Console.In.ReadLine()?.Trim();
            string keyword = options.Keywords.FirstOrDefault(k => string.Equals(k, line, StringComparison.OrdinalIgnoreCase));
            PromptStatus status = line == null ? PromptStatus.Cancel : line == "" ? (options.AllowNone ? PromptStatus.None : PromptStatus.Error)
                : keyword != null ? PromptStatus.Keyword : PromptStatus.Error;
            return new T { Status = status, StringResult = keyword ?? line };
        }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            PromptResult result = Read<PromptResult>(options);
            if (result.Status == PromptStatus.Keyword) result.Status = PromptStatus.OK;
            return result;
        }

        /// <summary>
        /// UseBasePoint and BasePoint are ignored by this stub, which draws no rubber band, unlike
        /// ZWCAD, which drags a line from the base point while the user picks.
        /// </summary>
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            PromptPointResult result = Read<PromptPointResult>(options);
            double[] c = null;
            if (result.Status == PromptStatus.Error)
                try { c = result.StringResult.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray(); } catch (FormatException) { }
            if (c != null && (c.Length == 2 || c.Length == 3))
            {
                result.Status = PromptStatus.OK;
                result.Value = new Point3d(c[0], c[1], c.Length == 3 ? c[2] : 0);
            }
            return result;
        }

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            PromptEntityResult result = Read<PromptEntityResult>(options);
            long handle;
            DBObject obj;
            if (result.Status == PromptStatus.Error && long.TryParse(result.StringResult, out handle)
                && document.Database.objects.TryGetValue(handle, out obj) && obj is Entity && !obj.IsErased)
            {
                result.Status = PromptStatus.OK;
                result.ObjectId = obj.ObjectId;
            }
            return result;
        }

        /// <summary>Echoes the command line: each token, a selection set by its entities' handles, a point as x,y.</summary>
        public void Command(ResultBuffer values)
        {
            Console.WriteLine(string.Join(" ", values.AsArray().Select(tv =>
                tv.Value is SelectionSet ? string.Join(" ", ((SelectionSet)tv.Value).GetObjectIds().Select(id => id.obj.Handle))
                : tv.Value is Point2d ? string.Format(CultureInfo.InvariantCulture, "{0},{1}", ((Point2d)tv.Value).X, ((Point2d)tv.Value).Y)
                : tv.Value.ToString())));
        }
    }
}
