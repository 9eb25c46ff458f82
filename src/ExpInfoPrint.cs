/*
 * The experiment information of a run (U20.U2000_expinfo): the same Content records as the
 * instrument configuration, printed and pictured the same way.
 */
using System.Drawing;
using Common.ICtrls;
using Common.MethodUC;

namespace Common
{
    public class ExpInfoPrint : IcInfo
    {
        public ExpInfoPrint(string expinfo) : base(expinfo) { }
        public void Init(ReportEdit rptEdit) { Init(null, rptEdit, Rectangle.Empty); }
        public Bitmap CreateEiImage(ReportEdit rptEdit) { return CreateIcImage(null, rptEdit); }
    }
}
