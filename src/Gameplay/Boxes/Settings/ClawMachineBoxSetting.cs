/*
 * Asset storing a claw machine box prefab; CreateBox clones it and passes the machine and this
 * setting to Init.
 */
using UnityEngine;

namespace Gameplay.Boxes.Settings
{
    public class ClawMachineBoxSetting : ScriptableObjectGUID
    {
        public ClawMachineBox Prefab;

        public ClawMachineBox CreateBox(ClawMachine machine)
        {
            ClawMachineBox box = Instantiate(Prefab);
            box.Init(machine, this);
            return box;
        }
    }
}
