/*
 * Groups one tentacle's segments. Init binds them to the claw. Update mirrors the claw's state
 * into each segment's stickiness every frame. ReleaseItems frees held items segment by segment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Gameplay.Claws
{
    public class TentacleClawArm : MonoBehaviour
    {
        public List<StickySegment> Segments;
        public StickySegment LastSegment;
        
        internal TentacleClaw Claw;
        
        public void Init(TentacleClaw claw)
        {
            Claw = claw;
            foreach (var segment in Segments)
            {
                segment.Init();
            }
        }

        public void Update()
        {
            foreach (var segment in Segments)
            {
                segment.IsSticky = Claw.ClawState == TentacleClaw.ETentacleClawState.Sticky;
            }
        }
        
        public IEnumerator ReleaseItems()
        {
            foreach (var segment in Segments)
            {
                segment.ReleaseItems();
                // Yields after each segment, so release is spread over one frame per segment.
                yield return true;
            }
        }
    }
}
