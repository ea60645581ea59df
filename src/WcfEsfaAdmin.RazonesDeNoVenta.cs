/*
 * Builds a JSON report of the no-sale reasons logged for one route on one day. The date text is
 * turned into a yyyyMMdd string and passed with the route id to a raw SQL query. The query joins
 * the KPI log to the reason table and counts rows per reason. Each row becomes an object with its
 * count and its share of the total. Every path returns serialized JSON: either Exito true with
 * RazonesDeNoVenta, or Exito false with the exception message in Mensaje.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Data.Entity;
using Cytenor.Esfa.Modelo.Entidades;
using System.Data.Entity.Infrastructure;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        public string ObtenerRazonesDeNoVenta(string routeId, string fecha)
        {
            dynamic jsonDinamico = new JObject();
            JArray jsonArray = new JArray();
            try
            {
                // A year-month-day string such as 2023-5-7 becomes 20230507, and SQL then casts it
                // to a date; a null fecha or fewer than three parts throws, and the catch reports
                // it.
                var arrFecha = fecha.Split('-');
                var fechaFormato = arrFecha[0] + arrFecha[1].PadLeft(2, '0') + arrFecha[2].PadLeft(2, '0');

                using (var bd = new eSFAEntities())
                {
                    // The log's DESCRIPTION column holds a reason number, cast to decimal to match
                    // REASON_ID; {0} is the date and {1} the route.
                    var consulta = "select tnsr.REASON_ID, tnsr.DESCRIPTION, COUNT(*) COUNT FROM t_kpi_log tkl " +
                                   "JOIN T_NON_SALE_REASON tnsr ON CAST(tkl.DESCRIPTION AS DECIMAL) = tnsr.REASON_ID " +
                                   "where tkl.event_type = 'NO_SALE' and tkl.route_id = {1} and " +
                                   "CAST(tkl.curr_date as DATE) = CAST({0} AS DATE) " +
                                   "GROUP BY tnsr.REASON_ID, tnsr.DESCRIPTION ";

                    // The date and route go in as parameters, not as concatenated text. The result is
                    // lazy: Any, the loop and each Sum run the query again.
                    var listaRazones = bd.Database.SqlQuery<Reason>(consulta, fechaFormato, routeId ?? string.Empty);

                    // An empty result is thrown as an exception so that the catch returns it with
                    // Exito false and this text.
                    if (listaRazones == null || !listaRazones.Any())
                    {
                        throw new Exception("No hay informacion el dia de hoy para esta ruta");
                    }

                    foreach (var razon in listaRazones)
                    {
                        // Porcentaje divides this count by the sum of all counts: 3 of 8 gives
                        // 0.375, rounded to 0.38, then formatted with P in the current culture.
                        dynamic jsonRazon = new JObject();

                        // Reason ID
                        jsonRazon.IdRazon = razon.REASON_ID;

                        // Descripcion de la razon
                        jsonRazon.Descripcion = razon.DESCRIPTION;

                        // Cantidad sin ventas en es descpripcion
                        jsonRazon.Cantidad = razon.COUNT;

                        // Porcentaje de la descripcion, respecto al total de las descripciones
                        jsonRazon.Porcentaje = Math.Round(Convert.ToDecimal(razon.COUNT) / listaRazones.Sum(x => x.COUNT), 2).ToString("P");

                        jsonArray.Add(jsonRazon);
                    }

                    jsonDinamico.RazonesDeNoVenta = jsonArray;
                    jsonDinamico.Exito = true;

                    return JsonConvert.SerializeObject(jsonDinamico, Newtonsoft.Json.Formatting.None);
                }
            }
            catch (Exception exception)
            {
                jsonDinamico.Exito = false;
                jsonDinamico.Mensaje = exception.Message;
                return JsonConvert.SerializeObject(jsonDinamico, Newtonsoft.Json.Formatting.None);
            }
        }
    }
}
