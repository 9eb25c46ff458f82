/*
 * A compound's calibration function: amount as a function of response, fitted over its used levels.
 */
using System;

namespace U2000.calibrate
{
    public class CalFunc
    {
        public CurveFit curveFit = CurveFit.Linear;
        /// <summary>过原点
        /// </summary>
        public bool original = false;

        public string GetEquationStr() { throw new NotImplementedException("Calibration, amounts and the result table"); }
        public string GetCorrFactorTxt() { throw new NotImplementedException("Calibration, amounts and the result table"); }
        public string GetResiduumTxt(string func) { throw new NotImplementedException("Calibration, amounts and the result table"); }
    }
}
