/*
 * Asset storing a tumbler box prefab and a RotationSpeed value; CreateBox clones the prefab and
 * calls Init with the machine and this setting.
 */
using UnityEngine;

namespace Gameplay.Boxes.Settings
{
    public class TumblerBoxSetting : ScriptableObjectGUID
    {
        public TumblerBox Prefab;
        public float RotationSpeed;

        public TumblerBox CreateBox(TumblerMachine machine)
        {
            var box = Instantiate(Prefab);
            box.Init(machine, this);
            return box;
        }
    }
}
