/*
 * Shows one collected item. Init colours its bubble and picks a colour and a sprite from a random
 * generator seeded by the item's seed. It then attaches or updates the effect colour component and
 * loads the use count that Update shows.
 */
using Gameplay.Abilities.ItemEffects;
using Gameplay.Items.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CollectedItemUI : MonoBehaviour
    {
        public Image Image;
        public Image Bubble;
        public CollectedItemData CollectedItem;
        public TextMeshProUGUI AmountLabel;
        public int Count;
        Color _originalColor;

        public void Init(CollectedItemData data)
        {
            CollectedItem = data;
            Bubble.color = data.ItemData.GetBubbleColor();
            // The same seed always gives the same colour and sprite. GetColor must stay before
            // GetImage because both calls draw from this one generator.
            System.Random rand = new System.Random(CollectedItem.ItemData.Seed);
            _originalColor = CollectedItem.ItemData.Setting.GetColor(rand);
            Image.color = _originalColor;
            Sprite image = CollectedItem.ItemData.Setting.GetImage(rand);
            Image.sprite = image;

            UpdateItemEffectColor itemEffect = gameObject.GetComponent<UpdateItemEffectColor>();
            if (itemEffect == null)
            {
                itemEffect = gameObject.AddComponent<UpdateItemEffectColor>();
                itemEffect.Init(CollectedItem.ItemData, Image, true);
            }
            else
            {
                itemEffect.ChangeItem(CollectedItem.ItemData);
            }

            Count = data.UseCount;
        }

        public void Update()
        {
            // The label is blank when one use or fewer remains.
            AmountLabel.text = Count > 1 ? Count.ToString() : "";
        }
    }
}
