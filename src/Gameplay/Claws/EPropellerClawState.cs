/*
 * Lists the propeller claw's states: Inactive, Aiming and Blowing.
 */
namespace Gameplay.Claws
{
    public enum EPropellerClawState
    {
        Inactive,
        Aiming,
        Blowing
    }
}
