/*
 * Enumerates personal actions; None is the last member, so the default value is Wait.
 */
namespace Pathos
{
    internal enum LastPersonalAction
    {
        Wait,
        Kick,
        Hide,
        Pray,
        Teleport,
        Polymorph,
        Tunnel,
        Blink,
        Jump,
        Slide,
        Mimic,
        Attack,
        Telekinesis,
        None,
    }
}
