/*
 * Workstation-wide state and helpers: the users, a color offset for overlays, and the printable
 * columns of a grid.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Common.UserMgr;

namespace Common
{
    /// <summary>
    /// Starts with one administrator at index 0 (rank -1), the user the example program loads runs
    /// as.
    /// </summary>
    public static class Gbl
    {
        /// <summary>用户列表, [0] 为管理员
        /// </summary>
        public static List<User> users = new List<User> { new User { name = "Administrator", rank = -1 } };

        /// <summary>各分量偏移 off 后的颜色(超出 255 回绕)
        /// </summary>
        public static Color OffColor(Color color, int off)
        {
            // Alpha is kept and each channel wraps modulo 256, e.g. R 250 with off 10 gives 260 %
            // 256 = 4.
            return Color.FromArgb(color.A, (color.R + off) % 256, (color.G + off) % 256, (color.B + off) % 256);
        }

        /// <summary>表格可见列, 按显示顺序; 显示行头时以 "no" 列开头
        /// </summary>
        public static List<gvColumnItem> gvRetPrintCI(DataGridView gv)
        {
            var items = new List<gvColumnItem>();
            // The row-header column has no grid column behind it, so its clm stays null and its
            // width is the row-header width.
            if (gv.RowHeadersVisible)
                items.Add(new gvColumnItem { clm_name = "no", width = gv.RowHeadersWidth, align = StringAlignment.Center });
            // Hidden columns are skipped and the rest sorted by DisplayIndex, so a column moved on
            // screen prints where it is shown, not where it sits in Columns.
            foreach (var c in gv.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex))
                items.Add(new gvColumnItem
                {
                    clm_name = c.Name, header = c.HeaderText, format = c.DefaultCellStyle.Format,
                    align = conv(c.DefaultCellStyle.Alignment), width = c.Width, clm = c
                });
            return items;
        }

        /// <summary>单元格对齐方式的水平部分
        /// </summary>
        public static StringAlignment conv(DataGridViewContentAlignment align)
        {
            // Only the horizontal part counts: Top, Middle and Bottom variants map alike, and any
            // left or unset alignment falls to Near.
            switch (align)
            {
                case DataGridViewContentAlignment.TopCenter:
                case DataGridViewContentAlignment.MiddleCenter:
                case DataGridViewContentAlignment.BottomCenter: return StringAlignment.Center;
                case DataGridViewContentAlignment.TopRight:
                case DataGridViewContentAlignment.MiddleRight:
                case DataGridViewContentAlignment.BottomRight: return StringAlignment.Far;
                default: return StringAlignment.Near;
            }
        }
    }

    /// <summary>表格列的打印/显示设置
    /// </summary>
    public class gvColumnItem
    {
        public string clm_name = "", header = "", format = "";
        public StringAlignment align = StringAlignment.Near;
        public bool visible = true;
        public int width = 80;
        public DataGridViewColumn clm;

        /// <summary>
        /// MemberwiseClone, so the copy refers to the same DataGridViewColumn as the original.
        /// </summary>
        public gvColumnItem Clone() { return (gvColumnItem)MemberwiseClone(); }
        /// <summary>
        /// Rebinds clm by clm_name, which items read from a file need since they carry only the
        /// name.
        /// </summary>
        public void LinkColumn(DataGridView gv) { clm = gv.Columns[clm_name]; }
    }
}
