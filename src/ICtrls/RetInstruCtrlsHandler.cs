/*
 * Delegate that returns a list of ICtrl objects each time it is called.
 */
using System.Collections.Generic;

namespace Common.ICtrls
{
    public delegate List<ICtrl> RetInstruCtrlsHandler();
}
