/*
 * A compound's calibration function: amount = f(response), fitted by least squares over its used
 * levels, a straight line or a parabola, through the origin or not.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace U2000.calibrate
{
    public class CalFunc
    {
        public CurveFit curveFit = CurveFit.Linear;
        /// <summary>过原点
        /// </summary>
        public bool original = false;
        private readonly List<Level> levels;

        /// <summary>levels: 所属组分的校准级别
        /// </summary>
        public CalFunc(List<Level> levels) { this.levels = levels; }

        /// <summary>系数 a0, a1, a2 (含量 = a0 + a1·响应 + a2·响应²); 级别不足时为 NaN
        /// </summary>
        public double[] Coefs()
        {
            // Terms: 1 unless through the origin, x, and x² for a parabola.
            var powers = Enumerable.Range(original ? 1 : 0, (curveFit == CurveFit.Linear ? 2 : 3) - (original ? 1 : 0)).ToArray();
            var used = levels.Where(l => l.used).ToArray();
            var c = new double[3];
            int m = powers.Length;
            if (used.Length < m) return new[] { double.NaN, double.NaN, double.NaN };
            // Normal equations A·p = v, solved by Gauss-Jordan elimination.
            var a = new double[m, m + 1];
            foreach (var l in used)
                for (int i = 0; i < m; i++)
                {
                    for (int j = 0; j < m; j++) a[i, j] += Math.Pow(l.Response, powers[i] + powers[j]);
                    a[i, m] += Math.Pow(l.Response, powers[i]) * l.Amount;
                }
            for (int i = 0; i < m; i++)
            {
                double p = a[i, i];
                for (int j = 0; j <= m; j++) a[i, j] /= p;
                for (int k = 0; k < m; k++)
                    if (k != i)
                    {
                        double f = a[k, i];
                        for (int j = 0; j <= m; j++) a[k, j] -= f * a[i, j];
                    }
            }
            for (int i = 0; i < m; i++) c[powers[i]] = a[i, m];
            return c;
        }
        /// <summary>由响应求含量
        /// </summary>
        public float Amount(float response)
        {
            var c = Coefs();
            return (float)(c[0] + c[1] * response + c[2] * response * response);
        }

        public string GetEquationStr()
        {
            var c = Coefs();
            return "y = " + (curveFit == CurveFit.Quadratic ? c[2].ToString("G5") + "x² + " : "") + c[1].ToString("G5") + "x + " + c[0].ToString("G5");
        }
        /// <summary>相关系数 r = √(1 - 残差平方和 / 总平方和)
        /// </summary>
        public string GetCorrFactorTxt()
        {
            var used = levels.Where(l => l.used).ToArray();
            double mean = used.Select(l => (double)l.Amount).DefaultIfEmpty().Average();
            double res = used.Sum(l => Math.Pow(l.Amount - Amount(l.Response), 2)), tot = used.Sum(l => Math.Pow(l.Amount - mean, 2));
            return Math.Sqrt(Math.Max(0, 1 - res / tot)).ToString("0.00000");
        }
        /// <summary>各使用级别的残差(含量 - 函数值), 前面写上所属的函数 func (MyPrinter.funcdis.LinkFunc 给出)
        /// </summary>
        public string GetResiduumTxt(string func)
        {
            return func + ": " + string.Join(", ", levels.Where(l => l.used).Select(l => (l.Amount - Amount(l.Response)).ToString("G4")));
        }
    }
}
