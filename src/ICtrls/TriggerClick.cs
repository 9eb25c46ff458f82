/*
 * Delegate called with a data-acquisition trigger; the handler decides the bool it returns.
 */
namespace Common.ICtrls
{
    public delegate bool TriggerClick(TriggerStyle style);
}
