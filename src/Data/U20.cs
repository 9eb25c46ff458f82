/*
 * Holds one recorded sample run together with its method and adds everything the desktop needs
 * around it. It draws the smoothed signal, baselines, peak marks and auxiliary curves onto a
 * display, and runs an incremental baseline noise and drift test. It verifies, downloads and
 * deletes server backups, reporting back through one callback, and prints or previews paged
 * reports whose progress is kept in resumable cursor fields. It loads and saves the binary run
 * format and imports or exports exchange formats. Load or ServerLoad must run first: they set the
 * login and reset the check string and current archive, and reading the fixed part enforces access
 * rights and sets rWrite. The check string hashes exactly what w_fixed writes, so Modified
 * compares the stored value with a freshly computed one.
 */
using Common.Display;
using Common.ICtrls;
using Common.MethodUC;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.ServiceModel;
using System.Windows.Forms;
using U2000;
using U2000.analysis;
using U2000.calibrate;
using U2000.data;
using U2000.txts;

namespace Common.Data
{
    /// <summary>
    /// The public fields declared near the end hold the header values that w_fixed and r_fixed
    /// serialize in one fixed order; analyse, RltPeaks, background, cmpds and calcu come from the
    /// base class.
    /// </summary>
    public sealed class U20 : U2000.data.u20
    {
        public ICtrls.IChannel iChnl;
        #region IsBkGnd & BaseTest
        /// <summary>
        /// When true, Draw never overlays the background curve on this run, even if one is loaded.
        /// </summary>
        public bool IsBkGnd = false;
        /// <summary>
        /// End minute of the last noise window. It starts at 1, so the first minute is never part
        /// of the noise test. It is also the divisor that turns the running sum into an average.
        /// </summary>
        private int lstBND = 1;
        /// <summary>
        /// Running sum of analyse.baseTest1 over all noise windows evaluated so far; it is only
        /// increased, never reset within this instance.
        /// </summary>
        private float baseTestW = 0;
        /// <summary>
        /// Peak-to-peak command whose window BaseTest moves forward; the 1 to 60 range given here
        /// is replaced on the first evaluation.
        /// </summary>
        private ManuCommand mcNoise = new ManuCommand(ManualStyle.PkToPk, 1, 60);
        /// <summary>
        /// Slope command for drift. BaseTest only moves its end, so the drift window keeps starting
        /// at minute 1 and grows with the run.
        /// </summary>
        private ManuCommand mcDrift = new ManuCommand(ManualStyle.Slope, 1, 60);
        /// <summary>
        /// Combines the latest noise and drift result texts; parameter-failure and not-enough-data
        /// texts are shown as "..." so a test that is still collecting data reads as pending.
        /// </summary>
        public string BaseNoiseDrift
        {
            get
            {
                string result = U2000.txts.U2000.Noise + ": " + mcNoise.result + "  " + U2000.txts.U2000.Drift + ": " + mcDrift.result;
                result = result.Replace(U2000.txts.U2000.ParaFail, "...");
                return result.Replace(U2000.txts.U2000.NotEnoughField, "...");
            }
        }
        /// <summary>
        /// Called repeatedly while a run grows. Work happens only when a new whole minute has
        /// passed since the last window. Noise is evaluated over the new window and averaged into
        /// mcNoise.result, then drift is evaluated over the whole run so far. Returns false when
        /// writing the rate or either analysis fails.
        /// </summary>
        public bool BaseTest()
        {
            // Truncates the elapsed minutes, so 2.9 minutes counts as 2 and the window only
            // advances on whole minutes.
            int tick = (int)analyse.Minutes;
            // Nothing new to evaluate yet; true means "no failure", not "a result was produced".
            if (tick <= lstBND) return true;
            mcNoise.time1 = lstBND;
            mcNoise.time2 = mcDrift.time2 = tick;
            // In general mode the per-minute sampling rate must be written first; if that fails,
            // nothing is analysed and lstBND is not advanced.
            if (gbl.General && !gbl.ETWriteFreq60(analyse.Freq60)) return false;
            if (!analyse.Execute(mcNoise, detector_unit)) return false;
            baseTestW += analyse.baseTest1;
            // The divisor is the previous end minute. Called once per new minute: at tick 2 the
            // window is 1 to 2 and the sum is divided by 1; at tick 3 the window is 2 to 3 and the
            // sum of both windows is divided by 2, giving the mean per window.
            mcNoise.result = U2000.analysis.analyse.sigvalue(baseTestW / lstBND, detector_unit);
            // Advanced only after the noise pass succeeded, so a failed noise pass is retried next
            // call with the same start and nothing added to the sum.
            lstBND = tick;
            // Draw reads parallelEDs when nd_show is 2, so it is cleared between the noise and
            // drift passes.
            analyse.parallelEDs = null;
            // A drift failure returns false even though the noise result and lstBND were already
            // updated.
            if (!analyse.Execute(mcDrift, detector_unit)) return false;
            return true;
        }
        #endregion

        #region Display
        /// <summary>
        /// Scratch screen-point buffers shared by all peaks; draw_shadow and draw_baseline resize
        /// and refill them for each peak, so nothing in them survives between calls.
        /// </summary>
        private PointF[] vss;
        private PointF[] bss;
        /// <summary>
        /// Display curves for the smoothed signal and the background; their values and rate are
        /// reassigned before every draw.
        /// </summary>
        public ShowCurve scSmooth = new ShowCurve(true);
        public ShowCurve scBkgnd = new ShowCurve(true);
        /// <summary>
        /// Auxiliary curves such as gradient or flow traces, grouped by style. r_fixed replaces
        /// them from the file and w_fixed writes back only the Valid ones.
        /// </summary>
        public List<ShowCurve> scAuxis = new List<ShowCurve>();

        /// <summary>
        /// Record the view of the last single, non-print draw, or of the last offset draw with
        /// AuxStyle.None, so other code can tell what is on screen.
        /// </summary>
        public DisLg CurDisLg { get; private set; }
        public AuxStyle CurAuxStyle { get; private set; }
        /// <summary>
        /// Largest maxV over the curves of the given style, floored at 0: with no curves of that
        /// style, or only negative maxima, the result is 0.
        /// </summary>
        public float RetAuxMaxV(AuxStyle style)
        {
            float v = 0;
            for (int i = 0; i < scAuxis.Count; i++)
                if (scAuxis[i].style == style)
                    v = Math.Max(v, scAuxis[i].maxV);
            return v;
        }
        /// <summary>
        /// Returns a name only when exactly one curve has this style; with none or several it
        /// returns null, so a shared axis carries no single curve name.
        /// </summary>
        public string RetAuxTxt(AuxStyle style)
        {
            if (RetAuxNum(style) == 1)
                for (int i = 0; i < scAuxis.Count; i++)
                    if (scAuxis[i].style == style)
                        return scAuxis[i].name;
            return null;
        }
        /// <summary>
        /// First non-empty unit among curves of the style; if any later curve has a different unit
        /// the result becomes "[?]" and stays so. Units "bar","bar" give "bar"; "bar","MPa" give
        /// "[?]"; no units at all give null.
        /// </summary>
        public string RetAuxUnit(AuxStyle style)
        {
            string result = null;
            for (int i = 0; i < scAuxis.Count; i++)
            {
                if (scAuxis[i].style != style) continue;
                if (string.IsNullOrEmpty(scAuxis[i].unit)) continue;
                if (string.IsNullOrEmpty(result)) result = scAuxis[i].unit;
                else if (scAuxis[i].unit != result) result = "[?]";
            }
            return result;
        }
        /// <summary>
        /// Counts curves of a style; Draw uses it to decide whether curves sharing an axis need
        /// name labels.
        /// </summary>
        private int RetAuxNum(AuxStyle style)
        {
            int count = 0;
            for (int i = 0; i < scAuxis.Count; i++)
                if (scAuxis[i].style == style) count++;
            return count;
        }
        /// <summary>
        /// Shaded peak areas are not drawn on offset displays. The gradient table is drawn first so
        /// shading lies on top of it; after that a display without a control stops, so only the
        /// gradient is drawn there.
        /// </summary>
        public void DrawShadow(U20Dis dis)
        {
            if (dis.OffsetDis) return;

            if (dis.auxStyle == AuxStyle.icGradient)
            {
                var t = RetGraphIcTable1(AuxStyle.icGradient);
                if (t != null) t.Draw(dis, dis.Single ? SiglColor : MultiColor, AuxStyle.icGradient);
            }
            if (dis.ctrl == null) return;
            for (int i = 0; i < analyse.mpeaks.Count; i++)
            {
                var pk = analyse.mpeaks[i] as Peak;
                if (!pk.InDisplay(dis.disLg)) continue;
                draw_shadow(dis, pk);
            }
        }
        /// <summary>
        /// Fills the area between the signal and the baseline of a selected peak, only when pk_show
        /// is 1. vss first receives the signal points, then the baseline points in reverse order,
        /// forming one closed outline. Array.Copy throws if the peak's baseline array is shorter
        /// than its signal array. Example with three points each: bss becomes b0,b1,b2,c; reversed
        /// it is c,b2,b1,b0; copying from index 1 gives v0,v1,v2,b2,b1,b0.
        /// </summary>
        private void draw_shadow(U20Dis dis, Peak peak)
        {
            if (dis.pk_show == 1 && peak.selected)
            {
                float[] s1 = peak.bs, s2 = peak.vs;
                // One extra slot for the point get_scr appends at the last x with the peak's last
                // signal value.
                Array.Resize(ref bss, s1.Length + 1);
                get_scr(dis, ref bss, s1, s2[s2.Length - 1], peak.pf1);
                Array.Resize(ref vss, s2.Length + s2.Length);
                // NaN tells get_scr not to append the extra point, so only the first half of vss
                // is filled here.
                get_scr(dis, ref vss, s2, float.NaN, peak.pf1);
                var tmp = (PointF[])bss.Clone();
                Array.Reverse(tmp);
                // Starting at index 1 skips the appended point, which after reversal is first.
                Array.Copy(tmp, 1, vss, s2.Length, s2.Length);
                dis.DrawShadow(dis.Single ? SiglColor : MultiColor, vss);
            }
        }

