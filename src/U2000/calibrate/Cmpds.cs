/*
 * The method's compounds: each with its retention window, internal standard, calibration levels and
 * calibration function. Read fills the lists in place, so references to this object stay valid.
 */
using System.Collections.Generic;
using System.IO;

namespace U2000.calibrate
{
    /// <summary>
    /// Write stores these as Int32 and Read casts them back, so the member order of these enums
    /// fixes what saved values mean.
    /// </summary>
    public enum RespStyle { Area, Height }
    public enum AmtStyle { External, Internal }
    public enum CurveFit { Linear, Quadratic }

    public class Cmpds
    {
        public List<Cmpd> List = new List<Cmpd>();
        public RespStyle RespStyle = RespStyle.Area;
        public AmtStyle AmtStyle = AmtStyle.External;
        public string AmtUnit = "";

        public void From(Cmpds cmpds)
        {
            gbl.Copy(cmpds.Write, Read);
        }
        /// <summary>
        /// Reads fields in exactly the order Write writes them, so a change to one must be mirrored
        /// in the other.
        /// </summary>
        public void Read(BinaryReader br)
        {
            RespStyle = (RespStyle)br.ReadInt32();
            AmtStyle = (AmtStyle)br.ReadInt32();
            AmtUnit = br.ReadString();
            // Clearing first makes Read replace the compounds rather than append to them, while
            // the list object itself stays the same.
            List.Clear();
            int count = br.ReadInt32();
            // Holds each compound's stored internal-standard index until the whole list exists; a
            // negative value means none.
            var istds = new int[count];
            for (int i = 0; i < count; i++)
            {
                var c = new Cmpd();
                c.name = br.ReadString();
                c.PeakRT = br.ReadSingle(); c.timeWidth = br.ReadSingle();
                istds[i] = br.ReadInt32();
                c.istdAmount = br.ReadSingle();
                c.cusFactors = br.ReadString();
                c.group = br.ReadString();
                // The level count comes first, then one response, amount and used flag per level.
                for (int j = br.ReadInt32(); j > 0; j--)
                    c.levels.Add(new Level { Response = br.ReadSingle(), Amount = br.ReadSingle(), used = br.ReadBoolean() });
                c.func.curveFit = (CurveFit)br.ReadInt32();
                c.func.original = br.ReadBoolean();
                List.Add(c);
            }
            // The internal standard is stored by its index, so it is linked once all are read.
            for (int i = 0; i < count; i++)
                if (istds[i] >= 0) List[i].istd = List[istds[i]];
        }
        public void Write(BinaryWriter bw)
        {
            bw.Write((int)RespStyle);
            bw.Write((int)AmtStyle);
            bw.Write(AmtUnit);
            bw.Write(List.Count);
            foreach (var c in List)
            {
                bw.Write(c.name);
                bw.Write(c.PeakRT); bw.Write(c.timeWidth);
                // IndexOf gives -1 when istd is null or not in List, and Read takes that as no
                // internal standard; an istd that is the third compound is written as 2.
                bw.Write(List.IndexOf(c.istd));
                bw.Write(c.istdAmount);
                bw.Write(c.cusFactors);
                bw.Write(c.group);
                bw.Write(c.levels.Count);
                foreach (var l in c.levels)
                {
                    bw.Write(l.Response); bw.Write(l.Amount); bw.Write(l.used);
                }
                bw.Write((int)c.func.curveFit);
                bw.Write(c.func.original);
            }
        }
    }

    /// <summary>组分
    /// </summary>
    public class Cmpd
    {
        public string name = "";
        /// <summary>保留时间及时间窗(min)
        /// </summary>
        public float PeakRT, timeWidth = 0.5f;
        /// <summary>内标及其含量
        /// </summary>
        public Cmpd istd;
        public float istdAmount;
        public string cusFactors = "";
        /// <summary>所属峰组, "" 为不分组 (analyse.groups 用)
        /// </summary>
        public string group = "";
        public List<Level> levels = new List<Level>();
        public CalFunc func;
        /// <summary>
        /// The function keeps this same list instance, so levels added later, as Read does, enter
        /// its fit; assigning a new list to levels would leave func on the old one.
        /// </summary>
        public Cmpd() { func = new CalFunc(levels); }
    }

    /// <summary>校准级别
    /// </summary>
    public class Level
    {
        public float Response, Amount;
        /// <summary>
        /// Only levels with used set enter the calibration fit, the residuals and the correlation.
        /// </summary>
        public bool used = true;
    }
}
