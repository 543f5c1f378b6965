/*
 * Picks the sprite shown for a Rewired controller element. A GlyphSet matches its ButtonGlyph
 * entries by KeyCode for keyboard sets, converting the element ID through Rewired's keyboard, and
 * by element ID for other controllers; the matching entry then chooses a sprite for the requested
 * axis range.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using Gameplay;

namespace Platforms.InputGlyphs
{
    [Serializable]
    public class GlyphSet : ScriptableObjectGUID
    {
        public bool IsKeyboard;
        public List<ButtonGlyph> Glyphs = new();
        public string[] ControllerGUIDs;
        public bool IsDefault = false;

        public Sprite GetGlyph(int elementIdentifierId, AxisRange axisRange)
        {
            if (Glyphs == null)
                return null;

            ButtonGlyph glyph = null;

            if (this.IsKeyboard)
            {
                KeyCode key = ReInput.controllers.Keyboard.GetKeyCodeById(elementIdentifierId);
                // The first matching entry wins, so later duplicates are never reached, and no
                // match yields a null sprite.
                glyph = Glyphs.FirstOrDefault(g => g.Key == key);
            }
            else
            {
                glyph = Glyphs.FirstOrDefault(g => g.ElementIdentifierId == elementIdentifierId);
            }

            if (glyph != null)
            {
                return glyph.GetGlyph(axisRange);
            }
            else
            {
                return null;
            }
        }
    }

    [Serializable]
    public class ButtonGlyph
    {
        public bool IsKey;
        public int ElementIdentifierId;
        public KeyCode Key;
        public Sprite Glyph;
        public bool IsAxis;
        public Sprite GlyphPos;
        public Sprite GlyphNeg;
        
        /// <summary>
        /// For an axis entry, the Positive or Negative range uses its directional sprite when set
        /// and Glyph otherwise; e.g. IsAxis with GlyphNeg unset gives Glyph for Negative. Non-axis
        /// entries return Glyph for every range, and an unlisted range returns null.
        /// </summary>
        public Sprite GetGlyph(AxisRange axisRange)
        {
            switch (axisRange)
            {    
                case AxisRange.Full:
                    return Glyph;
                case AxisRange.Positive:
                    return IsAxis ? (GlyphPos != null ? GlyphPos : Glyph): Glyph;
                case AxisRange.Negative:
                    return IsAxis ? (GlyphNeg != null ? GlyphNeg : Glyph) : Glyph;
                default:
                    return null;
            }
        }
    }
}
