/*
 * Spins the object about Z at RotationSpeed degrees per second of unscaled time, so a timeScale of
 * zero does not stop it.
 */
using UnityEngine;

namespace UI {
    public class RotateSprite : MonoBehaviour {
        public float RotationSpeed;
        
        public void Update() {
            transform.Rotate(0f, 0f, Time.unscaledDeltaTime * RotationSpeed);
        }
    }
}