        /// <summary>
        /// Drawing order matters: baselines first so the signal lies over them, then the smoothed
        /// trace, then auxiliary curves with labels. Only the current run then gets the saved view
        /// copy, background overlay, parallel lines, fraction marks and peak annotations. Offset
        /// displays draw nothing but the smoothed trace.
        /// </summary>
        public void Draw(FrameDis dis, bool current)
        {
            var color = dis.Single ? SiglColor : MultiColor;
            PointF[] ss;

            var u20Dis = dis as U20Dis;
            if (u20Dis != null && u20Dis.OffsetDis)
            {
                CurDisLg = dis.disLg;
                CurAuxStyle = AuxStyle.None;

                scSmooth.freq60 = analyse.Freq60;
                scSmooth.values = analyse.smooth;

                ss = scSmooth.AsyncWritePlay(dis);
                dis.DrawLines(color, ss, DashStyle.Solid);
                return;
            }

            // Only an on-screen single view updates the recorded view and auxiliary style.
            if (dis.Single && !dis.IsPrint)
            {
                CurDisLg = dis.disLg;
                CurAuxStyle = dis.auxStyle;
            }
            for (int i = 0; i < analyse.mpeaks.Count; i++)
            {
                var pk = analyse.mpeaks[i] as Peak;
                if (!pk.InDisplay(dis.disLg)) continue;
                draw_baseline(dis, pk);
            }

            scSmooth.freq60 = analyse.Freq60;
            scSmooth.values = analyse.smooth;
            ss = scSmooth.AsyncWritePlay(dis);
            dis.DrawLines(color, ss, DashStyle.Solid);

            var opt = dis.opt;
            // With AuxiCurrent set, only the current run draws auxiliary curves; otherwise every
            // run draws them.
            if ((opt.AuxiCurrent && current) || !opt.AuxiCurrent)
            {
                // The gradient table is drawn by DrawShadow beneath the shading, so it is excluded
                // here to avoid drawing it twice.
                if (dis.auxStyle != AuxStyle.icGradient)
                {
                    var t = RetGraphIcTable1(dis.auxStyle);
                    if (t != null) t.Draw(dis, color, dis.auxStyle);
                }
                // Each curve of the shown style gets the next dash pattern from IcTable.ds_item,
                // so curves sharing an axis stay distinguishable.
                int ipen = 0;
                RectangleF[] labels = new RectangleF[0];
                var rect = new RectangleF();
                for (int i = 0; i < scAuxis.Count; i++)
                {
                    if (scAuxis[i].style != dis.auxStyle) continue;
                    scAuxis[i].freq60 = analyse.Freq60;
                    ss = scAuxis[i].AsyncWritePlay(dis);
                    dis.DrawLines(color, ss, IcTable.ds_item(ipen++));
                    // Labels are placed only when several curves share the style; a single curve
                    // is named by RetAuxTxt instead.
                    if (RetAuxNum(dis.auxStyle) <= 1 || ss == null || ss.Length < 2) continue;
                    // The label box size is measured once per curve; its position then tries each
                    // curve point in turn.
                    rect.Size = dis.g.MeasureString(scAuxis[i].name, dis.opt.Font);
                    for (int k = 0; k < ss.Length; k++)
                    {
                        rect.Location = ss[k];
                        // The label goes at the first curve point whose box overlaps no earlier
                        // label; labels collect across all curves of this draw. A curve with no
                        // free point gets no label.
                        bool free = true;
                        for (int j = 0; j < labels.Length; j++)
                            if (labels[j].IntersectsWith(rect))
                            {
                                free = false;
                                break;
                            }
                        if (!free) continue;
                        dis.DrawStringL(scAuxis[i].name, rect.Location, color);
                        gbl.Append(ref labels, rect);
                        break;
                    }
                }
            }

            // Runs shown only for comparison stop here.
            if (!current) return;
            // A cloned view, so later zooming of the display does not change the saved copy.
            TempToSave = (DisLg)dis.disLg.Clone();
            // The background is overlaid only on a single view of a non-background run, when one
            // is loaded and is not being deducted from the signal.
            if (dis.Single && !IsBkGnd && background != null && !method.ItgResult.Integral.DeductBkgnd)
            {
                // Load computes freq in samples per second, so multiplying by 60 gives the same
                // per-minute rate that analyse.Freq60 supplies for the main curve.
                scBkgnd.freq60 = background.freq * 60;
                scBkgnd.values = background.smooth;
                ss = scBkgnd.AsyncWritePlay(dis);
                // Drawn in a color derived from the trace color by Gbl.OffColor, so it differs
                // from the sample trace.
                dis.DrawLines(Gbl.OffColor(color, 120), ss, DashStyle.Solid);
            }

            // nd_show 1 selects the noise parallels and any other non-zero value selects the drift
            // parallels; they are shifted by the smoothed curve's offset so they line up with the
            // drawn trace.
            if (u20Dis != null && u20Dis.nd_show != 0)
            {
                var ds = u20Dis.nd_show == 1 ? analyse.parallelENs : analyse.parallelEDs;
                if (ds != null)
                    for (int i = 0; i < ds.Length; i++)
                        u20Dis.DrawParallel(ds[i], scSmooth.offset);
            }
            // Fraction boundaries are sample indices; RetDot turns each into a point, with mark
            // styles 6 for starts and 7 for ends.
            foreach (int i in analyse.frac_starts)
                dis.DrawMark(true, analyse.RetDot(i), color, 6);
            foreach (int i in analyse.frac_ends)
                dis.DrawMark(true, analyse.RetDot(i), color, 7);
            // Peak start, end and apex are marked with styles -1, 1 and 0; the apex is red for
            // positive and blue for negative peaks. Each enabled label is stacked from the apex
            // through the ref point, so the order here is the stacking order.
            if (dis.opt.BlMark)
                for (int i = 0; i < analyse.mpeaks.Count; i++)
                {
                    var pk = analyse.mpeaks[i] as Peak;
                    if (!pk.InDisplay(dis.disLg)) continue;
                    dis.DrawMark(pk.Positive, pk.n1v, color, -1);
                    dis.DrawMark(pk.Positive, pk.n2v, color, 1);
                    var point = dis.DrawMark(pk.Positive, pk.pkv, pk.Positive ? Color.Red : Color.Blue, 0);
                    if (opt.PkNo)
                        dis.DrawString((i + 1).ToString(), ref point, color, pk.Positive, true);
                    if (opt.PkRetainT)
                        dis.DrawString(pk.pkv.X.ToString(dis.fmtX), ref point, color, pk.Positive, true);
                    if (opt.PkName && !string.IsNullOrEmpty(pk.name))
                        dis.DrawString(pk.name, ref point, color, pk.Positive, false);
                    if (opt.PkGroup && !string.IsNullOrEmpty(pk.GroupName))
                        dis.DrawString(pk.GroupName, ref point, color, pk.Positive, false);
                    if (opt.PkArea)
                        dis.DrawString(pk.area.ToString(), ref point, color, pk.Positive, false);
                    if (opt.PkHeight)
                        dis.DrawString(pk.height.ToString(), ref point, color, pk.Positive, false);

                    // The width construction is drawn only for the selected peak when a U20Dis's
                    // pk_show is 2.
                    if (pk.selected && u20Dis != null && u20Dis.pk_show == 2)
                    {
                        // Width style 0 marks four width points and draws a bracket. Each lower
                        // end is pushed outward by at most 5 or 10% of its height gap. Example for
                        // a positive peak: wthL.Y 100 and wthLb.Y 150 give delta min(5, 5) = 5 and
                        // l = 145; the bracket drops from wthL and wthR to the shared bottom Y.
                        if (method.Calculate.D.WidthStyle == 0)
                        {
                            dis.DrawMark(pk.Positive, pk.wthL, color, 2);
                            dis.DrawMark(pk.Positive, pk.wthR, color, 2);
                            dis.DrawMark(pk.Positive, pk.wthLb, color, 2);
                            dis.DrawMark(pk.Positive, pk.wthRb, color, 2);

                            float l = pk.wthLb.Y, r = pk.wthRb.Y;
                            float delta = Math.Min(5, 0.1f * Math.Abs(pk.wthL.Y - pk.wthLb.Y));
                            l += pk.Positive ? -delta : delta;
                            delta = Math.Min(5, 0.1f * Math.Abs(pk.wthR.Y - pk.wthRb.Y));
                            r += pk.Positive ? -delta : delta;
                            // A positive peak takes the smaller Y and a negative peak the larger,
                            // so both bracket legs end at the same level.
                            float bottom = pk.Positive ? Math.Min(l, r) : Math.Max(l, r);
                            var left_outside = pk.wthL;
                            left_outside.Y = bottom;
                            var right_outside = pk.wthR;
                            right_outside.Y = bottom;
                            dis.DrawLines2(color, new PointF[] { left_outside, pk.wthL, pk.wthR, right_outside }, DashStyle.DashDot);
                        }
                        // Width style 1, which the report calls tangent, draws the width line, its
                        // construction points, and dash-dot lines through each side's pair of
                        // tangent points.
                        if (method.Calculate.D.WidthStyle == 1)
                        {
                            dis.DrawLine(color, DashStyle.DashDot, pk.wthL, pk.wthR);
                            dis.DrawMark(pk.Positive, pk.wthL1t, color, 2);
                            dis.DrawMark(pk.Positive, pk.wthL1b, color, 2);
                            dis.DrawMark(pk.Positive, pk.wthR1t, color, 2);
                            dis.DrawMark(pk.Positive, pk.wthR1b, color, 2);
                            dis.DrawMark(pk.Positive, pk.wthLb, color, 2);
                            dis.DrawMark(pk.Positive, pk.wthRb, color, 2);
                            dis.DrawLine(color, DashStyle.DashDot, pk.wthL1bb, pk.wthL1tt);
                            dis.DrawLine(color, DashStyle.DashDot, pk.wthR1bb, pk.wthR1tt);
                        }
                    }
                }
        }
        /// <summary>
        /// Called after all runs are drawn, so gradient labels lie on top of every curve.
        /// </summary>
        public void CurDrawFinish(FrameDis dis)
        {
            if (dis.auxStyle == AuxStyle.icGradient)
            {
                var t = RetGraphIcTable1(AuxStyle.icGradient);
                if (t != null) t.DrawGradientLabels(dis);
            }
        }

        /// <summary>
        /// Builds the peak baseline in screen points, adding a final point at the last x with the
        /// peak's last signal value so the line closes up to the curve. Boundary marks appear only
        /// on a selected peak. The line itself is drawn only when BlShow is set.
        /// </summary>
        private void draw_baseline(FrameDis dis, Peak peak)
        {
            float[] s1 = peak.bs, s2 = peak.vs;
            Array.Resize(ref bss, s1.Length + 1);
            get_scr(dis, ref bss, s1, s2[s2.Length - 1], peak.pf1);
            Color color = dis.Single ? SiglColor : MultiColor;
            if (peak.selected)
            {
                dis.DrawMark(peak.Positive, peak.bk1v, color, 2);
                dis.DrawMark(peak.Positive, peak.bk2v, color, 2);
            }
            if (dis.opt.BlShow) dis.DrawLines(color, bss, dis.opt.BlStyle);
        }
        /// <summary>
        /// Maps sample values to screen points, with x in minutes computed as (pf1 + i) / Freq60.
        /// With pf1 600 and Freq60 600, the first point lies at 1.0 minute. When one is not NaN, an
        /// extra point reuses the last x with y set to one. The caller must size ss to hold it.
        /// </summary>
        private void get_scr(FrameDis dis, ref PointF[] ss, float[] s, float one, int pf1)
        {
            PointF point = new PointF();
            for (int i = 0; i < s.Length; i++)
            {
                point.X = (pf1 + i) / analyse.Freq60;
                point.Y = s[i];
                ss[i] = dis.lgToScr(point, true);
            }
            if (float.IsNaN(one)) return;
            point.Y = one;
            ss[s.Length] = dis.lgToScr(point, true);
        }
        #endregion

        #region BackupInfo
        /// <summary>
        /// True only when target, folder and name are all non-empty. DownSave stamps all three, so
        /// a downloaded copy reports true.
        /// </summary>
        public bool Backuped
        {
            get
            {
                return !(string.IsNullOrEmpty(BackupTarget) ||
                    string.IsNullOrEmpty(BackupFolder) ||
                    string.IsNullOrEmpty(BackupName));
            }
        }
        /// <summary>
        /// Per-operation result texts shown through the callback. BackupInfo carries preconditions,
        /// server messages and exception text.
        /// </summary>
        public string BackupVerify { get; private set; }
        public string BackupGetFile { get; private set; }
        public string BackupDelete { get; private set; }
        public float BackupGetV { get; private set; }
        public string BackupInfo { get; private set; }

