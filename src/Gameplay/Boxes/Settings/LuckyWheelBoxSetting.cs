/*
 * Asset storing a lucky wheel box prefab; CreateBox clones it and passes the wheel and this
 * setting to Init.
 */
using UnityEngine;

namespace Gameplay.Boxes.Settings
{
    public class LuckyWheelBoxSetting : ScriptableObjectGUID
    {
        public LuckyWheelBox Prefab;

        public LuckyWheelBox CreateBox(LuckyWheel machine)
        {
            LuckyWheelBox box = Instantiate(Prefab);
            box.Init(machine, this);
            return box;
        }
    }
}
