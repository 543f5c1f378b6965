using System.Collections;
using DG.Tweening;
using Lean.Pool;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
    /// <summary>
    /// Floating number spawned from the pool by CombatNumberDisplay: grows to full size from the
    /// given scale, rises, fades and returns to the pool.
    /// </summary>
    public class CombatNumber : MonoBehaviour
    {
        public TextMeshProUGUI Label;
        public Image Icon;
        public float GrowTime = 0.2f;
        public float RiseDistance = 1f;
        public float Duration = 1f;

        public void Init(double number, Color color, float scale, bool showSign)
        {
            Init(number, color, null, scale, showSign);
        }

        /// <summary>
        /// With showSign a positive number reads "+5"; negative numbers always carry their sign.
        /// </summary>
        public void Init(double number, Color color, Sprite icon, float scale, bool showSign)
        {
            StopAllCoroutines();
            transform.DOKill();
            Label.text = (showSign && number > 0 ? "+" : "") + number.ToCompactNumberString();
            Label.color = color;
            Icon.sprite = icon;
            Icon.gameObject.SetActive(icon != null);

            transform.localScale = new Vector3(scale, scale, scale);
            transform.DOScale(Vector3.one, GrowTime);
            transform.DOMove(transform.position + Vector3.up * RiseDistance, Duration);
            Label.DOFade(0, Duration);
            StartCoroutine(DespawnAfterDuration());
        }

        private IEnumerator DespawnAfterDuration()
        {
            yield return new WaitForSeconds(Duration);
            LeanPool.Despawn(gameObject);
        }
    }
}
