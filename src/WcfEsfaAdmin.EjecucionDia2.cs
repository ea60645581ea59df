/*
 * Computes one route's daily visit and sales indicators for a given date and returns them as a
 * JSON string. It parses the date and then runs six raw SQL queries on a single eSFAEntities
 * context: customers assigned for that weekday, customers with KPI records that day, all route
 * customers, customers with sales that month, customers with sales that day, and that day's
 * document totals. From these arrays it builds counts and ratios as strings, and any exception
 * comes back as JSON with Exito false rather than being thrown.
 */
#region Usings

using System;
using System.ServiceModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cytenor.Esfa.Modelo.Entidades;

#endregion

namespace eSFAApi {
    /// <summary>
    /// Webservice para el administrados de eSFA
    /// </summary>
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin {

        /// <summary>
        /// GRAFICA EJECUCION DIARIA Y VISITAS
        /// </summary>
        public virtual string ObtenerEjecucionDia2(string routeId, string fecha) {
            // The week is fixed, so only assignments stored with WEEK_ = '1' count as assigned
            // visits.
            string week = "1";
            dynamic mensaje = new JObject();
            try {
                // Expects year-month-day separated by hyphens; a null, malformed or out-of-range
                // value throws and ends in the catch block.
                string[] fechasSplit = fecha.Split('-');
                DateTime date = new DateTime(int.Parse(fechasSplit[0]), int.Parse(fechasSplit[1]), int.Parse(fechasSplit[2]));

                using (eSFAEntities context = new eSFAEntities()) {

                    // DayOfWeek is cast to its integer, so Sunday gives 0 and Monday gives 1, and
                    // this must match how DAY_ is stored.
                    string sql = "SELECT * FROM T_CUSTOMERS_X_T_ROUTE tcxtr WHERE tcxtr.ROUTE_ID = @p0 " +
                        string.Format("and tcxtr.DAY_ = '{0}' AND tcxtr.WEEK_ = '{1}' ", (int)date.DayOfWeek, week);
                    T_CUSTOMERS_X_T_ROUTE[] visitasAsignadas = context.Database.SqlQuery<T_CUSTOMERS_X_T_ROUTE>(sql, routeId ?? string.Empty).ToArray();

                    sql = "select customer_id from t_key_performance_indicators ti where route_id = @p0 and " +
                        "CAST(ti.curr_date as DATE) = CAST(@p1 AS DATE) " +
                        "group by ti.customer_id";
                    // The date is passed as an eight-digit year-month-day string, so month 3 and
                    // day 5 become "03" and "05". The GROUP BY yields each visited customer once.
                    string[] visitasRealizadas = context.Database.SqlQuery<string>(sql, routeId ?? string.Empty,
                                      fechasSplit[0] + fechasSplit[1].PadLeft(2, '0') + fechasSplit[2].PadLeft(2, '0')).ToArray();

                    sql = "SELECT * FROM T_CUSTOMERS_X_T_ROUTE tcxtr WHERE tcxtr.ROUTE_ID = @p0 ";
                    T_CUSTOMERS_X_T_ROUTE[] visitasTotales = context.Database.SqlQuery<T_CUSTOMERS_X_T_ROUTE>(sql, routeId ?? string.Empty).ToArray();

                    sql = "select card_code from t_kpi_sales ti where slp_code = @p0 and " +
                        "YEAR(ti.doc_date) = @p1 AND MONTH(ti.doc_date) = @p2 " +
                        "group by ti.card_code";
                    string[] clientesRealizadosMes = context.Database.SqlQuery<string>(sql, routeId ?? string.Empty, date.Year, date.Month).ToArray();

                    sql = "select card_code from t_kpi_sales ti where slp_code = @p0 and " +
                        "CAST(ti.doc_date as DATE) = CAST(@p1 AS DATE) " +
                        "group by ti.card_code";
                    string[] visitasRealizadasDiaConVenta = context.Database.SqlQuery<string>(sql, routeId ?? string.Empty,
                            fechasSplit[0] + fechasSplit[1].PadLeft(2, '0') + fechasSplit[2].PadLeft(2, '0')).ToArray();

                    sql = "select doc_total from t_kpi_sales ti where slp_code = @p0 and " +
                            "CAST(ti.doc_date as DATE) = CAST(@p1 AS DATE) ";
                    decimal[] docuTotalVentaHoy = context.Database.SqlQuery<decimal>(sql, routeId ?? string.Empty,
                            fechasSplit[0] + fechasSplit[1].PadLeft(2, '0') + fechasSplit[2].PadLeft(2, '0')).ToArray();

                    mensaje.VisitasAsignadas = visitasAsignadas.Length.ToString();
                    // Visits are split into customers that appear in the assigned list and those
                    // that do not; the two counts add up to VisitasRealizadas.
                    mensaje.VisitasAsignadasRealizadas = visitasRealizadas.Count(x => visitasAsignadas.Any(y => y.CUSTOMER_ID.Equals(x))).ToString();
                    mensaje.VisitasNoAsignadasRealizadas = visitasRealizadas.Count(x => !visitasAsignadas.Any(y => y.CUSTOMER_ID.Equals(x))).ToString();
                    mensaje.VisitasRealizadas = visitasRealizadas.Length.ToString();

                    // Unassigned visits are included, so coverage can exceed 1; for example, 5
                    // visits against 4 assignments gives "1.25".
                    mensaje.CoberturaDeVisita = visitasAsignadas.Length == 0 ? "0" : ((decimal)visitasRealizadas.Length / visitasAsignadas.Length).ToString("F");
                    mensaje.CoberturaDeClientes = clientesRealizadosMes.Length.ToString();
                    // Monthly customers with sales are divided by every customer on the route,
                    // regardless of day or week.
                    mensaje.CoberturaClientesPorcentual = visitasTotales.Length == 0 ? "0" : ((decimal)clientesRealizadosMes.Length / visitasTotales.Length).ToString("F");

                    mensaje.VisitasEfectivas = visitasRealizadasDiaConVenta.Length.ToString();
                    mensaje.Efecividad = visitasRealizadas.Length == 0 ? "0" : ((decimal)visitasRealizadasDiaConVenta.Length / visitasRealizadas.Length).ToString("F");

                    // Average sale per customer with a sale today; totals of 100, 50 and 30 across
                    // 2 customers give "90.00".
                    mensaje.DropSize = visitasRealizadasDiaConVenta.Length == 0 ? "0" : (docuTotalVentaHoy.Sum() / visitasRealizadasDiaConVenta.Length).ToString("F");
                    mensaje.VentaDiario = docuTotalVentaHoy.Sum().ToString("F");
                    mensaje.Exito = true;
                    return JsonConvert.SerializeObject(mensaje, Formatting.None);
                }
            } catch (Exception ex) {
                // Fields already set on mensaje stay in the error response alongside Exito and
                // Mensaje.
                mensaje.Exito = false;
                mensaje.Mensaje = ex.Message;
                return JsonConvert.SerializeObject(mensaje, Formatting.None);
            }
        }
    }
}
