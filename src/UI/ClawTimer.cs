/*
 * Fills an image to a given fraction and tints it from a gradient at that fraction.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ClawTimer : MonoBehaviour
    {
        public Image Fill;
        public Gradient Color;

        public void UpdatePercentage(float value)
        {
            Fill.fillAmount = value;
            Fill.color = Color.Evaluate(value);
        }
    }
}
