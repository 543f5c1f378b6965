/*
 * Fills a fighter panel with name, description and the fighter perk's image.
 */
using Gameplay.Fighters.Settings;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI
{
    public class BigFighterDisplay : MonoBehaviour
    {
        public Image Image;
        public TextMeshProUGUI NameLabel;
        public TextMeshProUGUI DescriptionLabel;

        public void Init(FighterSetting fighter)
        {
            NameLabel.text = fighter.Name.ToString();
            DescriptionLabel.text = fighter.Description.ToString();

            Image.sprite = fighter.FighterPerk.Image;
            // Native size is applied first, so the 0.7 scale is relative to the sprite's pixel
            // size. A 200x100 sprite shows at 140x70.
            Image.SetNativeSize();
            Image.preserveAspect = true;
            Image.rectTransform.localScale = Vector3.one * 0.7f;
        }
    }
}
