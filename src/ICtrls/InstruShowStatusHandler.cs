/*
 * Delegate for showing instrument status as an action, its info text and a seconds value.
 */
namespace Common.ICtrls
{
    public delegate void InstruShowStatusHandler(string action, string info, int seconds);
}
