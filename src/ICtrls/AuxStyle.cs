/*
 * Kinds of auxiliary program drawn beside a run: gradient, flow rate, temperature or wave program.
 */
namespace Common.ICtrls
{
    public enum AuxStyle { None, icGradient, icFlowRate, icProgTemp, icProgWave }
}
