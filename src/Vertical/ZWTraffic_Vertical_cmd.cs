using Library;
using Licensing;
using ZwSoft.ZwCAD.Runtime;

namespace ZWTraffic.Vertical
{
    /// <summary>Base of the module's commands: their texts and the licence check.</summary>
    public abstract class ZWTraffic_Vertical_cmd
    {
        protected ITextProvider texts;

        protected ZWTraffic_Vertical_cmd(ITextProvider texts)
        {
            this.texts = texts;
        }

        public abstract string cmdname();
        public virtual string helpID() { return cmdname(); }

        /// <summary>The licence check: OK only when the licence server grants a licence for the command.</summary>
        protected ErrorStatus Init()
        {
            return LicenseServer.RequestLicense(cmdname()) ? ErrorStatus.OK : ErrorStatus.NotApplicable;
        }
    }
}
