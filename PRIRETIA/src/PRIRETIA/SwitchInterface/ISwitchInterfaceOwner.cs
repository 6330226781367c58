/*
 * Two callback signatures for a switch action; the second also passes an owner object.
 */
using VideoOS.Platform;

namespace PRIRETIA.SwitchInterface
{
    public delegate void PRIRETIASwitchActionCallback(PRIRETIASwitchAction action);
    public delegate void PRIRETIASwitchOperationCallback(object owner, PRIRETIASwitchAction action);
}
