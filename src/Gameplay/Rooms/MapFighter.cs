/*
 * Map marker for the player's fighter. Map passes in the fighter data through Init, and after that
 * the sprite is set to the current skin's map sprite every frame, so a skin change shows at once.
 */
using Gameplay.Fighters;
using Gameplay.Fighters.Data;
using Platforms;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;

namespace Gameplay.Rooms
{
    public class MapFighter : MonoBehaviour
    {
        public SpriteRenderer FighterSprite;
        
        private Map _map;
        private FighterData _data;

        public void Init(Map map, FighterData data)
        {
            _map = map;
            _data = data;
        }

        public void Update()
        {
            if(_data == null)
                return;
            
            if (FighterSprite != null)
            {
                FighterSprite.sprite = _data.CurrentSkin.MapSprite;
            }
        }
    }
}
