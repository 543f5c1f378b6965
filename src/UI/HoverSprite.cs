/*
 * Bobs the object up and down on a sine wave around a base height, using unscaled time so it keeps
 * moving when the time scale is 0. With the defaults it swings ±0.15 units 1.5 times a second.
 * Reposition moves the base height.
 */
using UnityEngine;

namespace UI
{
    public class HoverSprite : MonoBehaviour
    {
        public float Amplitude = 0.15f;
        public float Frequency = 1.5f;

        private Vector3 _startPos;
        
        private void Awake()
        {
            _startPos = transform.position;
        }
        
        private void Update()
        {
            var yOffset = Mathf.Sin(Time.unscaledTime * Frequency * Mathf.PI * 2) * Amplitude;
            transform.position = new(transform.position.x, _startPos.y + yOffset, transform.position.z);
        }

        public void Reposition(Vector3 newPos)
        {
            transform.position = newPos;
            _startPos = newPos;
        }
    }
}
