/*
 * Hover scaling. Pointer enter tweens the target (this transform, or Other when OtherTransform is
 * set) up to ScaleAmount on X and Y, and pointer exit tweens it back to 1.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class ScaleButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public bool OtherTransform;
        public Transform Other;
        public float ScaleAmount = 1.1f;
        public float ScaleTime = 0.1f;
        public float DescaleTime = 0.2f;

        private Selectable _selectable;
        private Transform _transform;

        private void Awake() {
            _selectable = GetComponent<Selectable>();
            _transform = OtherTransform ? Other : transform;
            _transform.localScale = Vector3.one;
        }

        public void OnPointerEnter(PointerEventData eventData) {
            // A missing Selectable counts as interactable. A non-interactable one does not grow,
            // but pointer exit still scales it back.
            if (_selectable == null || _selectable.interactable) {
                _transform.DOScale(new Vector3(ScaleAmount, ScaleAmount, 1f), ScaleTime);
            }
        }

        public void OnPointerExit(PointerEventData eventData) {
            _transform.DOScale(new Vector3(1f, 1f, 1f), DescaleTime);
        }

        public void OnDisable() {
            // Snaps back on disable so a hidden button does not reappear enlarged.
            _transform.localScale = Vector3.one;
        }
    }
}
