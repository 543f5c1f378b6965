/*
 * Fills a large enemy panel with name, description, effect list and an animated idle image. When
 * the shiny form is unlocked, a tilted shiny variant appears beside it. Update hides both animated
 * images while the runtime's ItemDetails view is shown, and opens that view for this enemy when
 * ShowDetailsButton is clicked.
 */
using Gameplay.Enemies.Settings;
using static Platforms.Runtime;
using UnityEngine;
using TMPro;

namespace UI
{
    public class BigEnemyDisplay : MonoBehaviour
    {
        public AnimatedCharacter Image;
        public AnimatedCharacter ShinyImage;

        public RectTransform ShinyImageParent;
        public RectTransform NormalImageParent;
        
        public TextMeshProUGUI NameLabel;
        public TextMeshProUGUI DescriptionLabel;

        public ItemPropertyListDisplay EffectList;
        
        public ExposedButton ShowDetailsButton;

        internal EnemySetting Enemy;
        
        public void Init(EnemySetting enemy)
        {
            Enemy = enemy;
            NameLabel.text = enemy.Name.ToString();

            Image.Init(enemy);
            
            // When the shiny form is unlocked, the normal and shiny images are tilted +10 and -10
            // degrees on z. Otherwise both tilts are reset to 0, so a reused panel does not keep
            // them.
            if(ProgressData.IsShinyUnlocked(enemy))
            {
                Vector3 angles = NormalImageParent.localEulerAngles;
                angles.z = 10f;
                NormalImageParent.localEulerAngles = angles;
            
                angles = ShinyImageParent.localEulerAngles;
                angles.z = -10f;
                ShinyImageParent.localEulerAngles = angles;
                
                ShinyImageParent.gameObject.SetActive(true);
                ShinyImage.gameObject.SetActive(true);
                ShinyImage.Init(enemy, true);
            }
            else
            {
                Vector3 angles = NormalImageParent.localEulerAngles;
                angles.z = 0;
                NormalImageParent.localEulerAngles = angles;
            
                angles = ShinyImageParent.localEulerAngles;
                angles.z = 0;
                ShinyImageParent.localEulerAngles = angles;
                
                // Only the parent is hidden. Update later reactivates ShinyImage itself, but it
                // stays invisible and its Update does not run under an inactive parent.
                ShinyImageParent.gameObject.SetActive(false);
            }

            DescriptionLabel.text = enemy.Description.ToString();

            EffectList.Init(Enemy);
        }
        
        private void Update()
        {
            Image.gameObject.SetActive(!Platforms.Runtime.Instance.ItemDetails.IsShown());
            ShinyImage.gameObject.SetActive(!Platforms.Runtime.Instance.ItemDetails.IsShown());

            // ShowDetailsButton may be null. The details open only when they are not already
            // shown.
            if (ShowDetailsButton != null
                && ShowDetailsButton.Clicked(true, true)
                && !Platforms.Runtime.Instance.ItemDetails.IsShown())
            {
                Platforms.Runtime.Instance.ItemDetails.Init(Enemy, DescriptionLabel);
            }
        }
    }
}
