/*
 * Fits an orthographic camera to the screen aspect and eases its size and position toward targets
 * each frame. When not zoomed, the targets are an aspect-fitted size at the origin. When _zoomed
 * is true, CloseUpSize and CloseUpPosition are used instead.
 */
using Gameplay;
using UnityEngine;
using UnityEngine.Serialization;
using Device = UnityEngine.Device;

namespace UI {
    public class SetCameraSize : MonoBehaviour {
        private Camera _camera;
        public float BaseSize = 11f;
        public float CloseUpSize;
        public Vector3 CloseUpPosition;
        private float _targetSize;
        private Vector3 _targetPosition;
        private bool _zoomed;

        private void Awake() {
            _camera = GetComponent<Camera>();
            float aspect = (float) Device.Screen.width / Device.Screen.height;
            // Keeps the visible half-width at BaseSize for aspects up to 16:9 (1.77777) and never
            // goes below the 16:9 size. E.g. BaseSize 11 gives 8.25 at 4:3, about 6.19 at 16:9,
            // and stays about 6.19 at 21:9.
            _camera.orthographicSize = Mathf.Max(BaseSize / aspect , BaseSize / 1.77777f);
            _targetSize = _camera.orthographicSize;
            _targetPosition = new Vector3(0f, 0f, -10f);
            _zoomed = false;
        }

        public void Update() {
            if (_zoomed) {
                _targetSize = CloseUpSize;
                _targetPosition = CloseUpPosition;
            } else {
                // Recomputed every frame, so window resizes are followed.
                float aspect = (float) Device.Screen.width / Device.Screen.height;
                _targetSize = Mathf.Max(BaseSize / aspect , BaseSize / 1.77777f);
                _targetPosition = new Vector3(0f, 0f, -10f);
            }

            // The Lerp factor is 10 times the smoothed frame time. Lerp clamps it at 1, so a very
            // long frame snaps straight to the target.
            transform.position = Vector3.Lerp(transform.position, _targetPosition, Time.smoothDeltaTime * 10f);
            _camera.orthographicSize = Mathf.Lerp(_camera.orthographicSize, _targetSize, Time.smoothDeltaTime * 10f);
        }
    }
}
