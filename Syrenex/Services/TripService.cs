/*
 * Sends the driver's trip actions (accept, decline, status code and drop-off report) as PUTs
 * through RESTService. Each one starts from TripRequest, which reads Company and Cab from Settings
 * at the moment of the call, so a value not yet saved goes out as an empty string. Each action
 * then adds its own fields and picks its path.
 */
using Syrenex.Helpers;
using Syrenex.Models;
using Garledor;
using RestSharp.Portable;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Syrenex.Services
{
    /// <summary>
    /// Every request here goes under the "trips" resource and carries the company and cab from
    /// Settings with the trip's id.
    /// </summary>
    public class TripService : RESTService<TripService, Response>
    {
        protected override string Resource
        {
            get { return "trips"; }
        }

        public async Task<Response> AcceptTrip(string id)
        {
            return await RequestHandler(Method.PUT, TripRequest(id), "/accept");
        }

        public async Task<Response> DeclineTrip(string id)
        {
            return await RequestHandler(Method.PUT, TripRequest(id), "/decline");
        }

        public async Task<Response> SendCode(string id, int code)
        {
            Dictionary<string, object> request = TripRequest(id);
            // Example: SendCode("7", 99) sends the company, the cab, id "7" and code 99 to /code.
            request.Add("code", code);

            return await RequestHandler(Method.PUT, request, "/code");
        }

        public async Task<Response> ClientDropped(string id, float reportedFare, int rating)
        {
            Dictionary<string, object> request = TripRequest(id);
            request.Add("reported_fare", reportedFare);
            // The fare and the rating go in the same PUT as the trip fields.
            request.Add("rating", rating);

            return await RequestHandler(Method.PUT, request, "/client_dropped");
        }

        Dictionary<string, object> TripRequest(string id)
        {
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("company", Settings.Company);
            request.Add("cab", Settings.Cab);
            request.Add("id", id);
            return request;
        }
    }
}
