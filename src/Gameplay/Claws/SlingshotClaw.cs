/*
 * Runs a slingshot claw that aims a ball by rotating, previews its flight, and fires it into the
 * machine. While the state is Aiming, Update draws a predicted path from the same impulse that
 * LaunchBall later applies. Drop stops the charge loop and runs LaunchBall, then tells the machine
 * the action is finished. LaunchBall tracks the main ball plus any split balls that SlingshotBall
 * spawns through CreateNewBall, and destroys them as they finish or when a time limit runs out.
 * Every ball reports collected items through OnItemCollected into a shared list, which
 * GetItemsCollectedByEnemy returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Gameplay.Claws.Settings;
using Gameplay.Items;
using UnityEngine;
using static Platforms.Runtime;

namespace Gameplay.Claws
{
    public class SlingshotClaw : Claw
    {
        public SlingshotBall Ball;
        public SlingshotBall BallPrefab;
        public Transform SlingshotFork;
        public Transform Sling;
        public LineRenderer TrajectoryLine;
        public LineRenderer LeftLine;
        public LineRenderer RightLine;
        public Transform RightLineStart;
        public Transform RightLineEnd;
        public Transform LeftLineStart;
        public Transform LeftLineEnd;
        public LayerMask TrajectoryCollision;
        /// <summary>
        /// The loop simulates TrajectorySteps - 1 steps, so 30 steps of 0.05 s look about 1.45 s
        /// ahead.
        /// </summary>
        public int TrajectorySteps = 30; 
        public float TrajectoryTimeStep = 0.05f;

        internal ESlingshotState State;
        /// <summary>
        /// This buffer is reused between frames; its size of TrajectorySteps + 1 equals the most
        /// points one prediction can produce.
        /// </summary>
        private Vector3[] trajectoryPoints;
        internal SlingShotClawSettings Config => Data.Setting.SlingShotClawSettings;
        public Transform Rotator;
        
        private float _targetRotation;
        private float _currentRotation;
        /// <summary>
        /// Holds the main ball and every split ball. LaunchBall polls and destroys them, and
        /// OnDestroy clears any left over.
        /// </summary>
        private List<SlingshotBall> _activeBalls;
        private List<PickupItem> _collectedItems;
        private AudioSource _chargeLoop;
        private bool _usedByEnemy;
        
        protected override void Init()
        {
            _activeBalls = new List<SlingshotBall>();
            _collectedItems = new List<PickupItem>();
            State = ESlingshotState.Spawning;
            LeftLine.positionCount = 2;
            RightLine.positionCount = 2;
            RightLine.enabled = false;
            LeftLine.enabled = false;
            _targetRotation = 0;
            _currentRotation = 0;
            
            _usedByEnemy = false;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_chargeLoop != null)
            {
                AudioSystem.StopSoundLoop(_chargeLoop);
            }

            if (_activeBalls != null)
            {
                // Launched balls are unparented from the claw, so they have to be destroyed
                // explicitly here.
                foreach (var ball in _activeBalls.ToList())
                {
                    Destroy(ball.gameObject);
                }
            }

            _activeBalls = new List<SlingshotBall>();
        }

        protected override void Drop()
        {   
            AudioSystem.StopSoundLoop(_chargeLoop);
            AudioSystem.PlaySoundEffect(Configuration.AudioSettings.SlingshotShootSound);
            StartCoroutine(ClawRoutine());
        }

        public void CreateNewBall(Vector2 position, Quaternion rotation, Vector2 force)
        {
            var ball = Instantiate(BallPrefab, position, rotation);
            // Split balls inherit the claw's settings, enemy flag and collect callback, so their
            // hits are credited the same way as the main ball's.
            ball.Launch(this, Machine, Config, force, _usedByEnemy, OnItemCollected);
            _activeBalls.Add(ball);
        }

        private void OnItemCollected(PickupItem item)
        {
            _collectedItems.Add(item);
        }

        public override IEnumerator EnemyClawRoutine(Vector2 startPosition)
        {
            _usedByEnemy = true;
            yield return MoveToStartPosition();
            // This picks a random integer from -120 to 119. The loop then waits until the smoothed
            // angle is within 1 degree of it, so the ball leaves at the chosen aim.
            _targetRotation = UnityEngine.Random.Range(-120, 120);
            while (Mathf.Abs(_targetRotation - _currentRotation) > 1f)
            {
                yield return true;
            }
            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(false);
            yield return new WaitForSeconds(1f);
            yield return LaunchBall();
            
            var reachedTop = false;
            while (reachedTop == false)
            {
                var movementVector = Slider.position + Vector2.up * Data.Setting.VerticalSpeed * Time.fixedDeltaTime;
                movementVector.y = Mathf.Min(movementVector.y, Machine.ClawMachineBox.EnemyClawSpawnPoint.position.y);
                Slider.MovePosition(movementVector);
                reachedTop = Slider.position.y >= Machine.ClawMachineBox.EnemyClawSpawnPoint.position.y;
                yield return new WaitForFixedUpdate();
            }
            
            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.25f);
        }

        public override List<PickupItem> GetItemsCollectedByEnemy()
        {
            return _collectedItems;
        }

        private IEnumerator ClawRoutine()
        {
            // The machine is told only after every ball has finished or the time limit has run
            // out.
            yield return LaunchBall();
            
            Machine.OnClawActionFinished(this);
        }
        
        private IEnumerator LaunchBall()
        {
            State = ESlingshotState.Shooting;
            // The sling tweens back to rest, and its normalized local offset, negated, becomes the
            // shake strength. The ball fires along its own down axis at BallLaunchSpeed, the same
            // impulse the trajectory preview used.
            Sling.DOLocalMove(Vector3.zero, 0.1f);
            var localPosition = Sling.localPosition;
            var shakeDir = localPosition.normalized;
            Ball.Launch(this, Machine, Config, -Ball.transform.up * Config.BallLaunchSpeed, _usedByEnemy, OnItemCollected);
            _activeBalls.Add(Ball);
            yield return new WaitForSeconds(0.1f);
            Sling.DORotate(new Vector3(0, 0, -180), 2f, RotateMode.Fast);
            Sling.DOShakePosition(2f, -shakeDir, 5, 0f);
            // The aim re-centers while the balls are in flight.
            _targetRotation = 0;
            var timer = 0f;
            
            // Each fixed step destroys the finished balls. The wait ends when none are left or
            // after 15 s of fixed-step time; any leftovers are then destroyed and the list is
            // replaced.
            while (_activeBalls.Any() && timer < 15f)
            {
                timer += Time.fixedDeltaTime;
                foreach (var ball in _activeBalls.ToList())
                {
                    if (ball.HasFinished)
                    {
                        _activeBalls.Remove(ball);
                        Destroy(ball.gameObject);
                    }
                }

                yield return new WaitForFixedUpdate();
            }
            
            foreach (var ball in _activeBalls.ToList())
            {
                Destroy(ball.gameObject);
            }

            _activeBalls = new List<SlingshotBall>();
        }

        protected override IEnumerator OnClawSpawned()
        {
            State = ESlingshotState.Aiming;
            // The charge loop plays from the start of aiming until Drop stops it.
            _chargeLoop = AudioSystem.StartSoundLoop(Configuration.AudioSettings.SlingshotLoopSound, transform.position);
            yield return true;
        }

        public override void InterruptCommand()
        {
            
        }

        public override void Update()
        {
            base.Update();
            // The trajectory shows only while aiming, but the two sling lines are redrawn every
            // frame so they follow their end transforms.
            TrajectoryLine.enabled = State == ESlingshotState.Aiming;
            if (State == ESlingshotState.Aiming)
            {
                ShowTrajectory(-Ball.transform.up * Config.BallLaunchSpeed);
            }

            RightLine.enabled = true;
            LeftLine.enabled = true;
            LeftLine.positionCount = 2;
            RightLine.SetPosition(0, RightLineStart.position);
            RightLine.SetPosition(1, RightLineEnd.position);
            LeftLine.SetPosition(0, LeftLineStart.position);
            LeftLine.SetPosition(1, LeftLineEnd.position);
            
            _currentRotation = Mathf.Lerp(_currentRotation, _targetRotation, Time.fixedDeltaTime * 10);
            // The fork turns a quarter as far as the rotator, so a rotator angle of 40 puts the
            // fork at 10.
            SlingshotFork.localEulerAngles = new Vector3(0, 0, _currentRotation * 0.25f);
            Rotator.localEulerAngles = new Vector3(0, 0, _currentRotation);
        }

        public override void MoveRight(float speedModifier = 1f)
        {
            // Right lowers the angle and left raises it, scaled by the fixed step and clamped to
            // ±120.
            _targetRotation -= Config.RotationSpeed * speedModifier * Time.fixedDeltaTime;
            _targetRotation = Mathf.Max(-120, _targetRotation);
        }

        public override void MoveLeft(float speedModifier = 1f)
        {
            _targetRotation += Config.RotationSpeed * speedModifier * Time.fixedDeltaTime;
            _targetRotation = Mathf.Min(120, _targetRotation);
        }
        
        public void ShowTrajectory(Vector2 plannedImpulse)
        {
            TrajectoryLine.enabled = true;

            Vector2 ballPosition = Ball.Rigidbody.position;
            // An impulse on a body at rest changes its velocity by impulse over mass; Launch zeros
            // the velocity first, so this is the launch velocity.
            Vector2 currentVelocity = plannedImpulse / Ball.Rigidbody.mass;
            Vector2 gravity = Physics2D.gravity * Ball.Rigidbody.gravityScale;

            float ballRadius = Ball.Collider.radius;
            
            if (trajectoryPoints == null || trajectoryPoints.Length != TrajectorySteps + 1) 
            {
                trajectoryPoints = new Vector3[TrajectorySteps + 1];
            }

            TrajectoryLine.positionCount = 0;
            trajectoryPoints[0] = ballPosition;
            int trajectoryPointCount = 1;

            for (int i = 1; i < TrajectorySteps; i++) 
            {
                // Each step follows the physics order: add gravity, apply the damping factor
                // clamp01(1 - damping * dt), then move. With damping 0.5 and dt 0.05 the factor is
                // 0.975.
                currentVelocity += gravity * TrajectoryTimeStep;
                currentVelocity *= Mathf.Clamp01(1f - Ball.Rigidbody.linearDamping * TrajectoryTimeStep);

                Vector2 nextPosition = ballPosition + currentVelocity * TrajectoryTimeStep;

                Vector2 moved = nextPosition - ballPosition;
                float distance = moved.magnitude;

                if (distance > 0f) 
                {
                    Vector2 direction = moved / distance;

                    // The cast uses the ball's radius, so the path stops where the ball's edge
                    // touches, not its center.
                    RaycastHit2D hit = Physics2D.CircleCast(ballPosition, ballRadius, direction, distance, TrajectoryCollision);

                    if (hit.collider != null) 
                    {
                        // The contact is pulled back by 0.001, and a marker is placed min(15% of
                        // the step, 0.05) before it. For a step of 0.2 with a hit 0.1 away, the
                        // contact lands at 0.099 and the marker at 0.069.
                        float travelAlongDir = Mathf.Max(hit.distance - 0.001f, 0f);

                        Vector2 contactPoint = ballPosition + direction * travelAlongDir;

                        float offset = Mathf.Min(0.15f * distance, 0.05f);
                        float markerAlongDir = Mathf.Max(travelAlongDir - offset, 0f);

                        if (markerAlongDir > 0f) 
                        {
                            trajectoryPoints[trajectoryPointCount++] = ballPosition + direction * markerAlongDir;
                        }

                        trajectoryPoints[trajectoryPointCount++] = contactPoint;
                        // The point count is at most 1 + (TrajectorySteps - 2) + 2 =
                        // TrajectorySteps + 1, which fits the buffer.
                        break;
                    }
                }

                ballPosition = nextPosition;
                trajectoryPoints[trajectoryPointCount++] = ballPosition;
            }

            TrajectoryLine.positionCount = trajectoryPointCount;
            for (int i = 0; i < trajectoryPointCount; i++) 
            {
                TrajectoryLine.SetPosition(i, trajectoryPoints[i]);
            }
        }
    }
}
