/*
 * Sets up the pachinko box. Init stores the setting and picks the large bucket when the
 * ModifiedGambling perk is held, else the normal one. It activates only the chosen bucket.
 */
using Gameplay.Boxes.Settings;
using Gameplay.Items;
using Gameplay.Items.Settings;
using UnityEngine;

namespace Gameplay.Boxes
{
    public class PachinkoBox : MonoBehaviour
    {
        internal PachinkoBoxSetting Setting;
        public Transform RightClawLimit;
        public Transform LeftClawLimit;
        public Transform ClawStartPosition;
        public PachinkoBucket NormalBucket;
        public PachinkoBucket LargeBucket;
        internal PachinkoBucket ActiveBucket;
        public Collider2D FloorTrigger;
        
        private bool _largeBucket;
        
        public void Init(PachinkoMachine machine, PachinkoBoxSetting setting)
        {
            Setting = setting;
            _largeBucket = Game.HasSpecialPerk(ESpecialPerkEffect.ModifiedGambling);
            ActiveBucket = _largeBucket ? LargeBucket : NormalBucket;
            LargeBucket.gameObject.SetActive(_largeBucket);
            NormalBucket.gameObject.SetActive(!_largeBucket);
        }

        /// <summary>
        /// Checks current contact against the active bucket's trigger only.
        /// </summary>
        public bool IsInsideBucket(Collider2D mainCollider)
        {
            return ActiveBucket.Trigger.IsTouching(mainCollider);
        }
    }
}
