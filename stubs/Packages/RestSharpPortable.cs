// Stand-in for RestSharp.Portable, which no registry serves: the HTTP methods Garledor sends.
namespace RestSharp.Portable
{
    public enum Method
    {
        GET,
        POST,
        PUT,
        DELETE
    }
}
