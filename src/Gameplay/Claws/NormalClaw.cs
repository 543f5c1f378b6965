/*
 * NormalClaw is a two-finger claw. Each finger is a motorised hinge, and FixedUpdate sets the
 * motor speeds every physics step from ClawState, driving each finger toward its joint limit and
 * stopping it there. The routines only switch ClawState and motor torque. A pickup opens the claw
 * at picking strength and descends until one of these: it reaches the low limit, items have
 * touched it for more than 1 s, 10 s pass, or it is interrupted. It then closes, waits the closing
 * time, switches to moving strength and rises. The player version also slides to the drop position
 * and opens only when DropTrigger sees items, then ends open briefly and closed.
 */
using System.Collections;
using Gameplay.Claws.Settings;
using UnityEngine;

namespace Gameplay.Claws
{
    public class NormalClaw : Claw
    {
        /// <summary>
        /// The left finger opens toward limits.max; the right finger opens toward limits.min.
        /// </summary>
        public HingeJoint2D LeftClaw;
        public HingeJoint2D RightClaw;
        /// <summary>
        /// Senses items during the descent.
        /// </summary>
        public Collider2D PickupTrigger;
        /// <summary>
        /// Checked at the drop point to decide whether anything is held.
        /// </summary>
        public Collider2D DropTrigger;

        /// <summary>
        /// Read every physics step by FixedUpdate.
        /// </summary>
        internal EClawState ClawState;
        /// <summary>
        /// Set by InterruptCommand; each routine clears it before descending.
        /// </summary>
        bool _interrupt;

        internal NormalClawSettings Config => this.Data.Setting.NormalClawSettings;

        /// <summary>
        /// Starts closed with picking torque.
        /// </summary>
        protected override void Init()
        {
            RopeRenderer.enabled = false;
            ClawState = EClawState.Closed;
            SetClawStrength(Config.ClawStrengthPicking);
        }

        /// <summary>
        /// JointMotor2D is a struct, so the motor is copied, changed and assigned back; changing
        /// the property's copy in place would not compile.
        /// </summary>
        void SetClawStrength(float strength)
        {
            var leftMotor = LeftClaw.motor;
            leftMotor.maxMotorTorque = strength;
            LeftClaw.motor = leftMotor;

            var rightMotor = RightClaw.motor;
            rightMotor.maxMotorTorque = strength;
            RightClaw.motor = rightMotor;
        }

        /// <summary>
        /// Each finger gets speed only while it has not reached the limit for the current state.
        /// For example, if Open and the left angle is 10 with limits.max 45, its speed is
        /// ClawOpenSpeed. At 45 its speed drops to 0.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();

            var leftMotorSpeed = 0f;
            var rightMotorSpeed = 0f;
            if (ClawState == EClawState.Open)
            {
                if (LeftClaw.jointAngle < LeftClaw.limits.max)
                {
                    leftMotorSpeed = Config.ClawOpenSpeed;
                }

                if (RightClaw.jointAngle > RightClaw.limits.min)
                {
                    rightMotorSpeed = -Config.ClawOpenSpeed;
                }
            }
            else if (ClawState == EClawState.Closed)
            {
                if (LeftClaw.jointAngle > LeftClaw.limits.min)
                {
                    leftMotorSpeed = -Config.ClawCloseSpeed;
                }

                if (RightClaw.jointAngle < RightClaw.limits.max)
                {
                    rightMotorSpeed = Config.ClawCloseSpeed;
                }
            }

            // The struct copy and assign-back is needed here too, for the same reason as in
            // SetClawStrength.
            var rightMotor = RightClaw.motor;
            rightMotor.motorSpeed = rightMotorSpeed;
            RightClaw.motor = rightMotor;

            var leftMotor = LeftClaw.motor;
            leftMotor.motorSpeed = leftMotorSpeed;
            LeftClaw.motor = leftMotor;
        }

        /// <summary>
        /// The enemy routine; the descent is the same as in ClawMachinePickUpRoutine, but it rises
        /// at MoveSpeed to the spawn point with the top wall turned off.
        /// </summary>
        public override IEnumerator EnemyClawRoutine(Vector2 startPosition)
        {
            yield return MoveToCustomStartPosition(startPosition);

            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(false);


            var reachedBottom = false;
            var activatedTrigger = false;
            var timer = 0f;
            var triggerTimer = 0f;
            _interrupt = false;
            ClawState = EClawState.Open;
            SetClawStrength(Config.ClawStrengthPicking);
            var lowLimit = Machine.ClawMachineBox.LowLimit.position.y;
            while (!reachedBottom && !activatedTrigger && timer < 10f && !_interrupt)
            {
                var newPosition = Slider.position + Vector2.down * (Config.DropSpeed * Time.fixedDeltaTime);
                newPosition.y = Mathf.Max(newPosition.y, lowLimit);
                Slider.MovePosition(newPosition);

                reachedBottom = Slider.position.y <= lowLimit;

                // Sampled before the physics step and judged after it. Any step without contact
                // resets triggerTimer, so contact must last more than 1 s without a break.
                var triggered = PickupTrigger.IsTouchingLayers(Platforms.Runtime.Configuration.ItemsLayerMask);
                yield return new WaitForFixedUpdate();

                if (_interrupt) break;
                if (triggered)
                {
                    triggerTimer += Time.fixedDeltaTime;
                    if (triggerTimer > 1f)
                        activatedTrigger = true;
                }
                else
                {
                    triggerTimer = 0f;
                }

                timer += Time.fixedDeltaTime;
            }

            // Closing happens however the descent ended, including after an interrupt or a
            // timeout.
            ClawState = EClawState.Closed;

            // Waiting before the torque switch lets the fingers close with picking strength first.
            yield return new WaitForSeconds(Data.Setting.NormalClawSettings.ClawClosingTime);

            // Moving strength is used while the claw carries items.
            SetClawStrength(Config.ClawStrengthMoving);

            var reachedTop = false;
            while (!reachedTop)
            {
                var newPosition = Slider.position + Vector2.up * (Config.MoveSpeed * Time.fixedDeltaTime);
                newPosition.y = Mathf.Min(newPosition.y, Machine.ClawMachineBox.EnemyClawSpawnPoint.position.y);
                Slider.MovePosition(newPosition);

                reachedTop = Slider.position.y >= Machine.ClawMachineBox.EnemyClawSpawnPoint.position.y;
                yield return new WaitForFixedUpdate();
            }


            // Puts back the top wall that was turned off for the rise.
            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(true);
            yield return new WaitForSeconds(.25f);
        }

