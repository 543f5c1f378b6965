// Stand-in for the engine's UI layout components (UnityEngine.UI): state only, no layout pass.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained = 0,
            MinSize = 1,
            PreferredSize = 2,
        }

        public FitMode horizontalFit { get; set; }
    }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1f;
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        private float _verticalNormalizedPosition;

        public RectTransform content;
        public RectTransform viewport;

        /// <summary>
        /// A stored value only; Unity derives it from the content and viewport bounds.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get => _verticalNormalizedPosition;
            set => _verticalNormalizedPosition = Mathf.Clamp01(value);
        }
    }
}
