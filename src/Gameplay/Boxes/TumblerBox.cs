/*
 * Tumbler cabinet component exposing a rotation anchor body, spawn point and exit trigger; Init
 * stores only the setting, not the machine.
 */
using Gameplay.Boxes.Settings;
using UnityEngine;

namespace Gameplay.Boxes
{
    public class TumblerBox : MonoBehaviour
    {
        internal TumblerBoxSetting Setting;
        public Rigidbody2D RotationAnchor;
        public Transform SpawnPoint;
        public Collider2D ExitTrigger;
        
        public void Init(TumblerMachine machine, TumblerBoxSetting setting)
        {
            Setting = setting;
        }
        
    }
}
