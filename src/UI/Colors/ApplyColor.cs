/*
 * Sets a Graphic's colour once in Awake from the palette entry chosen by Color, replacing its
 * alpha with Alpha. The graphic is left unchanged while Runtime.Configuration is null.
 */
using Platforms;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Colors
{
    [RequireComponent(typeof(Graphic))]
    [ExecuteInEditMode]
    public class ApplyColor : MonoBehaviour {
        public EColorType Color;
        [Range(0,1)]
        public float Alpha = 1;
        
        private Graphic _graphic;
        public void Awake()
        {
            _graphic = GetComponent<Graphic>();
            if (Runtime.Configuration!=null)
            {
                UnityEngine.Color c = Runtime.Configuration.UIColors.GetColor(Color);
                c.a = Alpha;
                _graphic.color = c;
            }
        }
    }
    
}
