/*
 * The experiment information of a run (U20.U2000_expinfo, Content records of item and values), to
 * print and picture.
 */
using System;
using System.Drawing;
using Common.MethodUC;

namespace Common
{
    public class ExpInfoPrint
    {
        public ExpInfoPrint(string expinfo)
        {
            throw new NotImplementedException("Run files");
        }
        public void Init(ReportEdit rptEdit)
        {
            throw new NotImplementedException("Report preview and print");
        }
        public bool Print(Graphics g, Rectangle margin, ref float y)
        {
            throw new NotImplementedException("Report preview and print");
        }
        public Bitmap CreateEiImage(ReportEdit rptEdit)
        {
            throw new NotImplementedException("Run files");
        }
    }
}
