/*
 * One cell of a DynamicItemList. It shows a sprite over a colored background and holds the
 * arbitrary object it represents. Pointer enter, exit and click are forwarded to the parent list.
 * Each frame the cell reads the parent's hovered and selected items to set its own flags and to
 * show or hide its selection border. Init must run before Update, because Update reads ParentList.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class DynamicItemListElement : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// Target scale, and tween durations in seconds, used only when ScaleOnHover is on.
        /// </summary>
        public float ScaleAmount = 1.1f;
        public float ScaleTime = 0.1f;
        public float DescaleTime = 0.2f;
        
        /// <summary>
        /// Both flags are recomputed from the parent list every frame, so values written from
        /// outside do not last.
        /// </summary>
        public bool IsHovered;
        public bool IsSelected;
        
        public Image Image;
        public Image Background;
        
        internal DynamicItemList ParentList;
        internal object Element;
        public Image SelectionBorder;
        
        
        [SerializeField]
        public bool ScaleOnHover = false;
        
        public void Init<T>(T element ,Sprite image, Sprite bgSprite, Color backgroundColor, Material spriteMaterial, DynamicItemList parentList)
        {
            Element = element;
            ParentList = parentList;
            IsHovered = false;
            IsSelected = false;
            Image.sprite = image;
            Image.material = spriteMaterial;
            Background.color = backgroundColor;
            Background.sprite = bgSprite;
        }
        
        public void UpdateVisuals(Sprite image, Sprite bgSprite, Color backgroundColor, Material spriteMaterial)
        {
            Image.sprite = image;
            Background.sprite = bgSprite;
            Background.color = backgroundColor;
            Image.material = spriteMaterial;
        }

        public void Update()
        {
            IsHovered = ParentList.HoveredItem == this;
            IsSelected = ParentList.SelectedItem == this;

            if (IsSelected)
            {
                if (SelectionBorder)
                {
                    // A zero duration applies the alpha at once instead of fading it.
                    SelectionBorder.CrossFadeAlpha(1f, 0f, true);
                }
            }
            else
            {
                if (SelectionBorder)
                {
                    SelectionBorder.CrossFadeAlpha(0f, 0f, true);
                }
            }
        }


        /// <summary>
        /// Clears the flags and hides the border, so a re-enabled cell does not show an old
        /// highlight before its next Update.
        /// </summary>
        public void OnDisable()
        {
            IsHovered = false;
            IsSelected = false;
            if (SelectionBorder)
            {
                SelectionBorder.CrossFadeAlpha(0f, 0f, true);
            }
        }
        

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (ScaleOnHover)
            {
                // Scales only x and y to ScaleAmount and keeps z at 1.
                transform.DOScale(new Vector3(ScaleAmount,ScaleAmount,1), ScaleTime);
            }
            ParentList.SetHoveredItem(this);
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            if (ScaleOnHover)
            {
                transform.DOScale(new Vector3(1,1,1), DescaleTime);
            }

            // Clears the parent's hover whichever cell is currently recorded as hovered.
            ParentList.SetHoveredItem(null);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            ParentList.SetSelectedItem(this);
        }
        
    }
}
