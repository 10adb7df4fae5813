/*
 * Asks a REST endpoint, through the RESTService base, for the places near a coordinate.
 * GetNearbyPlaces sends the latitude and longitude as parameters of a GET to the /nearby path of
 * the places resource and returns the list it gets back.
 */
using Syrenex.Models;
using Garledor;
using RestSharp.Portable;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Syrenex.Services
{
    /// <summary>
    /// The places near a position, for the rider's pickup address (MapPage).
    /// </summary>
    public class GoogleMapsService : RESTService<GoogleMapsService, object>
    {
        protected override string Resource
        {
            get { return "places"; }
        }

        public async Task<List<Place>> GetNearbyPlaces(double latitude, double longitude)
        {
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("latitude", latitude);
            request.Add("longitude", longitude);

            return await RequestHandler<List<Place>>(Method.GET, request, "/nearby");
        }
    }
}
