// Stand-in for Garledor, the REST helper that no registry serves: one service a resource, sending
// JSON over HTTP to the server named by the SYRENEX_API setting (default http://127.0.0.1:5080/).
// GET sends its values as a query string; any failure gives null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp.Portable;

namespace Garledor
{
    public abstract class RESTService<TService, TModel> where TService : RESTService<TService, TModel>, new()
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public static TService Instance { get; } = new TService();

        protected abstract string Resource { get; }

        public static string ServerAddress
        {
            get { return Environment.GetEnvironmentVariable("SYRENEX_API") ?? "http://127.0.0.1:5080/"; }
        }

        public Task<List<TModel>> ReadAll()
        {
            return RequestHandler<List<TModel>>(Method.GET, null, string.Empty);
        }

        protected Task<TModel> RequestHandler(Method method, Dictionary<string, object> values, string path)
        {
            return RequestHandler<TModel>(method, values, path);
        }

        protected async Task<T> RequestHandler<T>(Method method, Dictionary<string, object> values, string path)
        {
            try
            {
                var url = ServerAddress.TrimEnd('/') + "/" + Resource + path;
                HttpContent content = null;
                if (method == Method.GET)
                {
                    if (values != null && values.Count > 0)
                        url += "?" + string.Join("&", values.Select(v => Uri.EscapeDataString(v.Key) + "=" + Uri.EscapeDataString(Convert.ToString(v.Value, CultureInfo.InvariantCulture) ?? string.Empty)));
                }
                else
                {
                    content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");
                }
                var request = new HttpRequestMessage(new HttpMethod(method.ToString()), url) { Content = content };
                using (var response = await client.SendAsync(request))
                {
                    if (!response.IsSuccessStatusCode)
                        return default(T);
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}

namespace Garledor.Dependencies
{
    public interface IToolsService
    {
        string GetPhoneNumber();

        Task<Dictionary<string, double>> GetUserLocation();
    }
}
