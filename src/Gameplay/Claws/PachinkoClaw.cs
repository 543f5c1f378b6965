/*
 * PachinkoClaw is a claw that is steered left and right between two x limits on a slider. Its two
 * motorised hinge fingers are driven every physics step toward open or closed by IsOpen, at the
 * shared _speed. A looping move sound fades in while the slider moves more than 0.02 units per
 * step and cuts to silence otherwise. Init must run before FixedUpdate, because it sets Machine
 * and creates the sound. ResetClaw closes the fingers ten times faster around an item placed at
 * ItemPosition; OpenClaw opens them at the normal speed for one second.
 */
using Gameplay.Items;
using UnityEngine;

namespace Gameplay.Claws
{
    public class PachinkoClaw : MonoBehaviour
    {
        public Rigidbody2D Slider;
        public Transform ItemPosition;

        public HingeJoint2D LeftClaw;
        public HingeJoint2D RightClaw;

        public float MoveSpeed;
        public float ClawOpenSpeed;
        /// <summary>
        /// The motor speed used for both opening and closing. Init and OpenClaw reset it to
        /// ClawOpenSpeed; ResetClaw multiplies it by 10.
        /// </summary>
        float _speed;

        /// <summary>
        /// True makes FixedUpdate open the fingers; false closes them.
        /// </summary>
        public bool IsOpen;

        internal PachinkoMachine Machine;
        internal bool HasDropped;
        AudioSource _moveSound;
        /// <summary>
        /// The slider position from the last step, used to measure movement for the sound.
        /// </summary>
        Vector2 _previousSliderPosition;
        float _moveVolume;

        public void Init(PachinkoMachine machine)
        {
            Machine = machine;
            transform.position = machine.PachinkoBox.ClawStartPosition.position;
            Slider.position = machine.PachinkoBox.ClawStartPosition.position;
            _speed = ClawOpenSpeed;
            _moveSound = AudioSystem.StartSoundLoop(Platforms.Runtime.Configuration.AudioSettings.ClawMoveSound, Slider.transform.position);
            _moveSound.volume = 0f;
            _moveSound.Play();
            _previousSliderPosition = Slider.position;
        }

        public void OnDestroy()
        {
            if (_moveSound != null)
            {
                AudioSystem.StopSoundLoop(_moveSound);
            }
        }

        public void FixedUpdate()
        {
            var leftMotorSpeed = 0f;
            var rightMotorSpeed = 0f;

            // For example, MoveSpeed 3 with a step of 0.02 moves 0.06 units, which is over 0.02.
            // The volume then covers 10% of the remaining gap to 1 each step; stopping sets it
            // straight back to 0.
            if (Mathf.Abs(Slider.position.x - _previousSliderPosition.x) - 0.02f > 0f)
            {
                _moveVolume = Mathf.Lerp(_moveVolume, 1f, Time.fixedDeltaTime * 5f);
            }
            else
            {
                _moveVolume = 0f;
            }

            _moveSound.volume = _moveVolume;
            _previousSliderPosition = Slider.position;

            if (IsOpen)
            {
                if (LeftClaw.jointAngle < LeftClaw.limits.max)
                {
                    leftMotorSpeed = _speed;
                }

                if (RightClaw.jointAngle > RightClaw.limits.min)
                {
                    rightMotorSpeed = -_speed;
                }
            }
            else
            {
                if (LeftClaw.jointAngle > LeftClaw.limits.min)
                {
                    leftMotorSpeed = -_speed;
                }

                if (RightClaw.jointAngle < RightClaw.limits.max)
                {
                    rightMotorSpeed = _speed;
                }
            }

            var rightMotor = RightClaw.motor;
            rightMotor.motorSpeed = rightMotorSpeed;
            RightClaw.motor = rightMotor;

            var leftMotor = LeftClaw.motor;
            leftMotor.motorSpeed = leftMotorSpeed;
            LeftClaw.motor = leftMotor;
        }

        /// <summary>
        /// The item's body is put to sleep before it is moved to ItemPosition, and the fingers
        /// close at ten times their speed to catch it.
        /// </summary>
        public void ResetClaw(PachinkoItem item)
        {
            IsOpen = false;
            _speed *= 10f;
            item.Rigidbody2D.Sleep();
            item.transform.position = ItemPosition.position;
        }

        /// <summary>
        /// The claw stays open for one second, then closes again at the normal speed.
        /// </summary>
        public System.Collections.IEnumerator OpenClaw()
        {
            _speed = ClawOpenSpeed;
            IsOpen = true;
            yield return new WaitForSeconds(1f);
            IsOpen = false;
        }

        public void MoveRight(float speedModifier = 1.0f)
        {
            // The limit is only checked before the move, so the last step can pass RightClawLimit
            // by up to one step's distance.
            if (Slider.position.x < Machine.PachinkoBox.RightClawLimit.position.x)
            {
                Slider.MovePosition(Slider.position + Vector2.right * (MoveSpeed * speedModifier * Time.fixedDeltaTime));
            }
        }

        public void MoveLeft(float speedModifier = 1.0f)
        {
            // Mirror of MoveRight; the last step can pass LeftClawLimit by up to one step's
            // distance.
            if (Slider.position.x > Machine.PachinkoBox.LeftClawLimit.position.x)
            {
                Slider.MovePosition(Slider.position - Vector2.right * (MoveSpeed * speedModifier * Time.fixedDeltaTime));
            }
        }
    }
}
