/*
 * One reel symbol: Init shows the setting's sprite and keeps the setting so SlotMachineReel can
 * find it when stopping.
 */
using Gameplay.Rooms.Settings;
using UnityEngine;

namespace Gameplay.Boxes
{
   public class SlotMachineSymbol : MonoBehaviour
    {
        public SpriteRenderer Renderer;
        internal SlotMachineSymbolSetting Setting;

        public void Init(SlotMachineSymbolSetting setting)
        {
            Renderer.sprite = setting.Symbol;
            Setting = setting;
        }
    }
}
