/*
 * Pairs a clickable button with the compendium category it selects.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CompendiumCategoryButton : MonoBehaviour
    {
        public ExposedButton Button;
        public ECompendiumCategory Category;
    }
}
