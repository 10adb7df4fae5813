/*
 * Wraps the rider's trip calls on the riders resource through the RESTService base: create, read,
 * call the driver and cancel, each answered as a TripResponse. CreateTrip posts the phone and
 * pickup; the other three take a trip id and put it in the /trips path.
 */
using Syrenex.Models;
using Garledor;
using RestSharp.Portable;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Syrenex.Services
{
    /// <summary>
    /// The rider's calls (MapPage): the cabs around, and the rider's trip under "riders".
    /// </summary>
    public class SyrenexService : RESTService<SyrenexService, Cab>
    {
        protected override string Resource
        {
            get { return "riders"; }
        }

        public async Task<TripResponse> CreateTrip(string phone, string pickup)
        {
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("phone", phone);
            request.Add("pickup", pickup);

            return await RequestHandler<TripResponse>(Method.POST, request, "/trips");
        }

        public async Task<TripResponse> GetTrip(string id)
        {
            return await RequestHandler<TripResponse>(Method.GET, null, "/trips/" + id);
        }

        public async Task<bool> CallDriver(string id)
        {
            // Reduced to a bool: a null response gives false, the same as Success false.
            var response = await RequestHandler<TripResponse>(Method.POST, new Dictionary<string, object>(), "/trips/" + id + "/call");
            return response != null && response.Success;
        }

        public async Task<TripResponse> CancelTrip(string id)
        {
            // Cancelling is a DELETE on the trip's own path with an empty parameter set.
            return await RequestHandler<TripResponse>(Method.DELETE, new Dictionary<string, object>(), "/trips/" + id);
        }
    }
}
