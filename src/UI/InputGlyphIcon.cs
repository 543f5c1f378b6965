/*
 * Shows the input glyph for the chosen Rewired action, fetched again every frame so it follows
 * whatever glyph the runtime currently returns. The image is disabled when DontShowInMouseMode is
 * set or when no glyph comes back.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class InputGlyphIcon: MonoBehaviour
    {
        [ActionIdProperty(typeof(RewiredConsts.Action))]
        public int Action = 6;
        public Image Sprite;
        public bool DontShowInMouseMode;

        public void Start()
        {
            Sprite.sprite = Platforms.Runtime.Instance.GetButtonGlyph(Action);
        }
        
        public void Update()
        {
            Sprite.sprite = Platforms.Runtime.Instance.GetButtonGlyph(Action);
            
            if (DontShowInMouseMode || Sprite.sprite == null)
            {
                Sprite.enabled = false;
            }
            else
            {
                Sprite.enabled = true;
            }
        }
    }
}
