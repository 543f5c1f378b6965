/*
 * Asset storing a pachinko box prefab; CreateBox clones it and passes the machine and this setting
 * to Init.
 */
using UnityEngine;

namespace Gameplay.Boxes.Settings
{
    public class PachinkoBoxSetting : ScriptableObjectGUID
    {
        public PachinkoBox Prefab;

        public PachinkoBox CreateBox(PachinkoMachine machine)
        {
            PachinkoBox box = Instantiate(Prefab);
            box.Init(machine, this);
            return box;
        }
    }
}
