/*
 * Plays the wheel click sound on peg contact at most once per 0.25 s of game time, so bursts of
 * hits give one click.
 */
using Platforms;
using UnityEngine;

namespace Gameplay.Boxes
{
    public class LuckyWheelPeg : MonoBehaviour
    {
        private double _lastSoundTime;
        
        public void OnCollisionEnter2D(Collision2D col)
        {
            if (Time.time - _lastSoundTime > .25)
            {
                AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.LuckyWheelSpinClick);
                _lastSoundTime = Time.time;
            }
        }
    }
}
