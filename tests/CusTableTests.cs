/*
 * Checks the record string that Content and CusTable build: each record is its fields joined by |
 * and closed by |&+, and a table becomes Style, Column, optional Align, Row and End records. The
 * last test checks the sort order of IcRow.
 */
using System;
using System.Drawing;
using Common.ICtrls;
using Xunit;

public class CusTableTests
{
    [Fact]
    public void ContentJoinsItemsAndTablesIntoRecords()
    {
        var c = new Content();
        c.Append("Area", "12", "3");
        var t = new CusTable { Style = AuxStyle.icGradient, Columns = "T|A|B", Aligns = new[] { StringAlignment.Near, StringAlignment.Far } };
        // With three columns a short row is padded with an empty field (1|5||) and a long one is
        // cut, so 8 is dropped.
        t.AddRow("1", "5");
        t.AddRow("2", "6", "7", "8");
        c.Append(t);
        Assert.Equal("Area|12|3|&+[lgTable.Style]icGradient|&+[lgTable.Column]T|A|B|&+[lgTable.Align]Near|Far|&+"
            + "[lgTable.Row]1|5||&+[lgTable.Row]2|6|7|&+[lgTable.End]|&+", c.LocalStr);
    }

    [Fact]
    public void BarIsRefusedAndLeavesContentUnchanged()
    {
        var c = new Content();
        c.Append("a");
        // A | inside any field throws before anything is added, so only the first record remains.
        Assert.Throws<Exception>(() => c.Append("x|y", "1"));
        Assert.Throws<Exception>(() => c.Append("x", "1", "2|3"));
        Assert.Equal("a|&+", c.LocalStr);
    }

    [Fact]
    public void RowsNeedColumnsAndEnoughFloats()
    {
        var t = new CusTable();
        // Without Columns this row is dropped: it is missing from the string checked at the end.
        t.AddRow("1", "2");
        Assert.False(t.AddRow(1f, 2f));
        t.Columns = "T|A|B";
        Assert.False(t.AddRow(1f));
        Assert.False(t.AddRow(1f, 2f));
        // Float rows need a value for every column; the fourth value is left out.
        Assert.True(t.AddRow(1.5f, 2f, 3f, 4f));
        // No Align record appears when Aligns is unset, and Style defaults to None.
        Assert.Equal("[lgTable.Style]None|&+[lgTable.Column]T|A|B|&+[lgTable.Row]1.5|2|3|&+[lgTable.End]|&+", t.ToString());
    }

    [Fact]
    public void IcRowsOrderByTime()
    {
        var rows = new[] { new IcRow(5, 1, 2), new IcRow(float.NaN), new IcRow(0, 3) };
        Array.Sort(rows);
        // A NaN time sorts before every number.
        Assert.Equal(new[] { float.NaN, 0, 5 }, Array.ConvertAll(rows, r => r.time));
        Assert.Equal(2, rows[2].flow);
        Assert.True(float.IsNaN(rows[0].flow));
    }
}
