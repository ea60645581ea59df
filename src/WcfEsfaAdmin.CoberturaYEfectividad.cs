/*
 * Builds a JSON report of one route's coverage and effectiveness for one day. It loads that day's
 * performance readings for the route and counts the customers planned for the date's weekday in
 * week "1". From these it derives visits done and, when there are at least two readings, the
 * minutes per visit and an estimated finish time. Any failure, including a day with no readings,
 * comes back as JSON with Exito false and the exception message instead of being thrown.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cytenor.Esfa.Modelo.Entidades;
using System.ServiceModel;
using System.Collections.Generic;
using System.Data.Entity;

namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        public virtual string ObtenerCoberturaYEfectividad(string routeId, string fecha)
        {
            using (eSFAEntities db = new eSFAEntities())
            {
                dynamic jResult = new JObject();
                try
                {
                    // fecha must be year-month-day with numeric parts; another format throws here
                    // and ends in the catch branch.
                    string[] sFecha = fecha.Split('-');
                    DateTime dtFecha = new DateTime(Int32.Parse(sFecha[0]), Int32.Parse(sFecha[1]), Int32.Parse(sFecha[2]));

                    // TruncateTime compares only the date part, and sorting by curr_date makes the
                    // first and last rows the earliest and latest readings.
                    List<T_KEY_PERFORMANCE_INDICATORS> indicadores = db.T_KEY_PERFORMANCE_INDICATORS
                        .Where(x => DbFunctions.TruncateTime(x.curr_date) == DbFunctions.TruncateTime(dtFecha) &&
                                    x.route_id.Equals(routeId))
                        .OrderBy(x => x.curr_date).ToList();

                    if (indicadores.Count == 0)
                    {
                        throw new Exception("No hay informacion el dia de hoy para esta ruta");
                    }

                    T_KEY_PERFORMANCE_INDICATORS indicador = indicadores.LastOrDefault();
                    string diaActual = "0";
                    // The planned-customer weekday comes from the requested date. Sunday maps to
                    // "0" and Saturday to "6", as strings, because DAY_ is compared with Equals.
                    switch (dtFecha.DayOfWeek)
                    {
                        case DayOfWeek.Sunday: diaActual = "0"; break;
                        case DayOfWeek.Monday: diaActual = "1"; break;
                        case DayOfWeek.Tuesday: diaActual = "2"; break;
                        case DayOfWeek.Wednesday: diaActual = "3"; break;
                        case DayOfWeek.Thursday: diaActual = "4"; break;
                        case DayOfWeek.Friday: diaActual = "5"; break;
                        case DayOfWeek.Saturday: diaActual = "6"; break;
                    }

                    int numClientes = db.T_CUSTOMERS_X_T_ROUTE
                        .Where(x => x.ROUTE_ID.Equals(routeId) && x.DAY_.Equals(diaActual) && x.WEEK_.Equals("1"))
                        .Count();

                    // With 40 customers and coverage 0.25 this gives 10 visits; a midpoint value
                    // is rounded to even.
                    jResult.VisitasRealizadas = Convert.ToInt32(Math.Round(numClientes * indicador.coverage.Value, 0));
                    jResult.ClientesXRuta = numClientes;
                    jResult.Coverage = indicador.coverage;
                    jResult.Effectiveness = indicador.effectiveness;

                    if (indicadores.Count > 1)
                    {
                        T_KEY_PERFORMANCE_INDICATORS actual = indicadores.LastOrDefault();
                        TimeSpan? tiempo = (actual.curr_date - indicadores.FirstOrDefault().curr_date);
                        // The average is the span between the first and last readings divided by
                        // the gaps between readings, e.g. 3 readings over 60 minutes give 30
                        // minutes per visit.
                        double tiempoTrans = tiempo.Value.TotalMinutes / (indicadores.Count - 1);
                        jResult.TiempoXVisita = tiempoTrans;
                        // The remaining customers times the average is added to the last reading,
                        // e.g. 40 minus 10 visited is 30, times 30 minutes, giving 900 minutes
                        // later.
                        jResult.HoraEstimada = actual.curr_date.Value.AddMinutes((tiempoTrans * (numClientes - Math.Round((numClientes * Convert.ToDouble(indicador.coverage.Value)), 0))));
                    }
                    
                    jResult.Exito = true;

                    return JsonConvert.SerializeObject(jResult, Formatting.None);
                }
                catch (Exception ex)
                {
                    // Fields set before the failure stay in the returned JSON.
                    jResult.Exito = false;
                    jResult.Mensaje = ex.Message;
                    return JsonConvert.SerializeObject(jResult, Formatting.None);
                }
            }
        }
    }
}
