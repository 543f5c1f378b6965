/*
 * Shows one paw slot: the paw's image at full colour, or, when given null, the empty paw sprite
 * tinted with the empty colour.
 */
using Gameplay.Items.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class HighscorePawItem : MonoBehaviour
    {
        public Image Icon;
        public Sprite EmptyPaw;
        public Color EmptyPawColor;

        public void Init(PickupItemSetting paw)
        {
            if (paw != null)
            {
                Icon.sprite = paw.GetImage();
                Icon.color = Color.white;
            }
            else
            {
                Icon.sprite = EmptyPaw;
                Icon.color = EmptyPawColor;
            }
        }
    }
}