        /// <summary>
        /// One cached proxy for the last target, compared after trimming, so repeated commands to
        /// the same server reuse the channel.
        /// </summary>
        private string tempTarget;
        private IU2000Server tempProxy;
        private ChannelFactory<IU2000Server> tempFactory;
        /// <summary>
        /// Returns the cached channel when the trimmed target matches. Otherwise it builds an
        /// address from the target with a fixed port and path, aborts the cached factory and its
        /// channel, creates a new channel and replaces the cache.
        /// </summary>
        private IU2000Server NewProxy(string target)
        {
            if (target.Trim() == tempTarget) return tempProxy;
            string address = target.Trim() + ":8000/U2000";
            tempFactory?.Abort();
            tempFactory = new ChannelFactory<IU2000Server>(Backup.NewBinding(), new EndpointAddress(address));
            tempProxy = tempFactory.CreateChannel();
            tempTarget = target.Trim();
            return tempProxy;
        }
        /// <summary>
        /// Asks the server to compare the backup named folder/name with this run's check string.
        /// Empty arguments return silently. A missing key or a run not made by this program sets
        /// BackupInfo. The finally block always raises the callback, even on the early returns and
        /// on exceptions.
        /// </summary>
        public void CmdBackupVerify(string target, string folder, string name)
        {
            try
            {
                if (string.IsNullOrEmpty(target.Trim()) || string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(name)) return;
                if (!gbl.HasDog)
                {
                    BackupInfo = Txts.Backup.NoKey;
                    return;
                }
                if (!IsMy)
                {
                    BackupInfo = Txts.Backup.FileIsnotMy;
                    return;
                }
                // Both texts are cleared before the call, so a failure leaves no stale result from
                // an earlier verify.
                BackupVerify = BackupInfo = "";
                var proxy = NewProxy(target);
                // The local check string is sent so the server can compare it. Code 0 carries a
                // server message, and codes outside 0 to 4 read as unknown.
                CmdRlt rlt = proxy.Verify(folder, name, CalcuMake());
                switch (rlt.Result)
                {
                    case 0:
                        BackupInfo = rlt.Message;
                        break;
                    case 1:
                        BackupVerify = Txts.Backup.FileNoExists;
                        break;
                    case 2:
                        BackupVerify = Txts.Backup.FileLoadFailed + ": " + rlt.Message;
                        break;
                    case 3:
                        BackupVerify = Txts.Backup.Success;
                        break;
                    case 4:
                        BackupVerify = Txts.Backup.NoMatch;
                        break;
                    default:
                        BackupVerify = Txts.Backup.Unknown;
                        break;
                }
            }
            catch (Exception e)
            {
                BackupInfo = e.Message;
            }
            finally
            {
                ShowBackupInfo();
            }
        }
        /// <summary>
        /// Command 3 downloads a backup next to this run's file and command 4 deletes it on the
        /// server. Only those commands set their result texts; any other value merely clears
        /// BackupInfo and opens the proxy. No key check is done here, unlike verify.
        /// </summary>
        public void CmdBackup(string target, string folder, string name, byte command)
        {
            try
            {
                if (string.IsNullOrEmpty(target.Trim()) || string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(name)) return;
                if (!IsMy)
                {
                    BackupInfo = Txts.Backup.FileIsnotMy;
                    return;
                }
                if (command == 3) BackupGetFile = "";
                else if (command == 4) BackupDelete = "";
                BackupInfo = "";
                var proxy = NewProxy(target);
                TransFileMessage tfm = new TransFileMessage();
                tfm.Folder = folder;
                tfm.Name = name;
                if (command == 3)
                {
                    TransFileMessage download = proxy.DownLoad(tfm);
                    using (download.stream)
                    switch (download.RetResult)
                    {
                        case "ERROR":
                            BackupInfo = download.RetMessage;
                            break;
                        case "0":
                            BackupGetFile = Txts.Backup.FileNoExists;
                            break;
                        case "1":
                            // Never overwrites: "run.u20" becomes "run(2).u20", then "run(3).u20"
                            // and so on until a free name is found in this run's folder.
                            string file = path + "\\" + name;
                            string fname = Path.GetFileNameWithoutExtension(name);
                            string ext = Path.GetExtension(name);
                            int i = 2;
                            while (File.Exists(file)) file = path + "\\" + fname + "(" + i++ + ")" + ext;

                            // The file is not saved byte for byte; DownSave parses it and rewrites
                            // it with the backup coordinates recorded.
                            DownSave(download.stream, file, target, folder, name);

                            BackupGetFile = file;
                            break;
                        case "2":
                            BackupGetFile = "SERVER: " + download.RetMessage;
                            break;
                        default:
                            BackupGetFile = Txts.Backup.Unknown;
                            break;
                    }
                }
                if (command == 4)
                {
                    CmdRlt rlt = proxy.DeleteFile(folder, name);
                    switch (rlt.Result)
                    {
                        case 0:
                            BackupInfo = rlt.Message;
                            break;
                        case 1:
                            BackupDelete = Txts.Backup.FileNoExists;
                            break;
                        case 2:
                            BackupDelete = Txts.Backup.FileDeleted;
                            break;
                        default:
                            BackupDelete = Txts.Backup.Unknown;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                BackupInfo = e.Message;
            }
            finally
            {
                ShowBackupInfo();
            }
        }

        /// <summary>
        /// Buffers the entire stream in memory, parses it as a run, stamps target, folder and name,
        /// and writes it with Write. The saved copy therefore counts as Backuped and gains an
        /// ownership history entry when its owner differs. Reading also runs the access check, so a
        /// refused file throws to the caller and nothing is written.
        /// </summary>
        public static void DownSave(Stream stream, string file, string target, string folder, string name)
        {
            List<byte> bytes = new List<byte>();
            byte[] buffer = new byte[4096];
            int ctr = 0;
            while ((ctr = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Copies only the ctr bytes actually read, since the last block is usually shorter
                // than the buffer.
                for (int i = 0; i < ctr; i++) bytes.Add(buffer[i]);
            }

            MemoryStream ms = new MemoryStream(bytes.ToArray());
            BinaryReader br = new BinaryReader(ms);
            try
            {
                U20 u20 = new U20();
                u20.login = Gbl.users[0];//赋upload文件所有者为server管理员，防止lock; login不存盘，不被改写
                u20.Read(br, false);

                u20.BackupTarget = target;
                u20.BackupFolder = folder;
                u20.BackupName = name;

                string path = Path.GetDirectoryName(file);
                // The target folder may not exist yet, so it is created before the file is opened.
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                // FileMode.Create truncates any existing file; CmdBackup picks a free name
                // beforehand.
                using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    BinaryWriter bw = new BinaryWriter(fs);
                    u20.Write(bw);
                    fs.Flush();
                    bw.Close();
                    fs.Close();
                }
            }
            finally
            {
                br.Close();
                ms.Close();
            }
        }

        /// <summary>
        /// Single handler slot, which Set overwrites rather than adds to.
        /// </summary>
        private ShowBackupInfoHandler m_OnShowBackupInfo;
        /// <summary>
        /// Raised from the finally blocks of both backup commands, so the UI refreshes after every
        /// attempt, including failed or silently skipped ones.
        /// </summary>
        private void ShowBackupInfo()
        {
            if (m_OnShowBackupInfo != null)
                m_OnShowBackupInfo(this);
        }
        private event ShowBackupInfoHandler OnShowBackupInfo
        {
            add
            {
                m_OnShowBackupInfo += value;
            }
            remove
            {
                m_OnShowBackupInfo -= value;
            }
        }
        /// <summary>
        /// Replaces any earlier handler instead of chaining it, so only the latest subscriber is
        /// told.
        /// </summary>
        public void Set(ShowBackupInfoHandler onShowBackupInfo)
        {
            m_OnShowBackupInfo = onShowBackupInfo;
        }
        #endregion

        #region Print/Preview
        /// <summary>
        /// eiPrint and icInfo are null until InitEiIc runs, which Load does; printing before that
        /// fails.
        /// </summary>
        private MyPrintDoc docPrint = new MyPrintDoc();
        private ExpInfoPrint eiPrint;
        private IcInfo icInfo;
        /// <summary>
        /// The print document calls BeginPrint once, which resets the cursors, then PrintPage per
        /// page until RptContent reports that everything is printed.
        /// </summary>
        public void Print(string operate, string note1, string note2)
        {
            docPrint.Print(method.ReportEdit.Page, BeginPrint, PrintPage, operate, note1, note2);
        }
        private void BeginPrint(object sender, PrintEventArgs e)
        {
            InitContent(method.GraphOpt, method.ReportEdit);
        }
        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            // RptContent returns false when the page filled before the report ended, which is
            // exactly when another page is needed.
            e.HasMorePages = !RptContent(e.Graphics, margin, page_no++);
        }
        /// <summary>
        /// Renders the same pages as printing into bitmaps sized to the page rectangle, adding
        /// pages until RptContent returns true; the caller owns the bitmaps.
        /// </summary>
        public List<Bitmap> Preview(Common.UserMgr.User login, Common.UserMgr.User assist)
        {
            Rectangle rect = InitContent(method.GraphOpt, method.ReportEdit);
            List<Bitmap> images = new List<Bitmap>();
            bool next;
            do
            {
                Bitmap image = new Bitmap(rect.Width, rect.Height);
                Graphics g = Graphics.FromImage(image);
                next = !RptContent(g, margin, page_no++);
                g.Dispose();
                images.Add(image);
            }
            while (next);
            return images;
        }
        /// <summary>
        /// Computes the page rectangle and fills margin, re-initializes the experiment and
        /// instrument printers, and resets the page and section cursors; every print or preview
        /// pass must start here.
        /// </summary>
        private Rectangle InitContent(GraphOpt opt, ReportEdit rptEdit)
        {
            Rectangle rect = MyPrinter.GetPageRect(rptEdit.Page, ref margin);
            eiPrint.Init(rptEdit);
            icInfo.Init(opt, rptEdit, margin);
            page_no = item_no = 0;
            return rect;
        }

        private Rectangle margin;
        /// <summary>
        /// page_no counts pages within a pass; item_no is the report section being printed, kept
        /// across pages so printing resumes at the section that ran out of space.
        /// </summary>
        private int page_no = 0, item_no = 0;
        /// <summary>
        /// Prepared table pages per section; null means not built yet. Each is built on first use
        /// and kept while its rows span several pages.
        /// </summary>
        private List<PrintPart> ppsItgGlobal;
        private List<PrintPart> ppsItgTimeProg;
        private List<PrintPart> ppsItgManual;
        private List<PrintPart> ppsCmpds;
        private List<PrintPart> ppsCalibLevels;
        private List<PrintPart> ppsResult;
        private List<Archive> archs;
        /// <summary>
        /// ppi and ri are the part and row cursors MyPrinter.Table advances, reset each time a
        /// table is built; cmpdn and cmpdi are the compound index and the sub-item within it.
        /// </summary>
        private int ppi, ri, cmpdn, cmpdi;
        /// <summary>
        /// Grids supplied from outside that give printed column order, formats and alignment; they
        /// must be assigned before a report using them is printed.
        /// </summary>
        public static DataGridView gvItgGlobal;
        public static DataGridView gvItgTimeProg;
        public static DataGridView gvItgManual;
        public static DataGridView gvCmpds;
        public static DataGridView gvCalibLevels;
        public static DataGridView gvResult;
        public Common.UserMgr.User rptAssist;//报告昵称
        private Common.UserMgr.User login;
        /// <summary>
        /// Prints one page and returns true only when the whole report is done. Every section
        /// returns false as soon as something does not fit, and item_no is only advanced after a
        /// section completes, so the next page re-enters the same section. Tables and the compound
        /// and audit loops resume from their own cursors.
        /// </summary>
        private bool RptContent(Graphics g, Rectangle margin, int pgno)
        {
            // Single-bit text rendering gives the same glyphs on screen bitmaps and printers.
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            GraphOpt opt = method.GraphOpt;
            ReportEdit rptEdit = method.ReportEdit;
            RptPage page = rptEdit.Page;
            string item = null, value = null;
            MyPrinter.HeaderFooter(g, page, margin, pgno, login, rptAssist);

            float y = margin.Top + 5;
            if (pgno == 0)
            {
                // Runs made by this program are titled by their experiment title; imported runs
                // show the bracketed file name.
                string title = IsMy ? experiment_title : "[" + Path.GetFileName(fullname) + "]";
                MyPrinter.Title(g, page, margin, title, ref y);
                // Clearing the cached tables on the first page makes each pass rebuild them from
                // current settings.
                ppsItgGlobal = ppsItgTimeProg = ppsItgManual = null;
                ppsCmpds = ppsCalibLevels = null;
                ppsResult = null; archs = null;
                cmpdn = cmpdi = 0;
            }

            if (pgno == 0)
            {
                item = PrefixName + Txts.Common.File; value = fullname;
                if (!MyPrinter.String(g, page, margin, ref y, item, value)) return false;
                if (background != null)
                {
                    item = Txts.Common.BkgndFile; value = background.file;
                    if (!MyPrinter.String(g, page, margin, ref y, item, value)) return false;
                }
            }
            if (pgno == 0 && page.SysInfo)
                if (!MyPrinter.SysInfo(g, page, margin, ref y)) return false;
            if (rptEdit.ExpInfo)
            {
                if (!eiPrint.Print(g, margin, ref y)) return false;
            }
            if (rptEdit.InsConfig)
            {
                if (!icInfo.Print(g, margin, ref y)) return false;
            }

            // Sections are numbered 0 to 20; later values fall through the switch, so the loop
            // simply ends.
            while (item_no < 30)
            {
                switch (item_no)
                {
                    case 0://实验图形
                        if (rptEdit.ShowChmImage)
                            if (!MyPrinter.ChmGraph(g, opt, rptEdit.ChmImageSize, margin, ref y, null, AuxStyle.None, rptEdit.ChmImageDisLg, new U20[] { this })) return false;
                        break;
                    case 1://积分结果
                        if (rptEdit.Integral)
                        {
                            // First visit builds the table and resets the cursors; later visits,
                            // on following pages, continue from ppi and ri.
                            if (ppsItgGlobal == null)
                            {
                                ppsItgGlobal = get_ppsItgGlobal(g, page.ValueFont);
                                ppi = 0; ri = -1;
                            }
                            if (ppsItgGlobal != null && !MyPrinter.Table(0, g, page, margin, ppsItgGlobal, ref ppi, ref ri, ref y)) return false;
                        }
                        break;
                    case 2://定时积分
                        if (rptEdit.Integral)
                        {
                            if (ppsItgTimeProg == null)
                            {
                                ppsItgTimeProg = get_ppsItgTimeProg(g, page.ValueFont);
                                ppi = 0; ri = -1;
                            }
                            if (ppsItgTimeProg != null && !MyPrinter.Table(0, g, page, margin, ppsItgTimeProg, ref ppi, ref ri, ref y)) return false;
                        }
                        break;
                    case 3://手动积分
                        if (rptEdit.Integral)
                        {
                            if (ppsItgManual == null)
                            {
                                ppsItgManual = get_ppsItgManual(g, page.ValueFont);
                                ppi = 0; ri = -1;
                            }
                            if (ppsItgManual != null && !MyPrinter.Table(0, g, page, margin, ppsItgManual, ref ppi, ref ri, ref y)) return false;
                        }
                        break;
                    case 4://标品列表
                        if (rptEdit.Compounds)
                        {
                            if (ppsCmpds == null)
                            {
                                ppsCmpds = get_ppsCmpds(g, page.ValueFont);
                                ppi = 0; ri = -1;
                            }
                            if (ppsCmpds != null && !MyPrinter.Table(0, g, page, margin, ppsCmpds, ref ppi, ref ri, ref y)) return false;
                        }
                        break;
                    // Three single-line settings; if one does not fit, the page ends and the same
                    // line is tried again on the next page.
                    case 5:
                    case 6:
                    case 7://定量方式
                        if (rptEdit.Compounds)
                        {
                            switch (item_no)
                            {
                                case 5: item = Txts.Compounds.RespStyle;
                                    value = Common.MethodUC.CompoundsUC.RetRespStyle(cmpds.RespStyle); break;
                                case 6: item = Txts.Compounds.AmtStyle;
                                    value = Common.MethodUC.CompoundsUC.RetAmtStyle(cmpds.AmtStyle); break;
                                case 7: item = Txts.Compounds.AmtUnit;
                                    value = cmpds.AmtUnit; break;
                            }
                            if (!MyPrinter.String(g, page, margin, ref y, item, value)) return false;
                        }
                        break;
                    // Loops over compounds with cmpdn and cmpdi as resume points, so a compound
                    // split across pages continues at the sub-item that did not fit. Sub-items 8
                    // and 9 print nothing.
                    case 8://拟合函数
                        if (rptEdit.ShowCalImage || rptEdit.CalibLevel || rptEdit.CalFucAttrib)
                            for (; cmpdn < cmpds.List.Count; cmpdn++)
                            {
                                Cmpd cmpd = cmpds.List[cmpdn];
                                while (cmpdi < 10)
                                {
                                    switch (cmpdi)
                                    {
                                        case 0:
                                            // The compound name line is printed only when levels
                                            // or attributes are printed without a calibration
                                            // image.
                                            if (!rptEdit.ShowCalImage && (rptEdit.CalibLevel || rptEdit.CalFucAttrib))
                                            {
                                                // The format appends the retention time, so PeakRT
                                                // 2.5 gives "name - [2.500 min]".
                                                item = Txts.Compounds.CmpdName; value = cmpd.name + cmpd.PeakRT.ToString(" - [0.000 min]");
                                                if (!MyPrinter.String(g, page, margin, ref y, item, value)) return false;
                                            }
                                            break;
                                        case 1:
                                            if (rptEdit.ShowCalImage)
                                            {
                                                if (!MyPrinter.FuncGraph(g, opt, rptEdit.CalImageSize, margin, ref y, method.Compounds, cmpd)) return false;
                                            }
                                            break;
                                        case 2:
                                            if (rptEdit.CalibLevel)
                                            {
                                                if (ppsCalibLevels == null)
                                                {
                                                    ppsCalibLevels = get_ppsCalibLevels(g, page.ValueFont, cmpd);
                                                    ppi = 0; ri = -1;
                                                }
                                                if (ppsCalibLevels != null && !MyPrinter.Table(0, g, page, margin, ppsCalibLevels, ref ppi, ref ri, ref y)) return false;
                                            }
                                            break;
                                        case 3:
                                            if (rptEdit.CalFucAttrib)
                                            {
                                                item = Txts.Compounds.CurveFit; value = Common.MethodUC.CompoundsUC.RetCurveFit(cmpd.func.curveFit);
                                                if (!MyPrinter.String(g, page, margin, ref y, item, value)) return false;
                                            }
                                            break;
                                        case 4:
                                            if (rptEdit.CalFucAttrib)
                                            {
                                                item = Txts.Compounds.OriStyle; value = Common.MethodUC.CompoundsUC.RetOriStyle(cmpd.func.original);
                                                if (!MyPrinter.String(g, page, margin, ref y, item, value)) return false;
                                            }
                                            break;
                                        case 5:
                                            if (rptEdit.CalFucAttrib)
                                            {
                                                item = Txts.Compounds.Equation; value = cmpd.func.GetEquationStr();
                                                if (!MyPrinter.String(g, page, margin, ref y, item, value)) return false;
                                            }
                                            break;
                                        case 6:
                                            if (rptEdit.CalFucAttrib)
                                            {
                                                item = Txts.Compounds.CorrFactor; value = cmpd.func.GetCorrFactorTxt();
                                                if (!MyPrinter.String(g, page, margin, ref y, item, value)) return false;
                                            }
                                            break;
                                        case 7:
                                            if (rptEdit.CalFucAttrib)
                                            {
                                                item = Txts.Compounds.Residuum;
                                                string func = MyPrinter.funcdis.LinkFunc(method.Compounds, cmpd);
                                                value = cmpd.func.GetResiduumTxt(func);
                                                if (!MyPrinter.String(g, page, margin, ref y, item, value)) return false;
                                            }
                                            break;
                                    }
                                    cmpdi++;
                                }
                                // After a compound finishes, the sub-item cursor and level table
                                // are reset so the next compound rebuilds its own levels.
                                cmpdi = 0;
                                ppsCalibLevels = null;
                            }
                        break;
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                    case 16:
                    case 17:
                    case 18://色谱计算、计算表格
                        // One settings line per section number; an empty item skips printing,
                        // which is how empty custom formulas and the blank entry are dropped.
                        if (rptEdit.Calculate)
                        {
                            switch (item_no)
                            {
                                // Example: width style 0 with Width0 50 gives "General, 50%", and
                                // EfficiencyStyle 0 prints formula 1, since styles are shown
                                // 1-based.
                                case 9: item = Txts.Calculate.Criterion + " (" + Common.MethodUC.Calculate.CriteriaValue(calcu.Criteria) + ")";
                                    value = Txts.ItgResult.Width + ": " +
                                        (calcu.WidthStyle != 0 ? Txts.Calculate.Tangent + ", " + calcu.Width1 + "%" : Txts.Calculate.General + ", " + calcu.Width0 + "%");
                                    value += "; " + Txts.ItgResult.Effciency + ": " + Txts.Calculate.Formula + (calcu.EfficiencyStyle + 1);
                                    value += "; " + Txts.ItgResult.Resolution + ": " + Txts.Calculate.Formula + (calcu.ResolutionStyle + 1);
                                    break;
                                case 10: item = Txts.Calculate.UncalibPeak;
                                    value = Txts.Calculate.UncalStyle + ": " + Common.MethodUC.CompoundsUC.RetRespStyle(calcu.UncalStyle);
                                    value += "; " + Txts.Calculate.UncalFactor + ": " + calcu.UncalFactor;
                                    break;
                                case 11: item = Txts.Calculate.UseAmtScale;
                                    if (calcu.UseAmtScale)
                                    {
                                        value = Txts.Calculate.AmtScaleF + ": " + calcu.AmtScaleF;
                                        value += "; " + Txts.Calculate.NewUnit + ": " + calcu.ScaleUnit;
                                    }
                                    else value = "×";
                                    break;
                                case 12:
                                    string custom1 = calcu.CusCalcus[0].Line;
                                    if (string.IsNullOrEmpty(custom1)) item = null;
                                    else
                                    {
                                        item = Txts.Calculate.Custom + "1";
                                        value = custom1;
                                    }
                                    break;
                                case 13:
                                    string custom2 = calcu.CusCalcus[1].Line;
                                    if (string.IsNullOrEmpty(custom2)) item = null;
                                    else
                                    {
                                        item = Txts.Calculate.Custom + "2";
                                        value = custom2;
                                    }
                                    break;
                                case 14:
                                    string custom3 = calcu.CusCalcus[2].Line;
                                    if (string.IsNullOrEmpty(custom3)) item = null;
                                    else
                                    {
                                        item = Txts.Calculate.Custom + "3";
                                        value = custom3;
                                    }
                                    break;
                                case 15:
                                    string custom4 = calcu.CusCalcus[3].Line;
                                    if (string.IsNullOrEmpty(custom4)) item = null;
                                    else
                                    {
                                        item = Txts.Calculate.Custom + "4";
                                        value = custom4;
                                    }
                                    break;
                                case 16: item = Txts.Calculate.Performance;
                                    value = Txts.Calculate.UnretainTime + ": " + calcu.UnretainT;
                                    value += "; " + Txts.Calculate.ColumnLength + ": " + calcu.ColumnL;
                                    break;
                                case 17: item = Txts.Calculate.ResultTable;
                                    value = calcu.HideInternal ? Txts.Calculate.HideInternal + "; " : "";
                                    value += calcu.ResultStyle == 0 ? Txts.Calculate.DetectPeaks :
                                        calcu.ResultStyle == 1 ? Txts.Calculate.CalibPeaks : Txts.Calculate.ByCompounds;
                                    break;
                                // Blank entry, skipped by the empty-item check below.
                                case 18: item = value = ""; break;
                            }
                            if (string.IsNullOrEmpty(item)) break;
                            if (!MyPrinter.String(g, page, margin, ref y, item, value)) return false;
                        }
                        break;
                    case 19://结果表格
                        if (rptEdit.Result)
                        {
                            if (ppsResult == null)
                            {
                                ppsResult = get_ppsResult(g, page.ValueFont);
                                ppi = 0; ri = -1;
                            }
                            if (ppsResult != null && !MyPrinter.Table(0, g, page, margin, ppsResult, ref ppi, ref ri, ref y)) return false;
                        }
                        break;
                    // The audit section prints the archive chain one archive at a time, reusing ri
                    // as the archive index so a page break resumes at the archive that did not
                    // fit.
                    case 20:
                        if (rptEdit.Audit)
                        {
                            if (archs == null)
                            {
                                archs = AuditInit(rptEdit);
                                ri = 0;
                            }
                            // No current archive means nothing to print, and the null check
                            // repeats on every later page.
                            if (archs == null) break;
                            for (; ri < archs.Count; ri++)
                                if (!archs[ri].Print(g, margin, ref y)) return false;
                        }
                        break;
                }
                item_no++;
            }
            return true;
        }
        /// <summary>
        /// Builds a one-row table of global integration settings. Heights, areas, drift and
        /// negative limits get the detector unit in their headers. Columns are packed left to right
        /// into parts no wider than the margin, and a new part starts when the next cell would not
        /// fit. Any column name not handled here throws.
        /// </summary>
        private List<PrintPart> get_ppsItgGlobal(Graphics g, Font font)
        {
            List<PrintPart> pps = new List<PrintPart>();
            List<gvColumnItem> Items = Gbl.gvRetPrintCI(gvItgGlobal);
            for (int i = 0; i < Items.Count; i++)
                switch (Items[i].clm_name)
                {
                    case "cigbMinHeight": Items[i].header = Txts.ItgResult.MinHeight + "\n[" + detector_unit + "]"; break;
                    case "cigbMinArea": Items[i].header = Txts.ItgResult.MinArea + "\n[" + detector_unit + ".s]"; break;
                    case "cigbDrift": Items[i].header = Txts.ItgResult.Drift + "\n[" + detector_unit + "/min]"; break;
                    case "cigbNegtive": Items[i].header = Txts.ItgResult.Negtive + "\n[" + detector_unit + "]"; break;
                }
            Integral integral = method.ItgResult.Integral;
            string[] headers = MyPrinter.RetHeaders(Items);
            PrintPart pp = new PrintPart();
            for (int i = 0; i < headers.Length; i++)
            {
                string value = null;
                float fValue = float.NaN;
                switch (Items[i].clm_name)
                {
                    case "cigbMinWidth": fValue = integral.MinWidth; break;
                    case "cigbMinHeight": fValue = integral.MinHeight; break;
                    case "cigbMinArea": fValue = integral.MinArea; break;
                    case "cigbLockTime": fValue = integral.LockTime; break;
                    case "cigbAutoWidth": fValue = integral.AutoWidthT; break;
                    case "cigbDrift": fValue = integral.Drift; break;
                    case "cigbNegtive": fValue = integral.Negtive; break;
                    case "cigbDeductBkgnd": value = integral.DeductBkgnd ? "√" : "×"; break;
                    default: throw new Exception("U20_Print.get_ppsItgGlobal");
                }
                if (value == null) value = float.IsNaN(fValue) ? "" : fValue.ToString(Items[i].format);
                PartClm cell = new PartClm(g, font, headers[i], Items[i].align, value);
                // An empty part always takes the cell, so a single over-wide column still prints.
                // Example: margin width 700, part at 650 and a cell of 80 starts a new part.
                if (pp.clms.Length < 1 || pp.Width + cell.width < margin.Width) pp.Append(g, font, cell);
                else
                {
                    pps.Add(pp);
                    pp = new PrintPart();
                    pp.Append(g, font, cell);
                }
            }
            if (pp.clms.Length > 0) pps.Add(pp);
            return pps;
        }
        /// <summary>
        /// One row per timed program entry. When the table is wider than the margin it is split
        /// into parts, and each later part repeats the first column so its rows stay identifiable.
        /// An empty program yields an empty list.
        /// </summary>
        private List<PrintPart> get_ppsItgTimeProg(Graphics g, Font font)
        {
            List<PrintPart> pps = new List<PrintPart>();
            List<ProgPara> progs = method.ItgResult.Integral.pps;
            if (progs.Count == 0) return pps;
            PartClm clm0 = null;

            List<gvColumnItem> Items = Gbl.gvRetPrintCI(gvItgTimeProg);
            for (int i = 0; i < Items.Count; i++)
                switch (Items[i].clm_name)
                {
                    case "citpMinHeight":
                        Items[i].header = Txts.ItgResult.MinHeight + "\n[" + detector_unit + "]";
                        break;
                    case "citpMinArea":
                        Items[i].header = Txts.ItgResult.MinArea + "\n[" + detector_unit + ".s]";
                        break;
                    case "citpDrift":
                        Items[i].header = Txts.ItgResult.Drift + "\n[" + detector_unit + "/min]";
                        break;
                    case "citpNegtive":
                        Items[i].header = Txts.ItgResult.Negtive + "\n[" + detector_unit + "]";
                        break;
                }
            string[] headers = MyPrinter.RetHeaders(Items);
            PrintPart pp = new PrintPart();
            for (int i = 0; i < headers.Length; i++)
            {
                string[] values = new string[progs.Count];
                for (int j = 0; j < values.Length; j++)
                {
                    ProgPara para = progs[j];
                    float fValue = float.NaN;
                    string value = null;
                    switch (Items[i].clm_name)
                    {
                        case "no": value = (j + 1).ToString(); break;
                        case "citpTimeA": fValue = para.TimeA; break;
                        case "citpTimeB": fValue = para.TimeB; break;
                        case "citpMinWidth": fValue = para.MinWidth; break;
                        case "citpMinHeight": fValue = para.MinHeight; break;
                        case "citpMinArea": fValue = para.MinArea; break;
                        case "citpDrift": fValue = para.Drift; break;
                        case "citpNegtive": fValue = para.Negtive; break;
                        case "citpLock": value = para.Lock ? "√" : ""; break;
                        case "citpHold": value = para.Hold ? "√" : ""; break;
                        case "citpTail": value = para.Tail ? "√" : ""; break;
                        default: throw new Exception("U20_Print.get_ppsItgTimeProg");
                    }
                    // Text values win; numeric values use the column's format, and NaN prints as
                    // blank.
                    values[j] = value == null ? (float.IsNaN(fValue) ? "" : fValue.ToString(Items[i].format)) : value;
                }
                PartClm clm = new PartClm(g, font, headers[i], Items[i].align, values);
                if (i == 0) clm0 = clm;
                // Fewer than two columns are always accepted, so a new part holding the repeated
                // first column still takes one more even if too wide.
                if (pp.clms.Length < 2 || pp.Width + clm.width < margin.Width) pp.Append(g, font, clm);
                else
                {
                    pps.Add(pp);
                    pp = new PrintPart();
                    pp.Append(g, font, clm0);
                    pp.Append(g, font, clm);
                }
            }
            if (pp.clms.Length > 0) pps.Add(pp);
            return pps;
        }
        /// <summary>
        /// One row per manual integration command, with the same splitting as the other tables; the
        /// result column prints the stored result text unchanged.
        /// </summary>
        private List<PrintPart> get_ppsItgManual(Graphics g, Font font)
        {
            List<PrintPart> pps = new List<PrintPart>();
            List<ManuCommand> mcs = method.ItgResult.Integral.mcs;
            if (mcs.Count == 0) return pps;
            PartClm clm0 = null;

            List<gvColumnItem> Items = Gbl.gvRetPrintCI(gvItgManual);
            string[] headers = MyPrinter.RetHeaders(Items);
            PrintPart pp = new PrintPart();
            for (int i = 0; i < headers.Length; i++)
            {
                string[] values = new string[mcs.Count];
                for (int j = 0; j < values.Length; j++)
                {
                    ManuCommand mc = mcs[j];
                    float time = float.NaN;
                    string result = null;
                    switch (Items[i].clm_name)
                    {
                        case "no": result = (j + 1).ToString(); break;
                        case "cimManuStyle": result = Common.MethodUC.ItgResultUC.ManuStyleStr(mc.style); break;
                        case "cimTimeA": time = mc.time1; break;
                        case "cimTimeB": time = mc.time2; break;
                        case "cimReturnV": result = mc.result; break;
                        default: throw new Exception("U20_Print.get_ppsItgManual");
                    }
                    values[j] = result == null ? (float.IsNaN(time) ? "" : time.ToString(Items[i].format)) : result;
                }
                PartClm clm = new PartClm(g, font, headers[i], Items[i].align, values);
                if (i == 0) clm0 = clm;
                if (pp.clms.Length < 2 || pp.Width + clm.width < margin.Width) pp.Append(g, font, clm);
                else
                {
                    pps.Add(pp);
                    pp = new PrintPart();
                    pp.Append(g, font, clm0);
                    pp.Append(g, font, clm);
                }
            }
            if (pp.clms.Length > 0) pps.Add(pp);
            return pps;
        }
        /// <summary>
        /// One row per compound, same splitting rule. Text columns assign their value and continue
        /// to the next compound, skipping the numeric formatting below; the level count is
        /// formatted like a number.
        /// </summary>
        private List<PrintPart> get_ppsCmpds(Graphics g, Font font)
        {
            List<PrintPart> pps = new List<PrintPart>();
            List<Cmpd> cmpds = method.Compounds.D.List;
            if (cmpds.Count == 0) return pps;
            PartClm clm0 = null;

            List<gvColumnItem> Items = Gbl.gvRetPrintCI(gvCmpds);
            string[] headers = MyPrinter.RetHeaders(Items);
            PrintPart pp = new PrintPart();
            for (int i = 0; i < headers.Length; i++)
            {
                string[] values = new string[cmpds.Count];
                gvColumnItem c = Items[i];
                for (int j = 0; j < values.Length; j++)
                {
                    Cmpd cmpd = cmpds[j];
                    float fValue = float.NaN;
                    switch (c.clm_name)
                    {
                        case "no": values[j] = (j + 1).ToString(); continue;
                        case "ccpdCmpdName": values[j] = cmpd.name; continue;
                        case "ccpdRetainT": fValue = cmpd.PeakRT; break;
                        case "ccpdTimeWidth": fValue = cmpd.timeWidth; break;
                        case "ccpdInternal": values[j] = cmpd.istd != null ? cmpd.istd.name : ""; continue;
                        case "ccpdInternalAmt": fValue = cmpd.istdAmount; break;
                        case "ccpdFreeFractor": values[j] = cmpd.cusFactors; continue;
                        case "ccpdRecsNum": fValue = cmpd.levels.Count; break;
                        default: throw new Exception("U20_Print.get_ppsCmpds");
                    }
                    values[j] = float.IsNaN(fValue) ? "" : fValue.ToString(Items[i].format);
                }
                PartClm clm = new PartClm(g, font, headers[i], Items[i].align, values);
                if (i == 0) clm0 = clm;
                if (pp.clms.Length < 2 || pp.Width + clm.width < margin.Width) pp.Append(g, font, clm);
                else
                {
                    pps.Add(pp);
                    pp = new PrintPart();
                    pp.Append(g, font, clm0);
                    pp.Append(g, font, clm);
                }
            }
            if (pp.clms.Length > 0) pps.Add(pp);
            return pps;
        }
        /// <summary>
        /// One row per calibration level of the given compound; the first header is replaced with
        /// the calibration level caption, and "used" prints a check mark.
        /// </summary>
        private List<PrintPart> get_ppsCalibLevels(Graphics g, Font font, Cmpd cmpd)
        {
            List<PrintPart> pps = new List<PrintPart>();
            if (cmpd.levels.Count == 0) return pps;
            PartClm clm0 = null;

            List<gvColumnItem> Items = Gbl.gvRetPrintCI(gvCalibLevels);
            Items[0].header = Txts.Compounds.CalibLevel;
            string[] headers = MyPrinter.RetHeaders(Items);
            PrintPart pp = new PrintPart();
            for (int i = 0; i < headers.Length; i++)
            {
                string[] values = new string[cmpd.levels.Count];
                gvColumnItem c = Items[i];
                for (int j = 0; j < values.Length; j++)
                {
                    U2000.calibrate.Level level = cmpd.levels[j];
                    float fValue = float.NaN;
                    switch (c.clm_name)
                    {
                        case "no": values[j] = (j + 1).ToString(); continue;
                        case "cclResponse": fValue = level.Response; break;
                        case "cclAmount": fValue = level.Amount; break;
                        case "cclUse": values[j] = level.used ? "√" : ""; continue;
                        default: throw new Exception("U20_Print.get_ppsCalibLevels");
                    }
                    values[j] = float.IsNaN(fValue) ? "" : fValue.ToString(Items[i].format);
                }
                PartClm clm = new PartClm(g, font, headers[i], Items[i].align, values);
                if (i == 0) clm0 = clm;
                if (pp.clms.Length < 2 || pp.Width + clm.width < margin.Width) pp.Append(g, font, clm);
                else
                {
                    pps.Add(pp);
                    pp = new PrintPart();
                    pp.Append(g, font, clm0);
                    pp.Append(g, font, clm);
                }
            }
            if (pp.clms.Length > 0) pps.Add(pp);
            return pps;
        }
        /// <summary>
        /// Builds the result table from the method's visible result columns, cloned so header
        /// changes stay out of the method. Rows are the result peaks, then the groups, then one
        /// total row.
        /// </summary>
        private List<PrintPart> get_ppsResult(Graphics g, Font font)
        {
            List<PrintPart> pps = new List<PrintPart>();
            if (RltPeaks.Count == 0) return pps;
            PartClm clm0 = null;

            List<gvColumnItem> Items = new List<gvColumnItem>();
            List<gvColumnItem> ClmItms = method.ItgResult.Result;
            List<CusCalcu> cus = method.Calculate.D.CusCalcus;
            for (int i = 0; i < ClmItms.Count; i++)
            {
                if (!ClmItms[i].visible) continue;
                var t = ClmItms[i].Clone();
                Items.Add(t);
                t.LinkColumn(gvResult);
                // Alignment and header text come from the matching gvResult column.
                t.align = Gbl.conv(t.clm.DefaultCellStyle.Alignment);
                t.header = t.clm.HeaderText;
                if (t.clm_name.StartsWith("clmCustom"))
                {
                    // Custom columns are numbered from 1, so "clmCustom2" takes its header from
                    // the second custom calculation.
                    int idx = int.Parse(t.clm_name.Replace("clmCustom", ""));
                    t.header = cus[idx - 1].header;
                }
                switch (t.clm_name)
                {
                    case "clmArea": t.header = Txts.ItgResult.Area + "\n[" + detector_unit + ".s]"; break;
                    case "clmHeight": t.header = Txts.ItgResult.Height + "\n[" + detector_unit + "]"; break;
                    case "clmAmount": t.header = Txts.ItgResult.Amount + "\n[" + AmountUnit + "]"; break;
                }
            }
            if (Items.Count == 0) return pps;
            // A numbering column as wide as the grid's row headers is put first, so it is the
            // column repeated in every part.
            var no = new gvColumnItem();
            no.clm_name = "no";
            no.width = gvResult.RowHeadersWidth;
            Items.Insert(0, no);

            var rps = RltPeaks.ToArray();
            string[] headers = MyPrinter.RetHeaders(Items);

            PrintPart pp = new PrintPart();
            for (int i = 0; i < headers.Length; i++)
            {
                string[] values = new string[RltPeaks.Count + analyse.groups.Count + 1];
                var it = Items[i];
                if (it.clm_name == "no")
                {
                    // Group rows stay blank in this column and the last row is labelled as the
                    // total.
                    for (int j = 0; j < RltPeaks.Count; j++) values[j] = (j + 1).ToString();
                    values[values.Length - 1] = Txts.ItgResult.Total;
                }
                else
                {
                    for (int j = 0; j < values.Length; j++)
                    {
                        if (j < RltPeaks.Count)
                        {
                            var pk = RltPeaks[j] as Peak;
                            // Sets each peak's 1-based row index before its values are fetched.
                            pk.rindex = j + 1;
                            object result = Common.MethodUC.ItgResultUC.pk_result(pk, false, it.clm_name, it.header);
                            if (result is float && !float.IsNaN((float)result)) values[j] = ((float)result).ToString(it.format);
                            if (result is string) values[j] = result as string;
                        }
                        else if (j < RltPeaks.Count + analyse.groups.Count)
                            switch (it.clm_name)
                            {
                                case "clmCmpdName":
                                case "clmHeight":
                                case "clmHeightPer":
                                case "clmArea":
                                case "clmAreaPer":
                                case "clmAmount":
                                case "clmAmountPer":
                                    var gp = analyse.groups[j - RltPeaks.Count];
                                    object result = Common.MethodUC.ItgResultUC.gp_result(gp, false, it.clm_name, rps);
                                    if (result is float && !float.IsNaN((float)result)) values[j] = ((float)result).ToString(it.format);
                                    if (result is string) values[j] = result as string;
                                    break;
                                default: break;
                            }
                        else switch (it.clm_name)
                            {
                                case "clmCmpdName":
                                case "clmRetainTime":
                                case "clmWidth":
                                case "clmHalfW":
                                case "clmS_N":
                                    break;
                                default:
                                    float sum = 0;
                                    for (int k = 0; k < RltPeaks.Count; k++)
                                    {
                                        var pk = RltPeaks[k] as Peak;
                                        object result = Common.MethodUC.ItgResultUC.pk_result(pk, false, it.clm_name, it.header);
                                        if (!(result is float)) continue;
                                        float v = (float)result;
                                        if (float.IsNaN(v) || float.IsInfinity(v)) continue;
                                        sum += v;
                                    }
                                    if (sum != 0) values[j] = sum.ToString(it.format); break;
                            }
                    }
                }
                PartClm clm = new PartClm(g, font, headers[i], Items[i].align, values);
                if (i == 0) clm0 = clm;
                if (pp.clms.Length < 2 || pp.Width + clm.width < margin.Width) pp.Append(g, font, clm);
                else
                {
                    pps.Add(pp);
                    pp = new PrintPart();
                    pp.Append(g, font, clm0);
                    pp.Append(g, font, clm);
                }
            }
            if (pp.clms.Length > 0) pps.Add(pp);
            return pps;
        }
        /// <summary>
        /// Follows the chain from the current archive to each parent, matching pname against
        /// archive names and taking the first match. The list runs from the current archive back to
        /// the oldest ancestor and ends when no parent is found. Each archive is prepared for
        /// printing.
        /// </summary>
        private List<Archive> AuditInit(ReportEdit rptEdit)
        {
            Archive arch = CurArchive;
            if (arch == null) return null;
            List<Archive> archs = new List<Archive>();
            while (arch != null)
            {
                archs.Add(arch);
                Archive p = null;
                for (int i = 0; i < archives.Count; i++)
                    if (archives[i].name == arch.pname)
                    {
                        p = archives[i];
                        break;
                    }
                arch = p;
            }
            for (int i = 0; i < archs.Count; i++)
                archs[i].Init(rptEdit);
            return archs;
        }
        #endregion

        #region CalcuMake
        /// <summary>
        /// Write permission decided by CheckAccessRights; it is reset to true before each load.
        /// </summary>
        public bool rWrite { get; private set; }
        public string U2000_make { get; private set; }//制作校验信息
        /// <summary>
        /// Index into archives, -1 when none is selected.
        /// </summary>
        public int idxCurArch;
        /// <summary>
        /// Null whenever the index is out of range, including -1.
        /// </summary>
        public Archive CurArchive
        {
            get
            {
                return ((0 <= idxCurArch) && (idxCurArch < archives.Count)) ? archives[idxCurArch] : null;
            }
        }
        /// <summary>
        /// True when experiment information is present; the cdf, dat and txt branches of Load never
        /// set it, so imported runs count as external.
        /// </summary>
        public bool IsMy
        {
            get
            {
                return !string.IsNullOrEmpty(U2000_expinfo);
            }
        }
        /// <summary>
        /// External runs are never reported as modified. For own runs, any change to what w_fixed
        /// writes alters the freshly computed check string.
        /// </summary>
        public bool Modified
        {
            get
            {
                if (!IsMy) return false;
                return U2000_make != CalcuMake();
            }
        }
        /// <summary>
        /// Keeps the first check string; later calls do nothing while one is stored.
        /// </summary>
        public void SetMake()
        {
            if (string.IsNullOrEmpty(U2000_make)) U2000_make = CalcuMake();
        }
        /// <summary>
        /// Serializes the fixed part with w_fixed into memory, hashes it with MD5 and passes the
        /// hash through gbl.ETRetMake. Without a key the result is "", so backup verify compares an
        /// empty string.
        /// </summary>
        private string CalcuMake()
        {
            if (!gbl.HasDog) return "";
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            try
            {
                w_fixed(bw);
                string m = en_try.md5.Encrypt(ms.ToArray(), true);
                return gbl.ETRetMake(m);
            }
            finally
            {
                if (bw != null) bw.Close();
                if (ms != null) ms.Close();
            }
        }
        #endregion

        #region Load/Save/SimpleLoad
        public string backup_info;
        public Form fmSave;
        /// <summary>
        /// Loads for server use: the given user acts as login and report assistant, and Read stops
        /// after the backup fields, so archives and method stay as they are. Returns null on
        /// success or the exception message.
        /// </summary>
        public string ServerLoad(Common.UserMgr.User admin, string file)
        {
            try
            {
                this.login = admin;
                rptAssist = admin;
                rWrite = true;
                U2000_make = "";
                idxCurArch = -1;

                FileStream fs = null;
                BinaryReader br = null;
                try
                {
                    fs = new FileStream(file, FileMode.Open);
                    br = new BinaryReader(fs);
                    Read(br, true);
                }
                finally
                {
                    if (br != null) br.Close();
                    if (fs != null) fs.Close();
                }
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// Reads the whole file as raw bytes; returns null on success or the exception message,
        /// with bytes left null on failure.
        /// </summary>
        public static string ServerLoad(string file, out byte[] bytes)
        {
            FileStream fs = null;
            BinaryReader br = null;
            bytes = null;
            try
            {
                fs = new FileStream(file, FileMode.Open);
                br = new BinaryReader(fs);
                fs.Seek(0, SeekOrigin.Begin);
                bytes = br.ReadBytes((int)fs.Length);

                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
            finally
            {
                if (br != null) br.Close();
                if (fs != null) fs.Close();
            }
        }
        /// <summary>
        /// Loads a run by extension and finally builds the experiment and instrument images.
        /// fullname is assigned inside the existence test, so it changes even when false is
        /// returned. An unrecognized extension reads nothing yet still returns true. Errors show a
        /// message and return false.
        /// </summary>
        public bool Load(Common.UserMgr.User login, Common.UserMgr.User rptAssist, string file)
        {
            if (!File.Exists(fullname = file)) return false;
            get_names();
            this.login = login;
            this.rptAssist = rptAssist;
            rWrite = true;
            U2000_make = "";
            idxCurArch = -1;
            try
            {
                var extl = ext.ToLower();
                if (extl == ".u20")
                {
                    FileStream fs = null;
                    BinaryReader br = null;
                    try
                    {
                        fs = new FileStream(file, FileMode.Open);
                        br = new BinaryReader(fs);
                        Read(br, false);
                    }
                    finally
                    {
                        if (br != null) br.Close();
                        if (fs != null) fs.Close();
                    }
                }
                else if (extl == ".cdf")
                {
                    var cdf = new cdf();
                    if (!cdf.Load(file, false))
                        return false;
                    experiment_title = cdf.experiment_title;
                    separation_experiment_type = cdf.separation_experiment_type;
                    sample_injection_volume = cdf.sample_injection_volume;
                    detector_name = cdf.detector_name;
                    detector_unit = cdf.detector_unit;
                    detection_method_name = cdf.detection_method_name;
                    detection_method_comments = cdf.detection_method_comments;
                    injection_date_time_stamp = cdf.injection_date_time_stamp;
                    retention_unit = cdf.retention_unit;
                    operator_name = cdf.operator_name;
                    ordinate_values = cdf.ordinate_values;
                    actual_delay_time = cdf.actual_delay_time;
                    method.ItgResult.Integral.SampleAmount = cdf.sample_amount;
                    // The run length is treated as minutes unless the unit starts with "sec". Any
                    // other non-empty unit is rewritten to "seconds" after the length is
                    // converted. Example: length 30 in minutes gives 1800 s, and 18000 values give
                    // a rate of 10 per second.
                    bool isMIN = true;
                    if (!string.IsNullOrEmpty(retention_unit))
                    {
                        var str = retention_unit.Trim().ToLower();
                        if (str.StartsWith("sec")) isMIN = false;
                        else retention_unit = "seconds";
                    }
                    float last = cdf.actual_run_time_length;
                    if (isMIN) last *= 60;
                    analyse.argu.freq = ordinate_values.Count / last;
                    // A zero or negative rate is rejected here, before it can be used in any
                    // division by the rate.
                    if (analyse.argu.freq <= 0) throw new Exception(U2000.txts.U2000.NoConfirmFreq);
                    //检查单位
                    float mul = 1;
                    if (!string.IsNullOrEmpty(detector_unit))
                    {
                        var str = detector_unit.Trim().ToLower();
                        // AU values are scaled by 1000 and relabelled mAu, so 0.0125 becomes 12.5.
                        if (str == "au") { mul = 1000; detector_unit = "mAu"; }
                    }
                    if (mul != 1)
                        for (int i = 0; i < ordinate_values.Count; i++)
                            ordinate_values[i] *= mul;
                }
                else if (extl == ".dat")
                {
                    // Runs with fewer than 10 samples are refused. The rate is the shared static
                    // N2000DatFreq, since the data carries none, and the unit is fixed to mV.
                    if (!gbl.Load(rs_n2k, file)) return false;
                    if (ordinate_values.Count < 10) return false;
                    analyse.argu.freq = N2000DatFreq;
                    detector_unit = "mV";
                }
                else if (extl == ".txt")
                {
                    // Tab-separated time and value pairs; lines with fewer than two fields or
                    // unparsable numbers are skipped. The first accepted time is the start and the
                    // last the end, in minutes. Example: times 0 to 10 with 6001 values give 600 s
                    // and a rate of about 10.0017 per second.
                    StreamReader sr = new StreamReader(file);
                    try
                    {
                        float min = -1, max = -1;
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            var items = line.Split(new char[] { '\t' });
                            if (items.Length < 2) continue;
                            float t, v;
                            if (!float.TryParse(items[0], out t) || !float.TryParse(items[1], out v)) continue;
                            if (min < 0) min = t;
                            max = t;
                            ordinate_values.Add(v);
                        }
                        float time = (max - min) * 60;
                        analyse.argu.freq = ordinate_values.Count / time;
                        detector_unit = "mAu";
                    }
                    finally
                    {
                        if (sr != null) sr.Close();
                    }
                }

                // Must run after reading, for every format: the images are built from the printers
                // InitEiIc creates.
                InitEiIc();
                CreateEiIcImages();
                return true;
            }
            catch (Exception e)
            {
                // An exception whose message is "NoMessageBox" fails without a dialog.
                if (e.Message != "NoMessageBox")
                    gbl.MsgE(Txts.Common.Load + ": " + fName, e.Message);
                return false;
            }
        }
        /// <summary>
        /// Recreates both printers from the stored strings; it must precede CreateEiIcImages and
        /// InitContent.
        /// </summary>
        public void InitEiIc()//刷新InsConfig中的数值变化
        {
            eiPrint = new ExpInfoPrint(U2000_expinfo);
            icInfo = new IcInfo(U2000_insconfig);
        }
        /// <summary>
        /// Derives folder, file name, bare name and extension from fullname; Save and the download
        /// path rely on these.
        /// </summary>
        private void get_names()
        {
            path = Path.GetDirectoryName(fullname);
            fName = Path.GetFileName(fullname);
            name = Path.GetFileNameWithoutExtension(fullname);
            ext = Path.GetExtension(fullname);
        }
        /// <summary>
        /// Sampling rate applied to every dat file; static, so a change affects all later loads.
        /// </summary>
        public static float N2000DatFreq = 10;
        /// <summary>
        /// Each record is 8 bytes: a 32-bit integer divided by 1000, so 12345 becomes 12.345,
        /// followed by 4 skipped bytes. Existing values are cleared first.
        /// </summary>
        private void rs_n2k(BinaryReader br)
        {
            ordinate_values.Clear();
            Stream stream = br.BaseStream;
            while (stream.Position < stream.Length)
            {
                ordinate_values.Add(br.ReadInt32() / 1000f);
                stream.Seek(4, SeekOrigin.Current);
            }
        }

        public byte[] SaveBytes { get; private set; }
        /// <summary>
        /// Always saves as name.u20 in the run's folder. The record is serialized to memory first,
        /// so an exception during Write leaves the file on disk untouched. fullname and the derived
        /// names are updated before the file is opened. SaveBytes keeps exactly the bytes written.
        /// </summary>
        public bool Save()
        {
            string path = this.path;
            // A separator is added only to a non-empty folder; an empty folder gives a bare file
            // name.
            if (!string.IsNullOrEmpty(path) && !path.EndsWith("\\")) path += "\\";
            string file = path + name + ".u20";

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            try
            {
                Write(bw);
                fullname = file;
                get_names();
                FileInfo fi = new FileInfo(file);
                if (!fi.Directory.Exists) fi.Directory.Create();
                FileStream fs = fi.Open(FileMode.Create);
                BinaryWriter _bw = new BinaryWriter(fs);
                try
                {
                    _bw.Write(SaveBytes = ms.ToArray());
                    return true;
                }
                finally
                {
                    _bw.Close(); fs.Close();
                }
            }
            catch (Exception e)
            {
                gbl.MsgE(Txts.Common.Save + ": " + Path.GetFileName(file), e.Message);
                return false;
            }
            finally
            {
                if (bw != null) bw.Close();
                if (ms != null) ms.Close();
            }
        }
        /// <summary>
        /// Exports the signal and header fields into the cdf fields the importer reads. With rate
        /// 10 per second the interval is 0.1 and 18000 samples give a run length of 1800. cdf.Save
        /// may change the file name through ref. Errors show a message and return false.
        /// </summary>
        public bool ExportCDF()
        {
            string path = this.path;
            if (!string.IsNullOrEmpty(path) && !path.EndsWith("\\")) path += "\\";
            string file = path + name + ".cdf";

            try
            {
                var cdf = new cdf();
                cdf.experiment_title = experiment_title;
                cdf.separation_experiment_type = separation_experiment_type;
                cdf.sample_injection_volume = sample_injection_volume;
                cdf.detector_name = detector_name;
                cdf.detector_unit = detector_unit;
                cdf.detection_method_name = detection_method_name;
                cdf.detection_method_comments = detection_method_comments;
                cdf.injection_date_time_stamp = injection_date_time_stamp;
                cdf.retention_unit = retention_unit;
                cdf.operator_name = operator_name;
                cdf.ordinate_values = ordinate_values;
                cdf.actual_delay_time = actual_delay_time;
                cdf.sample_amount = method.ItgResult.Integral.SampleAmount;
                cdf.actual_sampling_interval = 1 / analyse.argu.freq;
                cdf.actual_run_time_length = ordinate_values.Count * cdf.actual_sampling_interval;
                return cdf.Save(ref file);
            }
            catch (Exception e)
            {
                gbl.MsgE(Txts.OffMain.Export, name + ".cdf\n" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// The leading integer selects the layout, and only 0 is handled; any other value leaves
        /// everything after it unread. The order must match Write exactly. With server set, reading
        /// stops after the backup fields.
        /// </summary>
        public void Read(BinaryReader br, bool server)
        {
            int size = br.ReadInt32();//根据size，进行多版本兼容
            switch (size)
            {
                case 0:
                    U2000_currents.Clear();
                    int count = br.ReadInt32();
                    for (int i = 0; i < count; i++)
                        U2000_currents.Add(br.ReadString());
                    U2000_current.Read(br);
                    // Snapshot of the owner as read; refresh_U2000_currents compares against it to
                    // detect an ownership change before saving.
                    U2000_current_str = U2000_current.ToString();
                    // Also runs the access check, which can throw before the rest of the record is
                    // read.
                    r_fixed(br);
                    U2000_make = br.ReadString();
                    BackupTarget = br.ReadString();
                    BackupFolder = br.ReadString();
                    BackupName = br.ReadString();

                    if (server) return;

                    idxCurArch = -1;
                    archives.Clear();
                    int rpts = br.ReadInt32();
                    for (int i = 0; i < rpts; i++)
                    {
                        var arch = new Archive();
                        arch.Read(br);
                        archives.Add(arch);
                        // Among archives whose text matches the login, the one with the greatest
                        // name by string comparison becomes current; names "A-01", "A-03", "A-02"
                        // select "A-03".
                        if (login.Text == arch.text)
                            if (idxCurArch == -1 || arch.name.CompareTo(archives[idxCurArch].name) > 0) idxCurArch = i;//指向最新档
                    }
                    if (idxCurArch == -1 && archives.Count != 0) idxCurArch = archives.Count - 1;//没指向，则指向最后一档
                    if (idxCurArch < 0) return;//当前档为空，则保留当前方法
                    // The run's method is taken from the chosen archive, replacing the one in
                    // memory.
                    method.From(archives[idxCurArch].method);
                    break;
            }
        }
        /// <summary>
        /// Writes layout tag 0, the ownership history, owner, fixed part, check string, backup
        /// fields and archives, in the order Read expects. Backup fields must not be null, since
        /// BinaryWriter rejects null strings.
        /// </summary>
        public void Write(BinaryWriter bw)
        {
            bw.Write(0);
            // Appends a history entry first when the owner changed since reading, so the written
            // count includes it.
            refresh_U2000_currents();
            bw.Write(U2000_currents.Count);
            foreach (var cur in U2000_currents) bw.Write(cur);
            U2000_current.Write(bw);
            w_fixed(bw);
            bw.Write(U2000_make);
            bw.Write(BackupTarget);
            bw.Write(BackupFolder);
            bw.Write(BackupName);

            bw.Write(archives.Count);
            for (int i = 0; i < archives.Count; i++)
                archives[i].Write(bw);
        }
        /// <summary>
        /// The sample owner is read and rights are checked before anything else, so a refused file
        /// throws and leaves the remaining fields as they were. Background and auxiliary curves are
        /// replaced, not merged.
        /// </summary>
        private void r_fixed(BinaryReader br)
        {
            U2000_sample.Read(br);
            CheckAccessRights();
            U2000_expinfo = br.ReadString();
            U2000_insconfig = br.ReadString();
            experiment_title = br.ReadString();
            separation_experiment_type = br.ReadString();
            sample_injection_volume = br.ReadSingle();
            detector_name = br.ReadString();
            detector_unit = br.ReadString();
            detection_method_name = br.ReadString();
            detection_method_comments = br.ReadString();
            injection_date_time_stamp = br.ReadString();
            retention_unit = br.ReadString();
            operator_name = br.ReadString();
            actual_delay_time = br.ReadSingle();
            analyse.argu.freq = br.ReadSingle();
            background = null;
            if (br.ReadBoolean())
            {
                background = new Background();
                background.Read(br);
            }
            ordinate_values.Clear();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
                ordinate_values.Add(br.ReadSingle());
            scAuxis.Clear();
            count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var tmp = new ShowCurve(false);
                tmp.Read(br);
                scAuxis.Add(tmp);
            }
        }
        /// <summary>
        /// Shared by Write and CalcuMake. Adding, removing or reordering fields changes the check
        /// string of every existing file, and all own runs would then report as modified. Only
        /// Valid auxiliary curves are counted and written, so the count matches what follows.
        /// </summary>
        private void w_fixed(BinaryWriter bw)
        {
            U2000_sample.Write(bw);//for access rights
            bw.Write(U2000_expinfo);
            bw.Write(U2000_insconfig);
            bw.Write(experiment_title);
            bw.Write(separation_experiment_type);
            bw.Write(sample_injection_volume);
            bw.Write(detector_name);
            bw.Write(detector_unit);
            bw.Write(detection_method_name);
            bw.Write(detection_method_comments);
            bw.Write(injection_date_time_stamp);
            bw.Write(retention_unit);
            bw.Write(operator_name);
            bw.Write(actual_delay_time);
            bw.Write(analyse.argu.freq);
            bw.Write(background != null);
            if (background != null) background.Write(bw);
            bw.Write(ordinate_values.Count);
            for (int i = 0; i < ordinate_values.Count; i++)
                bw.Write(ordinate_values[i]);
            int count = 0;
            for (int i = 0; i < scAuxis.Count; i++)
                if (scAuxis[i].Valid) count++;
            bw.Write(count);
            for (int i = 0; i < scAuxis.Count; i++)
                if (scAuxis[i].Valid) scAuxis[i].Write(bw);
        }
        /// <summary>
        /// Compares the login's rank with the owner's rank and throws with a message naming the
        /// current user when access is refused. Rank -1 logins are unrestricted. Rank -2 logins are
        /// refused rank -1 owners and other rank -2 owners, and can only write higher-ranked runs
        /// they own. Rank 0 logins open only rank 0 runs. Positive logins are refused negative
        /// owners and, unless their Owner has rank -1, runs under another Owner. Ranks below -2
        /// throw.
        /// </summary>
        public void CheckAccessRights()
        {
            var cur = Current;
            // rWrite starts true and is only narrowed, so a run whose owner rank is 0 stays
            // writable for any login allowed to open it.
            rWrite = true;
            var str = "\n\n" + Txts.OffMain.CurrentUser;
            str += "\n    " + Txts.OffMain.UserItem + U2000_current.ToString();
            str += "\n    " + Txts.OffMain.Locate + cur.ToString();
            if (login.rank == -1)
            {

            }
            else if (login.rank == -2)
            {
                if (cur.rank == -1 || (cur.rank == -2 && login.name != cur.name))
                    throw new Exception(Txts.OnMain.NoRight + str);
                if (cur.rank > 0) rWrite = cur.Owner.name == login.name;
            }
            else if (login.rank == 0)
            {
                if (cur.rank != 0) throw new Exception(Txts.OnMain.nrGuest);
            }
            else if (login.rank > 0)
            {
                if (cur.rank == -1 || cur.rank == -2) throw new Exception(Txts.OnMain.NoRight + str);
                if (cur.rank > 0)
                {
                    if (login.Owner.rank != -1 && login.Owner != cur.Owner)
                        throw new Exception(Txts.OnMain.nrUserNom + str);
                    // Example: a rank 2 login opening a rank 3 run may read it but not write it;
                    // rank 3 or higher may write it.
                    rWrite = login.rank >= cur.rank;
                }
            }
            else throw new Exception("未知登录级别");
        }
        /// <summary>
        /// Owner taken from the current owner, else from the sample owner, else a placeholder with
        /// rank -1. That placeholder can only be opened by a rank -1 login, since every other
        /// branch of CheckAccessRights rejects it.
        /// </summary>
        public Common.UserMgr.User Current
        {
            get
            {
                Common.UserMgr.User u = U2000_current.Ret;
                if (u != null) return u;
                u = U2000_sample.Ret;
                if (u != null) return u;
                u = new Common.UserMgr.User();
                u.rank = -1;
                return u;
            }
        }
        /// <summary>
        /// Owner text as read from the file or last recorded in the history.
        /// </summary>
        private string U2000_current_str;
        /// <summary>
        /// When the owner text differs from what was read and a login exists, appends "login|date
        /// time|owner" to the history list.
        /// </summary>
        private void refresh_U2000_currents()
        {
            var str = U2000_current.ToString();
            if (str == U2000_current_str || login == null) return;
            var item = login.UI.ToString();
            DateTime dt = DateTime.Now;
            item += "|" + dt.ToLongDateString() + " " + dt.ToLongTimeString();
            item += "|" + str;
            U2000_currents.Add(item);
            U2000_current_str = str;
        }
        #endregion

        #region Refresh IcTables
        public Bitmap EiImage { get; set; }
        public Bitmap IcImage { get; set; }
        /// <summary>
        /// Returns the first table of the given style, looking only at the four chartable styles;
        /// any other style gives null. CreateEiIcImages appends tables, so the first match is the
        /// earliest added.
        /// </summary>
        public IcTable RetGraphIcTable1(AuxStyle style)
        {
            foreach (var ic in IcTables)
                switch (ic.Style)
                {
                    case AuxStyle.icGradient:
                    case AuxStyle.icFlowRate:
                    case AuxStyle.icProgTemp:
                    case AuxStyle.icProgWave:
                        if (ic.Style == style) return ic;
                        break;
                }
            return null;
        }
        /// <summary>
        /// Uses the scaled unit when amount scaling is on, otherwise the compound amount unit; an
        /// empty unit prints as "-".
        /// </summary>
        public string AmountUnit
        {
            get
            {
                string u = method.Calculate.D.UseAmtScale ? method.Calculate.D.ScaleUnit : method.Compounds.D.AmtUnit;
                return string.IsNullOrEmpty(u) ? "-" : u;
            }
        }
        /// <summary>
        /// External runs get the external caption followed by ".", own modified runs get "-?-.",
        /// and own unmodified runs get nothing.
        /// </summary>
        public string PrefixName
        {
            get
            {
                string p = IsMy ? (Modified ? "-?-" : null) : Txts.Common.External;
                // A null p concatenates as empty, so an unmodified own run yields "".
                return p + (p != null ? "." : "");
            }
        }
        #endregion

        #region manu_names
        /// <summary>
        /// Manual peak names with times; ParasFromMethod replaces the list with the method's own.
        /// </summary>
        public List<U2000.data.ManuName> manu_names = new List<U2000.data.ManuName>();
        #endregion

        public Color SiglColor = Color.Black;
        public Color MultiColor = Color.Green;
        /// <summary>
        /// Empty by default, not null, so Write can always serialize them.
        /// </summary>
        public string BackupTarget = "", BackupFolder = "", BackupName = "";
        #region file
        /// <summary>
        /// Defaults for a new run; every string must stay non-null because w_fixed writes them
        /// unconditionally.
        /// </summary>
        public string experiment_title = "Sample";
        public string separation_experiment_type = "HPLC/GC";
        public float sample_injection_volume = 10.0f;
        public string detector_name = "UV detecter";
        public string detection_method_name = "(Default).mtd";
        public string detection_method_comments = "254 nm";
        public string injection_date_time_stamp = "20021024101010-0001";
        public string retention_unit = "seconds";
        public string operator_name = "Administrator";
        public float actual_delay_time = 0.0f;
        public string U2000_expinfo = "";
        public string U2000_insconfig = "";
        /// <summary>
        /// Archived report versions; Read replaces them and picks the current one.
        /// </summary>
        public List<Archive> archives = new List<Archive>();
        public UserItem U2000_sample = new UserItem();
        public UserItem U2000_current = new UserItem();
        /// <summary>
        /// Ownership history strings, written and read as a counted list.
        /// </summary>
        public List<string> U2000_currents = new List<string>();

        public List<IcTable> IcTables = new List<IcTable>();
        #endregion
        public Method method = new Method();
        /// <summary>
        /// Copy of the view last drawn for the current run.
        /// </summary>
        public DisLg TempToSave = new DisLg(false);

        /// <summary>
        /// The analysis engine is created here, since drawing, printing and loading all use
        /// analyse.
        /// </summary>
        public U20()
        {
            U2000_make = "";
            analyse = new Analyse();
        }
        /// <summary>
        /// Requires InitEiIc first. The instrument tables are appended, never cleared here.
        /// </summary>
        public void CreateEiIcImages()
        {
            EiImage = eiPrint.CreateEiImage(method.ReportEdit);
            IcImage = icInfo.CreateIcImage(method.GraphOpt, method.ReportEdit);
            IcTables.AddRange(icInfo.IcTables);
        }
        /// <summary>
        /// Turns off background deduction in the analysis parameters before re-running the base
        /// analysis, so the smoothed curve is computed from the raw signal.
        /// </summary>
        public void OriSmooth(bool init)
        {
            analyse.Integral.DeductBkgnd = false;
            base.analysis(init, true, true);
        }
        /// <summary>
        /// Points the analysis, compound, calculation and manual name settings at the method's
        /// objects, so later analysis uses the method loaded from the archive.
        /// </summary>
        public override void ParasFromMethod()
        {
            analyse.Integral = method.ItgResult.Integral;
            cmpds = method.Compounds.D;
            calcu = method.Calculate.D;
            manu_names = method.ItgResult.ManuNames;
        }
        /// <summary>
        /// After the base step, peaks matched to a compound take its name. Each other peak takes
        /// the nearest manual name within half a minute. It is refused if another peak lies
        /// strictly closer to that name's time. Example: a name at 3.0 min and peaks at 3.2 and
        /// 3.1; only 3.1 gets it, while equally distant peaks both would.
        /// </summary>
        public override void PrepareRltPeaks()
        {
            base.PrepareRltPeaks();
            for (int i = 0; i < analyse.mpeaks.Count; i++)
            {
                var pk = analyse.mpeaks[i] as Peak;
                if (pk.cmpd != null)
                {
                    pk.name = pk.cmpd.name;
                    continue;
                }

                // Matching limit in minutes, the unit of pkv.X.
                const float MinutesMax = 0.5f;
                pk.name = "";
                pk.manu_name = null;
                float time = pk.pkv.X;
                float minutes_min = float.MaxValue;
                int idx = -1;
                for (int j = 0; j < manu_names.Count; j++)
                {
                    float t = Math.Abs(manu_names[j].time - time);
                    if (t < minutes_min)
                    {
                        minutes_min = t;
                        idx = j;
                    }
                }
                // No names, or nearest name 0.5 min or farther away: the peak keeps an empty
                // name.
                if (idx == -1 || minutes_min >= MinutesMax) continue;
                U2000.data.ManuName mn = manu_names[idx];
                bool conflict = false;
                for (int j = 0; j < analyse.mpeaks.Count; j++)
                {
                    var conf = analyse.mpeaks[j] as Peak;
                    if (j == i) continue;
                    if (Math.Abs(conf.pkv.X - mn.time) >= minutes_min) continue;
                    conflict = true;
                    break;
                }
                if (conflict) continue;
                pk.name = pk.manu_name = mn.name;
            }
        }
        /// <summary>
        /// Every peak is re-evaluated, so a click outside all peaks clears the selection and
        /// overlapping peaks can all be selected.
        /// </summary>
        public void MouseClick(PointF point)
        {
            for (int i = 0; i < analyse.mpeaks.Count; i++)
            {
                var peak = analyse.mpeaks[i] as Peak;
                peak.selected = peak.Contain(point);
            }
        }
        /// <summary>
        /// First result peak whose name matches exactly; an empty or null name returns null without
        /// searching.
        /// </summary>
        public Peak RetPeak(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            for (int i = 0; i < RltPeaks.Count; i++)
                if (RltPeaks[i].name == name) return RltPeaks[i] as Peak;
            return null;
        }
    }
}
