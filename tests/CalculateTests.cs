/*
 * Checks how calculation settings are compared, copied and serialized. Changes lists each
 * differing setting as item, this value and other value, in settings order, and custom formulas
 * are paired by header rather than by slot. Write, Read, From and Identical must agree, and Read
 * of bytes with a changed first byte leaves the defaults.
 */
using System.IO;
using System.Linq;
using Common;
using Common.MethodUC;
using U2000.analysis;
using Xunit;

public class CalculateTests
{
    /// <summary>
    /// Uses the Custom criterion so that the custom-only settings take part in the comparison.
    /// </summary>
    static Calculate Custom()
    {
        var c = new Calculate();
        c.D.Criteria = CalcuCriteria.Custom;
        return c;
    }

    [Fact]
    public void ChangesListOnlyDifferingSettingsThisValueFirst()
    {
        var a = Custom();
        var b = Custom();
        Assert.Empty(a.Changes(b));
        a.D.Width0 = 30;
        a.D.HideInternal = true;
        a.D.EfficiencyStyle = 1;
        var items = a.Changes(b);
        // Width0's default shows as 50, and the items follow the settings' order, not the order in
        // which they were set.
        Assert.Equal(new[] { "计算: 常规峰高%|30|50", "计算: 柱效|公式2|公式1", "计算: 隐藏内标|√|×" },
            items.Select(i => i.item + "|" + i.value1 + "|" + i.value2));
        // A preset criterion on the other side compares the criterion but not the custom-only settings.
        b.D.Criteria = CalcuCriteria.Europe;
        Assert.Equal(new[] { "计算: 标准|自定义|欧洲药典", "计算: 隐藏内标|√|×" },
            a.Changes(b).Select(i => i.item + "|" + i.value1 + "|" + i.value2));
    }

    [Fact]
    public void CustomFormulasAreMatchedByHeaderInBothPasses()
    {
        var a = new Calculate();
        var b = new Calculate();
        a.D.CusCalcus[0].header = "X"; a.D.CusCalcus[0].formula = "面积/2";
        b.D.CusCalcus[1].header = "Y"; b.D.CusCalcus[1].formula = "峰高";
        b.D.CusCalcus[2].header = "X"; b.D.CusCalcus[2].formula = "面积";
        // a's X in slot 1 pairs with b's X in slot 3 and is reported under b's slot; b's Y has no
        // partner, so its value1 is empty.
        Assert.Equal(new[] { "计算: 自定义2, Y||峰高", "计算: 自定义3, X|面积/2|面积" },
            a.Changes(b).Select(i => i.item + "|" + i.value1 + "|" + i.value2));
        b.D.CusCalcus[2].header = "Z";
        // With no header X in b, a's X is reported against ×.
        Assert.Equal("计算: 自定义1, X|面积/2|×", a.Changes(b).Select(i => i.item + "|" + i.value1 + "|" + i.value2).First());
    }

    [Fact]
    public void WriteReadCopiesAndOtherVersionsLeaveSettings()
    {
        var a = Custom();
        a.D.ScaleUnit = "mg";
        a.D.CusCalcus[3].formula = "面积";
        var ms = new MemoryStream();
        a.Write(new BinaryWriter(ms));
        var b = new Calculate();
        Assert.False(b.Identical(a));
        ms.Position = 0;
        b.Read(new BinaryReader(ms));
        Assert.True(b.Identical(a));

        var c = new Calculate();
        c.From(a);
        Assert.True(c.Identical(a));

        var d = new Calculate();
        var bytes = ms.ToArray();
        // With the first byte changed, Read keeps every default.
        bytes[0] = 1;
        d.Read(new BinaryReader(new MemoryStream(bytes)));
        Assert.True(d.Identical(new Calculate()));
    }
}
