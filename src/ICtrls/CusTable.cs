/*
 * Builds a pipe-delimited text form of custom display content, where every record ends with "|&+".
 * Content collects loose items and whole tables into LocalStr. CusTable keeps its columns,
 * alignments and rows as strings, and its ToString writes a tagged block of style, column,
 * optional align, row and end records. Content.Append(CusTable) concatenates that block as-is.
 * Columns must be set before rows are added, because its field count fixes the width of each row.
 * Float rows are also kept as IcRow objects, which order by their time value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Common.ICtrls
{
    #region common control
    /// <summary>
    /// 自定义显示内容
    /// </summary>
    public class Content
    {
        /// <summary>
        /// 本地序列化结果
        /// </summary>
        public string LocalStr = "";

        /// <summary>
        /// 添加项目
        /// </summary>
        /// <param name="item">项目的显示标题</param>
        /// <param name="values">项目值</param>
        public void Append(string item, params string[] values)
        {
            // '|' is the field separator, so it is rejected in the item and in every value.
            // Because t is local, an exception leaves LocalStr unchanged.
            if (item.Contains("|"))
                throw new Exception("Char: |");
            string t = item;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].Contains("|"))
                    throw new Exception("Char: |");
                t = t + "|" + values[i];
            }
            // For example, Append("Area", "12", "3") adds "Area|12|3|&+".
            LocalStr = LocalStr + t + "|&+";
        }

        /// <summary>
        /// 添加自定义显示内容
        /// </summary>
        /// <param name="table">自定义显示内容</param>
        public void Append(CusTable table)
        {
            LocalStr += table.ToString();
        }
    }

    /// <summary>
    /// 自定义显示内容集合
    /// </summary>
    public class CusTable
    {
        /// <summary>
        /// Each entry is one pipe-joined row with one field per column.
        /// </summary>
        protected List<string> rows = new List<string>();
        protected char[] ssp = new char[] { '|' };
        /// <summary>
        /// Only the float overload of AddRow adds to crs, so rows added as strings have no numeric
        /// copy here.
        /// </summary>
        protected IcRow[] crs = new IcRow[] { };

        /// <summary>
        /// These tags prefix the records written by ToString, so each record's kind can be told
        /// apart.
        /// </summary>
        public const string style = "[lgTable.Style]";
        public const string column = "[lgTable.Column]";
        public const string align = "[lgTable.Align]";
        public const string row = "[lgTable.Row]";
        public const string end = "[lgTable.End]";

        /// <summary>
        /// 样式
        /// </summary>
        private AuxStyle auxStyle;
        /// <summary>
        /// 属性
        /// </summary>
        private string columns;
        /// <summary>
        /// 对齐方式
        /// </summary>
        private StringAlignment[] aligns;

        /// <summary>
        /// 样式
        /// </summary>
        public AuxStyle Style { get => auxStyle; set => auxStyle = value; }
        /// <summary>
        /// 属性
        /// </summary>
        public string Columns { get => columns; set => columns = value; }
        /// <summary>
        /// 对齐方式
        /// </summary>
        public StringAlignment[] Aligns { get => aligns; set => aligns = value; }

        /// <summary>
        /// 添加一行
        /// </summary>
        /// <param name="time">时间</param>
        /// <param name="values">其他值</param>
        public void AddRow(string time, params string[] values)
        {
            // Without Columns the row width is unknown, so the row is dropped without any error.
            if (Columns == null) return;
            string[] cs = Columns.Split(ssp);
            string t = time;
            // Time fills the first column and values fill the rest. Missing values become empty
            // fields and extra values are dropped. For example, Columns "T|A|B" with values {"5"}
            // gives "time|5|".
            for (int i = 1; i < cs.Length; i++) t = t + "|" + ((i - 1 < values.Length) ? values[i - 1] : "");
            rows.Add(t);
        }

        /// <summary>
        /// 添加一行
        /// </summary>
        /// <param name="inputs">时间及其他值</param>
        public bool AddRow(params float[] inputs)
        {
            // At least a time and one value are needed, plus no fewer inputs than columns.
            // Otherwise nothing is stored and false is returned.
            if (Columns == null || inputs.Length < 2) return false;
            string[] cs = Columns.Split(ssp);
            if (inputs.Length < cs.Length) return false;
            IcRow cr = new IcRow(inputs);
            U2000.gbl.Append<IcRow>(ref crs, cr);
            string[] vs = new string[inputs.Length - 1];
            // float.ToString uses the current culture, so the decimal separator in the text
            // depends on the machine's settings.
            for (int i = 0; i < vs.Length; i++) vs[i] = inputs[i + 1].ToString();
            // The string overload trims inputs beyond the column count, but crs keeps all of them.
            AddRow(inputs[0].ToString(), vs);
            return true;
        }

        /// <summary>
        /// 序列化
        /// </summary>
        public override string ToString()
        {
            // A null Columns is written as empty text after its tag, because string concatenation
            // treats null as empty.
            string t = style + Style + "|&+";
            t = t + column + Columns + "|&+";
            if (Aligns != null && Aligns.Length > 0)
            {
                string ss = "";
                for (int i = 0; i < Aligns.Length; i++) ss = ss + "|" + Aligns[i].ToString();
                // The loop leaves a leading '|', which is removed here; for example {Near, Far}
                // gives "|Near|Far", which becomes "Near|Far".
                ss = ss.Remove(0, 1);
                t = t + align + ss + "|&+";
            }
            // One row record is written per row, in the order the rows were added.
            for (int i = 0; i < rows.Count; i++) t = t + row + rows[i] + "|&+";
            t += end + "|&+";
            return t;
        }
    }

    /// <summary>
    /// 自定义集合一行内容
    /// </summary>
    public class IcRow : IComparable
    {
        /// <summary>
        /// 时间
        /// </summary>
        public float time;
        /// <summary>
        /// 其他数值
        /// </summary>
        public float[] abcd;

        /// <summary>
        /// 流速
        /// </summary>
        public float flow { get { return abcd == null || abcd.Length == 0 ? float.NaN : abcd[abcd.Length - 1]; } }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="inputs">时间及其他数值</param>
        public IcRow(params float[] inputs)
        {
            int len = inputs.Length;
            // The first input becomes time and the rest are copied into abcd. With only a time,
            // abcd is empty and flow returns NaN.
            time = inputs[0];
            abcd = new float[len - 1];
            for (int i = 1; i < len; i++) abcd[i - 1] = inputs[i];
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="obj">比较对象</param>
        public int CompareTo(object obj)
        {
            // A non-IcRow object compares as equal, so sorting depends on time alone.
            // float.CompareTo places NaN before every other value.
            if (obj is IcRow)
            {
                float v = ((IcRow)obj).time;
                return time.CompareTo(v);
            }
            else
                return 0;
        }
    }
    #endregion
}
