/*
 * Declares the REST endpoints of a WCF admin service. Each operation maps a URI template to a
 * method. GET operations take a user, or a route identifier and a date, from path segments, and
 * POST operations read a JSON body into a DTO. Every operation returns a string, which the Json
 * response format writes out as a JSON string value, so any structured payload inside it must be
 * serialized by the implementing class.
 */
using Cytenor.Esfa.Modelo.Entidades.DTO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace eSFAApi
{
    /// <summary>
    /// WebGet and WebInvoke take effect only when the service is hosted with a web HTTP binding and
    /// behavior, and their templates are relative to the service base address.
    /// </summary>
    [ServiceContract]
    public interface IWcfEsfaAdmin
    {
        /// <summary>
        /// Template variables such as {user} bind by name to the method's string parameters, so
        /// renaming a parameter without changing its template breaks the mapping.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/Routes/{user}",  ResponseFormat = WebMessageFormat.Json)]
        string ObtenerRutas(string user);

        [OperationContract]
        [WebGet(UriTemplate = "/Ops/{user}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerOpcionesRuta(string user);

        /// <summary>
        /// fecha arrives as raw path text and no date format is enforced here, so the
        /// implementation decides how it is parsed.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/RouteExecution/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerEjecucionRuta(string routeId, string fecha);

        [OperationContract]
        [WebGet(UriTemplate = "/CE/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerCoberturaYEfectividad(string routeId, string fecha);

        [OperationContract]
        [WebGet(UriTemplate = "/IT/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerIntegrarTabular(string routeId, string fecha);

        [OperationContract]
        [WebGet(UriTemplate = "/VXF/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerVentasPorFamilia(string routeId, string fecha);

        [OperationContract]
        [WebGet(UriTemplate = "/VXO/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerVentasPorObjetivo(string routeId, string fecha);

        [OperationContract]
        [WebGet(UriTemplate = "/ED1/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerEjecucionDia1(string routeId, string fecha);

        [OperationContract]
        [WebGet(UriTemplate = "/ED2/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerEjecucionDia2(string routeId, string fecha);

        [OperationContract]
        [WebGet(UriTemplate = "/NSR/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerRazonesDeNoVenta(string routeId, string fecha);

        /// <summary>
        /// Bare body style means the request JSON is the UserT object itself, not an object wrapped
        /// under the parameter name. The same holds for the other two POST operations.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/Login",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare, //Va con Bare
            Method = "POST")]
        string Login(UserT content);

        [OperationContract]
        [WebInvoke(UriTemplate = "/CrearNuevoCliente",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare, //Va con Bare
            Method = "POST")]
        string CrearNuevoCliente(NuevoClienteT content);

        [OperationContract]
        [WebInvoke(UriTemplate = "/KPI",
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare, //Va con Bare
            Method = "POST")]
        string KPI(KpiT content);
    }
}
