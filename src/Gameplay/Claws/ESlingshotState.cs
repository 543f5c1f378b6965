/*
 * Lists the slingshot claw's states: Spawning, Aiming and Shooting.
 */
namespace Gameplay.Claws
{
    public enum ESlingshotState
    {
        Spawning,
        Aiming,
        Shooting
    }
}
