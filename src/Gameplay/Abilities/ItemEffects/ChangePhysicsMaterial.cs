/*
 * Item modification that carries only the 2D physics material to switch to.
 */
using System;
using UnityEngine;

namespace Gameplay.Abilities.ItemEffects
{
    [Serializable]
    public class ChangePhysicsMaterial : Modification
    {
        public PhysicsMaterial2D NewMaterial;
    }
}
