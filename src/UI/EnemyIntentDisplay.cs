/*
 * Shows an enemy's queued intents as a row of icons, starting from the current attack position.
 * Init resets the position to the start and rebuilds the row. ProceedToNextAttack advances the
 * position by one and rebuilds without resetting, so intents that are already used drop off the
 * front. Each frame Alpha is copied to the CanvasGroup when one exists.
 */
using System.Collections.Generic;
using Gameplay.Enemies;
using Gameplay.Enemies.Data;
using TMPro;
using UnityEngine;
using Utils;

namespace UI
{
    public class EnemyIntentDisplay : MonoBehaviour
    {
        public EnemyIntentIcon IntentPrefab;

        internal float Alpha;
        private List<EnemyIntentIcon> _intentIcons;
        private int _currentAttackPosition;
        private CanvasGroup _canvasGroup;
        private EnemyData _enemy;
        
        public void Init(EnemyData enemy)
        {
            _enemy = enemy;
            Alpha = 1;
            _currentAttackPosition = 0;
            _canvasGroup = GetComponent<CanvasGroup>();
            UpdateIntent();
        }

        public void ProceedToNextAttack()
        {
            _currentAttackPosition++;
            UpdateIntent(false);
        }
        
        
        public void Update()
        {
            if (_canvasGroup)
            {
                _canvasGroup.alpha = Alpha;
            }
        }

        /// <summary>
        /// newAttack restarts from the first intent. For example, with three intents at position 1,
        /// false shows intents 1 and 2, while true shows all three.
        /// </summary>
        public void UpdateIntent(bool newAttack = true)
        {
            if (newAttack)
            {
                _currentAttackPosition = 0;
            }
            
            List<EnemyIntent> intents = _enemy.GetAllIntents();
    
            _intentIcons = new List<EnemyIntentIcon>();
           
            
            // Every call destroys and recreates all icons. A position past the end of the list
            // leaves the display empty.
            transform.DestroyAllChildren();
            for (int i = _currentAttackPosition; i < intents.Count; i++)
            {
                var intent = intents[i];
                var element = Instantiate(IntentPrefab, transform);
                _intentIcons.Add(element);
                element.Init(intent);
            }
        }
        
    }
}
