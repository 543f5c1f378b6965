/*
 * Colours a Button from the active palette once in Awake, in play and edit mode. Normal uses the
 * foreground colour; selected, highlighted and pressed share the hover colour; disabled uses the
 * disabled colour. Nothing changes while Runtime.Configuration is null.
 */
using Platforms;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Colors
{
    [RequireComponent(typeof(Button))]
    [ExecuteInEditMode]
    public class ApplyButtonColor : MonoBehaviour {
        private Button _button;
        public void Awake()
        {
            _button = GetComponent<Button>();
            AssignColors();
        }

        private void AssignColors()
        {
            if (Runtime.Configuration==null)
            {
                return;
            }
            // ColorBlock is a struct, so it is copied, edited and assigned back for the button to
            // see the change.
            ColorBlock colors = _button.colors;
            colors.normalColor =  Runtime.Configuration.UIColors.GetColor(EColorType.ButtonForegroundColor);
            colors.selectedColor =  Runtime.Configuration.UIColors.GetColor(EColorType.ButtonHoverColor);
            colors.highlightedColor =  Runtime.Configuration.UIColors.GetColor(EColorType.ButtonHoverColor);
            colors.pressedColor =  Runtime.Configuration.UIColors.GetColor(EColorType.ButtonHoverColor);
            colors.disabledColor =  Runtime.Configuration.UIColors.GetColor(EColorType.ButtonDisabledColor);
            _button.colors = colors;
        }
    }
    
}
