// Stand-in for the engine's UI graphics (UnityEngine.UI): Graphic and Image, state only.
using DG.Tweening;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private static Material _defaultMaterial;
        private Material _material;
        private Tween _crossFade;

        public virtual Color color { get; set; } = Color.white;

        public virtual Material material
        {
            get => _material != null ? _material : _defaultMaterial ??= new Material("Default UI Material");
            set => _material = value;
        }

        public RectTransform rectTransform => gameObject.EnsureRectTransform();

        /// <summary>Stand-in for the canvas renderer's alpha that CrossFadeAlpha tweens (color is left as it is).</summary>
        internal float CanvasAlpha { get; set; } = 1f;

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            _crossFade?.Kill();
            _crossFade = DOTween.Make(this, () => CanvasAlpha, a => CanvasAlpha = a, (s, t) => s + (alpha - s) * t, duration).SetEase(Ease.Linear).SetUpdate(ignoreTimeScale);
        }
    }

    public class Image : Graphic
    {
        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }

        /// <summary>Sizes the rect to the sprite's size in pixels.</summary>
        public void SetNativeSize()
        {
            if (sprite != null)
            {
                rectTransform.sizeDelta = sprite.rect.size;
            }
        }
    }
}
