/*
 * Also runs in edit mode, copying the first Runtime's configuration into Runtime.Configuration for
 * scripts that read it there.
 */
using UI.TabbedPopup;
using UnityEngine;

namespace Platforms
{
    [ExecuteInEditMode]
    public class SetSettingActive : MonoBehaviour
    {
        public void Start()
        {
            Runtime.Configuration = FindFirstObjectByType<Runtime>().ActiveConfiguration;
        }
    }
}
