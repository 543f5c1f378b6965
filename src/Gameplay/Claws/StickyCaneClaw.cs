/*
 * Runs a cane claw that drops, sticks to items, lifts them and carries them to the drop point.
 * Drop starts PickUpRoutine, which descends until the low limit, a 10 s timeout or an
 * InterruptCommand. It then sets the state to Sticky, lifts, slides right and releases the items
 * before reporting to the machine. FixedUpdate mirrors ClawState onto StickyPart, so the sticky
 * segment is active and sticky only while the state is Sticky. EnemyClawRoutine descends and grabs
 * the same way but only rises to the enemy spawn point.
 */
using System.Collections;
using Gameplay.Claws.Settings;
using Gameplay.Items;
using UnityEngine;
using static Platforms.Runtime;

namespace Gameplay.Claws
{
    public class StickyCaneClaw : Claw
    {
        public StickySegment StickyPart;
        internal EStickyClawState ClawState;
        internal StickyCaneClawSettings Config => Data.Setting.StickyCaneClawSettings;
        /// <summary>
        /// This offset is added to the box's start height to set the height the player routine
        /// lifts to.
        /// </summary>
        public float PickupHeightOffset;
        
        /// <summary>
        /// Set by InterruptCommand and cleared at the start of each drop; it only cuts the descent
        /// short, and the rest of the routine still runs.
        /// </summary>
        private bool _earlyExit;

        protected override void Init()
        {
            ClawState = EStickyClawState.NotSticky;
            StickyPart.Init();
        }
        
        protected override IEnumerator OnClawSpawned()
        {
            yield return true;
        }
        
        protected override void Drop()
        {
            StartCoroutine(PickUpRoutine());
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StickyPart.gameObject.SetActive(ClawState == EStickyClawState.Sticky);
            StickyPart.IsSticky = ClawState == EStickyClawState.Sticky;
        }

        public override void InterruptCommand()
        {
            _earlyExit = true;
        }

        public override IEnumerator EnemyClawRoutine(Vector2 startPosition)
        {
            ClawState = EStickyClawState.NotSticky;
            // The enemy descends exactly to the low limit, without the extra half unit, the
            // timeout or the interrupt.
            yield return MoveToCustomStartPosition(startPosition);
            
            var reachedBottom = false;
            var lowLimit = Machine.ClawMachineBox.CaneClawLowLimit.position.y;
            while (!reachedBottom)
            {
                var movementVector = Slider.position + Vector2.down * Config.DropSpeed * Time.fixedDeltaTime;
                movementVector.y = Mathf.Max(movementVector.y, lowLimit);
                Slider.MovePosition(movementVector);
                reachedBottom = Slider.position.y <= lowLimit;
                yield return new WaitForFixedUpdate();
            }
            yield return new WaitForSeconds(0.5f);

            // The 0.5 s pause lets the cane settle before it turns sticky, and the 1.5 s wait
            // gives items time to attach before the lift.
            ClawState = EStickyClawState.Sticky;
            yield return new WaitForSeconds(1.5f);
            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(false);
            
            var reachedTop = false;
            while (!reachedTop)
            {
                var movementVector = Slider.position + Vector2.up * Config.PickupSpeed * Time.fixedDeltaTime;
                movementVector.y = Mathf.Min(movementVector.y, Machine.ClawMachineBox.EnemyClawSpawnPoint.position.y);
                Slider.MovePosition(movementVector);
                reachedTop = Slider.position.y >= Machine.ClawMachineBox.EnemyClawSpawnPoint.position.y;
                yield return new WaitForFixedUpdate();
            }
            
            yield return new WaitForSeconds(0.25f);
            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(true);
        }

        private IEnumerator PickUpRoutine()
        {
            var reachedBottom = false;
            _earlyExit = false;
            var timer = 0f;
            ClawState = EStickyClawState.NotSticky;
            // The player's drop goes half a unit below the cane limit. The clamp makes the last
            // step land on the limit: at 1.0 with a step of 0.3 and a limit of 0.8, the slider
            // moves to 0.8 and the loop ends.
            var lowLimit = Machine.ClawMachineBox.CaneClawLowLimit.position.y - 0.5f;
            while (!reachedBottom && timer < 10f && !_earlyExit)
            {
                var movementVector = Slider.position + Vector2.down * Config.DropSpeed * Time.fixedDeltaTime;
                movementVector.y = Mathf.Max(movementVector.y, lowLimit);
                Slider.MovePosition(movementVector);
                reachedBottom = Slider.position.y <= lowLimit;
                yield return new WaitForFixedUpdate();
                // The flag is checked right after the wait, so an interrupt during the physics
                // step ends the descent before the timer advances.
                if (_earlyExit)
                {
                    break;
                }
                timer += Time.fixedDeltaTime;
            }
            yield return new WaitForSeconds(0.5f);

            ClawState = EStickyClawState.Sticky;
            AudioSystem.PlaySoundEffect(Configuration.AudioSettings.CaneSpikesActivateSound);
            yield return new WaitForSeconds(1.5f);
            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(false);
            
            var reachedTop = false;
            while (!reachedTop)
            {
                var movementVector = Slider.position + Vector2.up * Config.PickupSpeed * Time.fixedDeltaTime;
                movementVector.y = Mathf.Min(movementVector.y, Machine.ClawMachineBox.StartPosition.position.y + 
                                                               PickupHeightOffset);
                Slider.MovePosition(movementVector);
                reachedTop = Slider.position.y >= Machine.ClawMachineBox.StartPosition.position.y +
                    PickupHeightOffset;
                yield return new WaitForFixedUpdate();
            }

            yield return new WaitForSeconds(0.25f);
            var reachedDropPoint = false;
            while (!reachedDropPoint)
            {
                // The slider moves right at MoveSpeed, with x clamped so it stops exactly at the
                // drop position.
                var movementVector = Slider.position + Vector2.right * Config.MoveSpeed * Time.fixedDeltaTime;
                movementVector.x = Mathf.Min(movementVector.x, Machine.ClawMachineBox.DropPosition.position.x);
                Slider.MovePosition(movementVector);
                reachedDropPoint = Slider.position.x >= Machine.ClawMachineBox.DropPosition.position.x;
                yield return new WaitForFixedUpdate();
            }

            yield return new WaitForSeconds(0.5f);

            // The release runs in order: stickiness off, items released, machine told, collider
            // disabled. The wait is longer on the last round before the top wall returns and the
            // action is reported finished.
            ClawState = EStickyClawState.NotSticky;
            AudioSystem.PlaySoundEffect(Configuration.AudioSettings.CaneSpikesRetreatSound);
            StickyPart.ReleaseItems();
            Machine.OnClawItemsDropped(this);
            DisableClawCollider();
            if (Machine.LastRound)
            {
                yield return new WaitForSeconds(2f);
            }
            else
            {
                yield return new WaitForSeconds(0.75f);
            }

            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.25f);
            Machine.OnClawActionFinished(this);
        }
        
        public enum EStickyClawState
        {
            Sticky,
            NotSticky
        }
    }
}
