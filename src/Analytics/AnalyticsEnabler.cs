/*
 * When the component starts, initializes Unity Services unless they already are, and starts
 * analytics data collection only after an initialization made here succeeds.
 */
using Unity.Services.Analytics;
using Unity.Services.Core;
using UnityEngine;

namespace Analytics
{
    public class AnalyticsEnabler : MonoBehaviour
    {
        private void Start()
        {
            StartupServices();
        }

        async void StartupServices()
        {
            if (UnityServices.State == ServicesInitializationState.Initialized)
            {
                return;
            }
            await UnityServices.InitializeAsync();
            // Checked again after the await so that data collection is never started on services
            // that did not reach the Initialized state.
            if (UnityServices.State != ServicesInitializationState.Initialized)
            {
                return;
            }

            AnalyticsService.Instance.StartDataCollection();
        }

        [SerializeField] private bool _debugAnalytics = true;
    }
}
