/*
 * Builds a one-day activity summary for a route as a JSON string. It takes a route and a
 * dash-separated date and reads three tables for that calendar day: visit indicators, sales
 * documents and event logs. From these it puts start and end marks, visit-duration and
 * order-amount statistics, and a count of orders near a fixed coordinate into a dynamic JObject.
 * Exceptions are caught and returned in the same JSON with Exito false and the message.
 */
using System;
using System.Linq;
using Cytenor.Esfa.Modelo.Entidades;
using System.ServiceModel.Web;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        /// <summary>
        /// fecha is split on dashes as year, month, day, and month and day are zero-padded to two
        /// digits, so a month of 3 and a day of 5 become year + "0305". A null fecha or fewer than
        /// three parts throws inside the try and gives the failure JSON.
        /// </summary>
        public virtual string ObtenerEjecucionDia1(string routeId, string fecha)
        {
            dynamic json = new JObject();

            try
            {
                string[] fechas = fecha.Split('-');
                // Reference point for Pedidos1Km below; GetDistanceTo measures in meters.
                System.Device.Location.GeoCoordinate ixdenexCoordinate = new System.Device.Location.GeoCoordinate(14.560000, -90.550000);
                using (var context = new eSFAEntities())
                {
                    // The compact date is passed as parameter {0} and the route as {1}. Both sides
                    // are cast to DATE, so rows match on the calendar day and the time of day is ignored.
                    var indicators = context.Database.SqlQuery<T_KEY_PERFORMANCE_INDICATORS>("select * from t_key_performance_indicators tkpi where tkpi.route_id = {1} and "
                        + "CAST(tkpi.curr_date as DATE) = CAST({0} AS DATE)", fechas[0] + fechas[1].PadLeft(2, '0') + fechas[2].PadLeft(2, '0'), routeId ?? string.Empty).ToList();
                    // Sales match the route id against slp_code and filter on doc_date instead of
                    // curr_date.
                    var sales = context.Database.SqlQuery<t_kpi_sales>("select * from t_kpi_sales tkpi where tkpi.slp_code = {1} and "
                        + "CAST(tkpi.doc_date as DATE) = CAST({0} AS DATE)", fechas[0] + fechas[1].PadLeft(2, '0') + fechas[2].PadLeft(2, '0'), routeId ?? string.Empty).ToList();
                    // NO_SALE events are excluded here; below, only BEGIN_DAY and END_DAY rows are
                    // read.
                    var logs = context.Database.SqlQuery<t_kpi_log>("select * from t_kpi_log tkpi where event_type <> 'NO_SALE' and tkpi.route_id = {1} and "
                        + "CAST(tkpi.curr_date as DATE) = CAST({0} AS DATE)", fechas[0] + fechas[1].PadLeft(2, '0') + fechas[2].PadLeft(2, '0'), routeId ?? string.Empty).ToList();

                    // No ordering is applied, so if several BEGIN_DAY rows exist, the first in
                    // query result order is used; the same holds for END_DAY.
                    json.MarcaInicio = logs.FirstOrDefault(x => x.EVENT_TYPE == "BEGIN_DAY")?.CURR_DATE?.ToString() ?? "sin datos";
                    json.PrimerPedido = sales.OrderBy(x => x.DOC_DATE).FirstOrDefault()?.DOC_DATE?.ToString() ?? "sin datos";
                    json.UltimoPedido = sales.OrderByDescending(x => x.DOC_DATE).FirstOrDefault()?.DOC_DATE?.ToString() ?? "sin datos";
                    json.FinDeDia = logs.FirstOrDefault(x => x.EVENT_TYPE == "END_DAY")?.CURR_DATE?.ToString() ?? "sin datos";

                    // "F" formats as fixed-point under the current culture; an empty list or a
                    // null value falls back to "sin datos".
                    json.VisitaMasCorta = indicators.OrderBy(x => x.duration).FirstOrDefault()?.duration?.ToString("F") ?? "sin datos";
                    json.VisitaMasLarga = indicators.OrderByDescending(x => x.duration).FirstOrDefault()?.duration?.ToString("F") ?? "sin datos";
                    // Null durations are not counted, because a null compared with 1 is false.
                    json.VisitasMenorATiempoX = indicators.Count(x => x.duration < 1).ToString();
                    // Average over nullable values skips nulls and returns null when none remain,
                    // so an empty day yields "sin datos" instead of throwing.
                    json.TiempoPromedioVisita = indicators.Average(x => x.duration)?.ToString("F") ?? "sin datos";

                    json.VentaMontoMasBajo = sales.OrderBy(x => x.DOC_TOTAL).FirstOrDefault()?.DOC_TOTAL?.ToString("F") ?? "sin datos";
                    json.VentaMontoMasAlto = sales.OrderByDescending(x => x.DOC_TOTAL).FirstOrDefault()?.DOC_TOTAL?.ToString("F") ?? "sin datos";
                    // Unlike the neighbouring fields, this count is stored as a number, not a
                    // string.
                    json.VentasMenorAMontoX = sales.Count(x => x.DOC_TOTAL < 20);
                    // Counts sales whose converted coordinates lie under 1000 meters from the
                    // reference point.
                    json.Pedidos1Km = sales.Select(x =>
                        new System.Device.Location.GeoCoordinate(Convert.ToDouble(x.LATITUDE),
                        Convert.ToDouble(x.LONGITUDE))).Where(x => x.GetDistanceTo(ixdenexCoordinate) < 1000).Count().ToString();
                    json.Exito = true;

                    return JsonConvert.SerializeObject(json, Formatting.None);
                }
            }
            catch (Exception ex)
            {
                // json was created before the try, so fields set before the failure stay in the
                // response.
                json.Exito = false;
                json.Mensaje = ex.Message;
                return JsonConvert.SerializeObject(json, Formatting.None);
            }
        }
    }
}
