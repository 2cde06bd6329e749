/*
 * Configures the Web API pipeline at startup: the JSON date format, CORS open to everyone, and
 * routes for both attribute-routed and convention-based controllers.
 */
using Newtonsoft.Json;
using System.Web.Http;
using System.Web.Http.Cors;

namespace peldeVio.Api.ConsultaIdentidad
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // GlobalConfiguration.Configuration is the same object passed in as config, so every
            // JSON response writes dates in the Microsoft "/Date(ticks)/" form.
            GlobalConfiguration.Configuration.Formatters.JsonFormatter.SerializerSettings.DateFormatHandling = Newtonsoft.Json.DateFormatHandling.MicrosoftDateFormat;

            // The three wildcards allow any origin, any header and any method.
            var cors = new EnableCorsAttribute("*", "*", "*");
            config.EnableCors(cors);

            // Web API routes
            config.MapHttpAttributeRoutes();

            // This template has no defaults, so a URL must supply the controller, action and Token
            // segments to match it.
            config.Routes.MapHttpRoute(
                name: "WithActionApi",
                routeTemplate: "api/{controller}/{action}/{Token}"
                );

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
            // Lets the JSON formatter answer requests whose Accept header asks for text/html, as
            // browsers do.
            config.Formatters.JsonFormatter.SupportedMediaTypes.Add(new System.Net.Http.Headers.MediaTypeHeaderValue("text/html"));
        }
    }
}
