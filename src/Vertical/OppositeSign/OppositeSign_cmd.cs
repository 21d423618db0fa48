/*
 * Registers the ZWTraffic:OppositeSign command, which builds a command object and runs it. Run
 * first checks Init from the base class and stops with a licence warning when that fails. It then
 * asks for the Add or Replace keyword and then for an entity, and passes the pick result to
 * CreateOppositeSign.Create with true for Add and false for Replace. Any exception from that call
 * is reported as an invalid-selection message on the command line.
 */
using ZwSoft.ZwCAD.Runtime;

namespace ZWTraffic.Vertical.OppositeSign
{
    public class OppositeSign_cmd : ZWTraffic_Vertical_cmd
    {
        public const string _cmdName = "ZWTraffic:OppositeSign";

        [ZwSoft.ZwCAD.Runtime.CommandMethod(_cmdName)]
        public static void OppositeSign()
        {
            OppositeSign_cmd cmd = new OppositeSign_cmd();
            cmd.Run();
        }

        /// <summary>
        /// Private, so the static command method is the only way in; VTexts supplies the localised
        /// strings read through texts.
        /// </summary>
        private OppositeSign_cmd()
            : base(new VTexts())
        {
        }
        public override string cmdname()
        {
            return _cmdName;
        }
        private void Run()
        {
            ErrorStatus es = Init();
            if (es != ErrorStatus.OK)
            {
                System.Windows.Forms.MessageBox.Show(texts.get("IDS_LicenseExpired"), "ZWCAD", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }
            ZwSoft.ZwCAD.ApplicationServices.Document doc = ZwSoft.ZwCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            ZwSoft.ZwCAD.EditorInput.Editor ed = doc.Editor;

            ZwSoft.ZwCAD.EditorInput.PromptKeywordOptions pko = new ZwSoft.ZwCAD.EditorInput.PromptKeywordOptions(texts.get("IDS_OppositeSign_Prompt"));
            pko.Keywords.Add(texts.get("IDS_Add"));
            pko.Keywords.Add(texts.get("IDS_OppositeSign_Replace"));
            // Pressing Enter returns a status other than OK, so the command ends without asking
            // for an entity.
            pko.AllowNone = true; // Allow no selection to skip

    var pr = doc.Editor.GetKeywords(pko);

            if (pr.Status == ZwSoft.ZwCAD.EditorInput.PromptStatus.OK)
            {
                ZwSoft.ZwCAD.EditorInput.PromptEntityOptions peo = new ZwSoft.ZwCAD.EditorInput.PromptEntityOptions("\n" + texts.get("IDS_OppositeSign_Choice"));
                var blkRes = ed.GetEntity(peo);

                if (blkRes.Status != ZwSoft.ZwCAD.EditorInput.PromptStatus.OK)
                    return;
                

                // The keywords were added as localised strings, so the result is compared with the
                // same lookups.
                if (pr.StringResult == texts.get("IDS_OppositeSign_Replace"))
                {
                    try
                    {
                        // false selects Replace mode and true below selects Add; every failure,
                        // whatever its cause, ends in the same message.
                        CreateOppositeSign.Create(blkRes, texts, false);
                    }
                    catch
                    {
                        ed.WriteMessage("\n" + texts.get("IDS_CopySign_InvalidSelection_error"));
                    }
                }

                else if (pr.StringResult == texts.get("IDS_Add"))
                {
                    try
                    {
                        CreateOppositeSign.Create(blkRes, texts, true);
                    }
                    catch
                    {
                        ed.WriteMessage("\n" + texts.get("IDS_CopySign_InvalidSelection_error"));
                    }
                }
            }
        }
    }
}
