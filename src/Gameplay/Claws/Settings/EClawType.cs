/*
 * Lists the eight claw types, with Normal as the default value 0.
 */
namespace Gameplay.Claws.Settings
{
    public enum EClawType
    {
        Normal,
        Magnet,
        Tentacle,
        Harpoon,
        AntiGravity,
        Slingshot,
        StickyCane,
        Propeller
    }
}
