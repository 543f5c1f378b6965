/*
 * Plain holder for one intent entry: name, description, value text and icon.
 */
using UnityEngine;

namespace Gameplay.Enemies
{
    public class EnemyIntent
    {
        public string Name;
        public string Description;
        public string Value;
        public Sprite Icon;
    }
}
