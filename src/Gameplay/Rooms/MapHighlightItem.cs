/*
 * One icon in a node's highlight list. Init shows the highlight's sprite, and hovering the icon
 * shows its title and description in the shared mouse tooltip until the pointer leaves. Init must
 * run before any hover.
 */
using Gameplay.Rooms.Settings;
using UnityEngine;
using UnityEngine.EventSystems;
using UI.Colors;
using UnityEngine.UI;
using Utils;
using Platforms;

namespace Gameplay.Rooms
{
    public class MapHighlightItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Image Image;

        private MapHighlight _highlight;
        
        public void Init(MapHighlight highlight)
        {
            _highlight = highlight;
            
            Image.sprite = _highlight.Sprite;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Runtime.Instance.MouseToolTip.Show(_highlight.Title, _highlight.Description, false);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Runtime.Instance.MouseToolTip.Hide();
        }
    }
}