        protected override void Drop()
        {
            StartCoroutine(ClawMachinePickUpRoutine());
        }

        public override void InterruptCommand()
        {
            _interrupt = true;
        }

        /// <summary>
        /// A freshly spawned claw opens its fingers.
        /// </summary>
        protected override IEnumerator OnClawSpawned()
        {
            ClawState = EClawState.Open;
            yield return true;
        }

        /// <summary>
        /// The player's sequence, ending at DropPosition x before the drop check.
        /// </summary>
        IEnumerator ClawMachinePickUpRoutine()
        {
            var reachedBottom = false;
            var activatedTrigger = false;
            var timer = 0f;
            var triggerTimer = 0f;
            _interrupt = false;
            ClawState = EClawState.Open;
            SetClawStrength(Config.ClawStrengthPicking);
            var lowLimit = Machine.ClawMachineBox.LowLimit.position.y;
            while (!reachedBottom && !activatedTrigger && timer < 10f && !_interrupt)
            {
                var newPosition = Slider.position + Vector2.down * (Config.DropSpeed * Time.fixedDeltaTime);
                newPosition.y = Mathf.Max(newPosition.y, lowLimit);
                Slider.MovePosition(newPosition);

                reachedBottom = Slider.position.y <= lowLimit;

                var triggered = PickupTrigger.IsTouchingLayers(Platforms.Runtime.Configuration.ItemsLayerMask);
                yield return new WaitForFixedUpdate();

                if (_interrupt) break;
                if (triggered)
                {
                    triggerTimer += Time.fixedDeltaTime;
                    if (triggerTimer > 1f)
                        activatedTrigger = true;
                }
                else
                {
                    triggerTimer = 0f;
                }

                timer += Time.fixedDeltaTime;
            }
           
            ClawState = EClawState.Closed;

            yield return new WaitForSeconds(Data.Setting.NormalClawSettings.ClawClosingTime);

            SetClawStrength(Config.ClawStrengthMoving);

            var reachedTop = false;
            while (!reachedTop)
            {
                // Rises at PickupSpeed to StartPosition, which is a different target from the
                // enemy routine's spawn point.
                var newPosition = Slider.position + Vector2.up * (Config.PickupSpeed * Time.fixedDeltaTime);
                newPosition.y = Mathf.Min(newPosition.y, Machine.ClawMachineBox.StartPosition.position.y);
                Slider.MovePosition(newPosition);

                reachedTop = Slider.position.y >= Machine.ClawMachineBox.StartPosition.position.y;
                yield return new WaitForFixedUpdate();
            }

            yield return new WaitForSeconds(.25f);

            var reachedDropPoint = false;
            while (!reachedDropPoint)
            {
                var newPosition = Slider.position + Vector2.right * (Config.MoveSpeed * Time.fixedDeltaTime);
                newPosition.x = Mathf.Min(newPosition.x, Machine.ClawMachineBox.DropPosition.position.x);
                Slider.MovePosition(newPosition);

                reachedDropPoint = Slider.position.x >= Machine.ClawMachineBox.DropPosition.position.x;
                yield return new WaitForFixedUpdate();
            }

            // Only when DropTrigger touches items does the claw open, report a drop and lose its
            // collider. An empty claw skips this whole block.
            if (DropTrigger.IsTouchingLayers(Platforms.Runtime.Configuration.ItemsLayerMask))
            {
                yield return new WaitForSeconds(.5f);
                ClawState = EClawState.Open;
                Machine.OnClawItemsDropped(this);
                DisableClawCollider();
                if(Machine.LastRound)
                {
                    // Holds 2 s on the last round and 0.25 s otherwise.
                    yield return new WaitForSeconds(2f);
                }
                else
                {
                    yield return new WaitForSeconds(.25f);
                }
            }

            // Both paths leave the claw open for a final 0.25 s; for an empty claw this is the
            // only time it opens.
            if (ClawState != EClawState.Open)
            {
                ClawState = EClawState.Open;
            }

            yield return new WaitForSeconds(.25f);
            // The claw is closed again before the machine is told the action is finished.
            ClawState = EClawState.Closed;
            Machine.OnClawActionFinished(this);
        }

        /// <summary>
        /// FixedUpdate handles each of the two values.
        /// </summary>
        public enum EClawState
        {
            Open,
            Closed
        }
    }
}
