// Stand-in for System.Web.Http.Cors (Microsoft.AspNet.WebApi.Cors, not served): only the two members WebApiConfig
// calls. Responses carry Access-Control-Allow-Origin; a preflight also the allowed methods and headers.
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace System.Web.Http.Cors
{
    public class EnableCorsAttribute : Attribute
    {
        public readonly string Origins, Headers, Methods;

        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            Origins = origins;
            Headers = headers;
            Methods = methods;
        }
    }

    public static class CorsHttpConfigurationExtensions
    {
        public static void EnableCors(this HttpConfiguration httpConfiguration, EnableCorsAttribute politica)
        {
            httpConfiguration.MessageHandlers.Add(new CorsHandler { Politica = politica });
        }
    }

    class CorsHandler : DelegatingHandler
    {
        public EnableCorsAttribute Politica;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            bool preflight = request.Method == HttpMethod.Options && request.Headers.Contains("Access-Control-Request-Method");
            HttpResponseMessage response = preflight ? new HttpResponseMessage(HttpStatusCode.OK) : await base.SendAsync(request, cancellationToken);
            response.Headers.Add("Access-Control-Allow-Origin", Politica.Origins);
            if (preflight)
            {
                response.Headers.Add("Access-Control-Allow-Methods", Politica.Methods);
                response.Headers.Add("Access-Control-Allow-Headers", Politica.Headers);
            }
            return response;
        }
    }
}
