/*
 * Sizes and shows a sprite, tweens it over the given duration, then destroys its GameObject when
 * that duration ends.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CombatSprite : MonoBehaviour
    {
        public Image Sprite;

        public void Init(Sprite sprite, float width, float height, float duration, bool scaleDown)
        {
            Sprite.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            Sprite.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            Sprite.sprite = sprite;

            if (scaleDown)
            {
                // Restores full alpha at once, then shrinks the sprite from three times its size
                // to normal while it fades. Without scaleDown, it fades while growing to double
                // size.
                Sprite.CrossFadeAlpha(1f, 0f, true);
                transform.localScale = Vector3.one * 3f;

                transform.DOScale(Vector3.one,  duration);
                Sprite.DOFade(0, duration);
            }
            else
            {
                Sprite.DOFade(0, duration);
                transform.DOScale(Vector3.one * 2f, duration);
            }

            Destroy(gameObject, duration);
        }
    }
}
