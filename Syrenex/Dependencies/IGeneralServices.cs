using System.Collections.Generic;
using System.Threading.Tasks;

namespace Syrenex.Dependencies
{
    /// <summary>
    /// The device's services, given by the platform project.
    /// </summary>
    public interface IGeneralServices
    {
        void ClearNotifications();

        /// <summary>
        /// The last known position under the keys "Latitude" and "Longitude".
        /// </summary>
        Task<Dictionary<string, double>> GetUserLocation();

        string GetDeviceId();

        /// <summary>
        /// Registers this device for the pushes sent under the given id.
        /// </summary>
        Task IdentifyInstalltion(string pushId);
    }
}
