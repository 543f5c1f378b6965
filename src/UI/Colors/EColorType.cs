using System;

namespace UI.Colors
{
    /// <summary>
    /// The palette slots of ColorPalette. Serialized by position, so append only.
    /// </summary>
    [Serializable]
    public enum EColorType
    {
        TextPrimary,
        TextActive,
        ButtonForegroundColor,
        ButtonHoverColor,
        ButtonDisabledColor,
        ButtonBackgroundColor,
        ButtonBackgroundToggledColor,
        ButtonBackgroundDisabledColor
    }
}
