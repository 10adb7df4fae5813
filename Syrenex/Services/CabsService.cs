/*
 * Client for the "cabs" resource of a REST base class. Each method builds a dictionary of fields
 * and passes it to RequestHandler with an HTTP method and a sub-path. Login and Logout take
 * company and cab from a User. The location and trip calls read them from Settings.
 */
using Syrenex.Helpers;
using Syrenex.Models;
using Garledor;
using RestSharp.Portable;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Syrenex.Services
{
    public class CabsService : RESTService<CabsService, Response>
    {
        protected override string Resource
        {
            get { return "cabs"; }
        }

        /// <summary>
        /// Company and cab come from the given user, not from Settings.
        /// </summary>
        public async Task<Response> Login(User user)
        {
            string resource = "/login";
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("company", user.Company);
            request.Add("cab", user.Cab);

            return await RequestHandler(Method.POST, request, resource);
        }

        public async Task<Response> Logout(User user)
        {
            string resource = "/logout";
            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("company", user.Company);
            request.Add("cab", user.Cab);
            
            // Same body as Login, sent with DELETE to the logout path.
            return await RequestHandler(Method.DELETE, request, resource);
        }

        public async Task<Response> SendCurrentLocation(Location currentLocation)
        {
            // Without both identifiers no request is made and null is returned, which Send counts
            // as a server error.
            if (string.IsNullOrEmpty(Settings.Cab) || string.IsNullOrEmpty(Settings.Company))
                return null;

            string resource = "/geocode";

            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("company", Settings.Company);
            request.Add("cab", Settings.Cab);
            request.Add("latitude", currentLocation.latitude);
            request.Add("longitude", currentLocation.longitude);

            return await RequestHandler(Method.PUT, request, resource);
        }

        public async Task<Response> SearchTrip()
        {
            // Same guard as the geocode call: null and no request when either identifier is empty.
            if (string.IsNullOrEmpty(Settings.Cab) || string.IsNullOrEmpty(Settings.Company))
                return null;

            string resource = "/next_trip";

            Dictionary<string, object> request = new Dictionary<string, object>();
            request.Add("company", Settings.Company);
            request.Add("cab", Settings.Cab);

            return await RequestHandler(Method.GET, request, resource);
        }
    }
}
