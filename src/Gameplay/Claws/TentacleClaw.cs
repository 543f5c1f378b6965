/*
 * Tentacle claw that makes its three arms sticky during a pick. Drop starts PickUpRoutine:
 * descend, pause, rise to the start height, slide right to the drop point, then release. After
 * releasing, it notifies the machine and waits. EnemyClawRoutine does the same descent with the
 * top wall opened, then rises back to the enemy spawn height. InterruptCommand cuts only the
 * descents short. FixedUpdate pushes the outer arm tips outward and down while they touch water.
 */
using System.Collections;
using Gameplay.Liquid;
using UnityEngine;

namespace Gameplay.Claws
{
    public class TentacleClaw : Claw
    {
        public enum ETentacleClawState
        {
            Sticky,
            NotSticky,
        }

        public TentacleClawArm RightArm;
        public TentacleClawArm LeftArm;
        public TentacleClawArm MiddleArm;

        /// <summary>
        /// Read every frame by each TentacleClawArm, which copies Sticky into its segments'
        /// IsSticky.
        /// </summary>
        internal ETentacleClawState ClawState;
        /// <summary>
        /// Set by InterruptCommand and reset at the start of each routine. Only the descent loops
        /// check it.
        /// </summary>
        private bool _earlyExit;

        internal Settings.TentacleClawSettings Config => Data.Setting.TentacleClawSettings;

        protected override void Init()
        {
            ClawState = ETentacleClawState.NotSticky;
            RightArm.Init(this);
            LeftArm.Init(this);
            MiddleArm.Init(this);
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
            // Each side's tip moves along (±1, −0.5) scaled by TentacleForce and the step time.
            // With force 2 and a step of 0.02 s, it moves (0.04, −0.02) per step.
            if (Game.Instance.ClawMachine.ClawMachineBox.WaterLevel.Trigger.IsTouching(RightArm.LastSegment.Collider))
            {
                RightArm.LastSegment.Rigidbody.MovePosition(RightArm.LastSegment.Rigidbody.position + new Vector2(1f, -.5f) * (Data.Setting.TentacleClawSettings.TentacleForce * Time.fixedDeltaTime));
            }
            if (Game.Instance.ClawMachine.ClawMachineBox.WaterLevel.Trigger.IsTouching(LeftArm.LastSegment.Collider))
            {
                LeftArm.LastSegment.Rigidbody.MovePosition(LeftArm.LastSegment.Rigidbody.position + new Vector2(-1f, -.5f) * (Data.Setting.TentacleClawSettings.TentacleForce * Time.fixedDeltaTime));
            }
        }

        public override void InterruptCommand()
        {
            _earlyExit = true;
        }


        public override IEnumerator EnemyClawRoutine(Vector2 startPosition)
        {
            yield return MoveToCustomStartPosition(startPosition);
            // The top wall is disabled so the enemy claw can pass through it. It is enabled again
            // once the claw is back at the spawn height.
            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(false);
            var reachedBottom = false;
            _earlyExit = false;
            var timer = 0f;
            ClawState = ETentacleClawState.Sticky;
            // The claw goes 0.5 below LowLimit. With LowLimit at y −4, the descent stops at −4.5.
            var lowLimit = Machine.ClawMachineBox.LowLimit.position.y - .5f;
            while (!reachedBottom && timer < 10f && !_earlyExit)
            {
                var newPosition = Slider.position + Vector2.down * Config.DropSpeed * Time.fixedDeltaTime;
                newPosition.y = Mathf.Max(newPosition.y, lowLimit);
                Slider.MovePosition(newPosition);
                reachedBottom = Slider.position.y <= lowLimit;
                yield return new WaitForFixedUpdate();
                if (_earlyExit)
                {
                    break;
                }
                // Time is counted in fixed steps, so the descent gives up after about 10 s of
                // physics time even if the claw is blocked.
                timer += Time.fixedDeltaTime;
            }
            // The pause lets the sticky segments latch onto touching items before the climb.
            yield return new WaitForSeconds(1.5f);
            var reachedTop = false;
            while (!reachedTop)
            {
                var newPosition = Slider.position + Vector2.up * Config.MoveSpeed * Time.fixedDeltaTime;
                // The target is clamped so the last step lands exactly on the spawn height, which
                // ends the loop.
                newPosition.y = Mathf.Min(newPosition.y, Machine.ClawMachineBox.EnemyClawSpawnPoint.position.y);
                Slider.MovePosition(newPosition);
                reachedTop = Slider.position.y >= Machine.ClawMachineBox.EnemyClawSpawnPoint.position.y;
                yield return new WaitForFixedUpdate();
            }
            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.25f);
        }

        private IEnumerator PickUpRoutine()
        {
            var reachedBottom = false;
            _earlyExit = false;
            var timer = 0f;
            ClawState = ETentacleClawState.Sticky;
            var lowLimit = Machine.ClawMachineBox.LowLimit.position.y - .5f;
            while (!reachedBottom && timer < 10f && !_earlyExit)
            {
                var newPosition = Slider.position + Vector2.down * Config.DropSpeed * Time.fixedDeltaTime;
                newPosition.y = Mathf.Max(newPosition.y, lowLimit);
                Slider.MovePosition(newPosition);
                reachedBottom = Slider.position.y <= lowLimit;
                yield return new WaitForFixedUpdate();
                if (_earlyExit)
                {
                    break;
                }
                timer += Time.fixedDeltaTime;
            }
            yield return new WaitForSeconds(1.5f);
            var reachedTop = false;
            while (!reachedTop)
            {
                // Rises at PickupSpeed, not MoveSpeed as in the enemy routine. The rise has no
                // timer.
                var newPosition = Slider.position + Vector2.up * Config.PickupSpeed * Time.fixedDeltaTime;
                newPosition.y = Mathf.Min(newPosition.y, Machine.ClawMachineBox.StartPosition.position.y);
                Slider.MovePosition(newPosition);
                reachedTop = Slider.position.y >= Machine.ClawMachineBox.StartPosition.position.y;
                yield return new WaitForFixedUpdate();
            }
            yield return new WaitForSeconds(0.25f);
            var reachedDropPoint = false;
            while (!reachedDropPoint)
            {
                var newPosition = Slider.position + Vector2.right * Config.MoveSpeed * Time.fixedDeltaTime;
                newPosition.x = Mathf.Min(newPosition.x, Machine.ClawMachineBox.DropPosition.position.x);
                Slider.MovePosition(newPosition);
                reachedDropPoint = Slider.position.x >= Machine.ClawMachineBox.DropPosition.position.x;
                yield return new WaitForFixedUpdate();
            }
            yield return new WaitForSeconds(0.5f);
            // State changes before release, so each arm's next Update turns segment stickiness off
            // and the segments stop attaching new joints.
            ClawState = ETentacleClawState.NotSticky;
            yield return RightArm.ReleaseItems();
            yield return LeftArm.ReleaseItems();
            yield return MiddleArm.ReleaseItems();
            // The machine is told once all arms have released, and the claw collider is then
            // turned off.
            Machine.OnClawItemsDropped(this);
            DisableClawCollider();
            // Total wait after release is 2.25 s on the last round and 1 s otherwise before the
            // action is reported finished.
            if (Machine.LastRound)
            {
                yield return new WaitForSeconds(2f);
            }
            else
            {
                yield return new WaitForSeconds(0.75f);
            }
            yield return new WaitForSeconds(0.25f);
            Machine.OnClawActionFinished(this);
        }
    }
}
