/*
 * Names the six operations that can be applied to doors.
 */
namespace Pathos
{
    public enum DoorOperation
    {
        Open,
        Close,
        Lock,
        Unlock,
        PickLock,
        Kick
    }
}
