/*
 * Configures OWIN: error page, Web API on api/{controller}/{id} with optional id, then static
 * files under /Web.
 */
using Owin;
using System.Web.Http;

namespace ICQClient
{
    public class StartUp
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            HttpConfiguration httpConfiguration = new HttpConfiguration();
            httpConfiguration.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new
            {
                id = RouteParameter.Optional
            });
            appBuilder.UseErrorPage();
            appBuilder.UseWebApi(httpConfiguration);
            appBuilder.UseStaticFiles("/Web");
            // Emptying the XML formatter's media types stops it answering content negotiation.
            httpConfiguration.Formatters.XmlFormatter.SupportedMediaTypes.Clear();
        }
    }
}
