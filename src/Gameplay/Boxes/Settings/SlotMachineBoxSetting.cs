/*
 * Asset storing a slot machine box prefab; CreateBox clones it and passes the machine and this
 * setting to Init.
 */
using UnityEngine;

namespace Gameplay.Boxes.Settings
{
    public class SlotMachineBoxSetting : ScriptableObjectGUID
    {
        public SlotMachineBox Prefab;

        public SlotMachineBox CreateBox(SlotMachine machine)
        {
            SlotMachineBox box = Instantiate(Prefab);
            box.Init(machine, this);
            return box;
        }
    }
}
