// Stand-in for OWIN's IAppBuilder and the UseWebApi / UseStaticFiles / UseErrorPage extensions
// (Owin, Microsoft.AspNet.WebApi.Owin, Microsoft.Owin.StaticFiles, Microsoft.Owin.Diagnostics),
// which no registry serves. Only what StartUp calls: the settings are kept for WebApp.Start.
using System.Collections.Generic;
using System.Web.Http;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }

    public static class AppBuilderExtensions
    {
        internal const string WebApiKey = "stub.WebApi";
        internal const string StaticFilesKey = "stub.StaticFiles";
        internal const string ErrorPageKey = "stub.ErrorPage";

        /// <summary>Requests outside the static path are handed to Web API with this configuration.</summary>
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            app.Properties[WebApiKey] = configuration;
            return app;
        }

        /// <summary>Requests under requestPath are served from the same relative path under the working folder.</summary>
        public static IAppBuilder UseStaticFiles(this IAppBuilder app, string requestPath)
        {
            app.Properties[StaticFilesKey] = requestPath;
            return app;
        }

        /// <summary>An exception is answered with an HTML page holding its message.</summary>
        public static IAppBuilder UseErrorPage(this IAppBuilder app)
        {
            app.Properties[ErrorPageKey] = true;
            return app;
        }
    }

    internal class AppBuilder : IAppBuilder
    {
        private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

        public IDictionary<string, object> Properties { get { return m_properties; } }
    }
}
