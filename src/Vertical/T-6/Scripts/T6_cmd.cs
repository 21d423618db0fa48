/*
 * Registers three commands that each run a fresh command object with a group name matching the
 * first field of a T-6.ini line. Run shows a warning and stops when Init is not OK, otherwise it
 * draws the road.
 */
using ZWTraffic.Base;
using ZwSoft.ZwCAD.Runtime;

namespace ZWTraffic.Vertical.T6
{
    public class T6_cmd : ZWTraffic_Vertical_cmd
    {
        /// <summary>
        /// The private constructor means instances come only from the static command methods.
        /// </summary>
        private T6_cmd() : base(new VTexts()) { }
        /// <summary>
        /// All three commands report this same name and help id.
        /// </summary>
        public override string cmdname() { return "T6_MainRoad"; }
        public override string helpID() { return "T6_MainRoad"; }

        [CommandMethod("T6_MainRoad")]
        public static void DrawMainRoad()
        { T6_cmd cmd = new T6_cmd(); cmd.Run("[MainRoad]"); }

        [CommandMethod("T6_MinorRoad")]
        public static void DrawMinorRoad()
        { T6_cmd cmd = new T6_cmd(); cmd.Run("[MinorRoad]"); }

        [CommandMethod("T6_TramTracks")]
        public static void DrawTramTracks()
        { T6_cmd cmd = new T6_cmd(); cmd.Run("[TramTracks]"); }

        private void Run(string group)
        {
            if (Init() != ErrorStatus.OK)
            {
                System.Windows.Forms.MessageBox.Show(texts.get("IDS_LicenseExpired"), "ZWCAD", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            Road.Draw(T6_cfgs.Get(group), texts);
        }
    }
}
