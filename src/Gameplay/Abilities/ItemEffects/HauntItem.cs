/*
 * Item modification holding a calculated minimum and maximum haunt force and a minimum and maximum
 * delay, each defaulting to a Number.
 */
using System;
using Gameplay.Values;

namespace Gameplay.Abilities.ItemEffects
{
    [Serializable]
    public class HauntItem : Modification
    {
        public CalculatedValue MinHauntForce = new Number();
        public CalculatedValue MaxHauntForce = new Number();
        public CalculatedValue MinDelay = new Number();
        public CalculatedValue MaxDelay = new Number(); 
        
    }
}
