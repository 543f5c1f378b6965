// Stand-in for the cloud services SDK (Unity.Services.Core, Unity.Services.Analytics): initialises and records that collection started.
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized,
        Initializing,
        Initialized
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync()
        {
            // Goes straight to Initialized, never passing through Initializing, and returns an
            // already completed task, so initialisation here cannot fail as the SDK's can.
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Analytics
{
    public interface IAnalyticsService
    {
        void StartDataCollection();
    }

    public static class AnalyticsService
    {
        public static IAnalyticsService Instance { get; } = new Service();

        /// <summary>
        /// Stand-in: true once StartDataCollection was called.
        /// </summary>
        public static bool DataCollectionStarted { get; private set; }

        private class Service : IAnalyticsService
        {
            public void StartDataCollection()
            {
                DataCollectionStarted = true;
                Debug.Log("Analytics: data collection started");
            }
        }
    }
}
