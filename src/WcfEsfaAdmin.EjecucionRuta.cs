/*
 * Returns a route's visits for one day as a JSON array string, read by raw SQL through the entity
 * context and then reshaped row by row into JSON objects. Any failure, including a malformed date,
 * is caught and its message text is returned in place of the JSON.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Web;
using Newtonsoft.Json;
using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Security.Cryptography;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using System.Device.Location;
using System.Data.Entity;
using System.DirectoryServices.AccountManagement;


namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin

    {


        public virtual string ObtenerEjecucionRuta(string idRuta, string fecha)
        {
            try
            {
                // Expects the date as year-month-day separated by '-'. Fewer than three parts or a
                // null date throws, and the catch returns the error message.
                string[] f = fecha.Split('-');
                using (eSFAEntities bd = new eSFAEntities())
                {
                    // The LEFT JOIN keeps visits that have no sale on that day, with null sale
                    // fields. A customer with several sales that day gives one row per sale.
                    // Position and date come from the sale when present, else from the KPI row,
                    // and rows are ordered by that date.
                    string strSql = "SELECT tkpi.customer_id, tc.name, ISNULL(tks.LATITUDE, tkpi.latitude) LATITUDE, " +
                        "ISNULL(tks.LONGITUDE, tkpi.longitude) LONGITUDE, tks.doc_total total_cash, tks.DOC_NUM, tks.SERIES, " +
                        "tks.SERIE_TYPE, tks.CANCELED, ISNULL(tks.DOC_DATE, tkpi.curr_date) doc_date " +
                        "FROM T_KEY_PERFORMANCE_INDICATORS tkpi " +
                        " LEFT JOIN t_kpi_sales tks ON tkpi.customer_id = tks.CARD_CODE AND tkpi.route_id = tks.SLP_CODE AND CAST(tks.DOC_DATE as DATE) = CAST(tkpi.curr_date as DATE) " +
                        "JOIN t_customer tc ON tkpi.customer_id = tc.customer_id " +
                        "WHERE tkpi.route_id = @idRuta " +
                        "AND CAST(tkpi.curr_date as DATE) = CAST(@fecha AS DATE) " +
                        "ORDER BY ISNULL(tks.DOC_DATE, tkpi.curr_date)";

                    // The parts are joined as yyyyMMdd for the CAST, so a month "3" and day "5"
                    // become "03" and "05". A null route id is sent as an empty string.
                    var ejecucion = bd.Database.SqlQuery<KpiGeoposition>(strSql,
                        new SqlParameter("@idRuta", idRuta ?? string.Empty),
                        new SqlParameter("@fecha", f[0] + f[1].PadLeft(2, '0') + f[2].PadLeft(2, '0')));
                    JArray visitas = new JArray();
                    foreach (var i in ejecucion)
                    {
                        dynamic visita = new JObject();
                        visita.CustomerId = i.customer_id;
                        visita.Name = i.name;
                        // With the "####" format, a document number of 0 becomes an empty string.
                        visita.DocNum = i.doc_num?.ToString("####");
                        visita.Series = i.series;
                        visita.SerieType = i.serie_type;
                        visita.Latitud = i.latitude;
                        visita.Longitude = i.longitude;
                        visita.Venta = i.total_cash;
                        visita.Canceled = i.canceled;
                        // Uses a 24-hour clock; visits without any date show "sin datos".
                        visita.DocDate = i.doc_date?.ToString("dd/MM/yy HH:mm") ?? "sin datos";

                        visitas.Add(visita);

                    }
                    return JsonConvert.SerializeObject(visitas);
                }



                
            }
            catch (Exception ex)
            {
                // The message is returned as a plain string, not as JSON.
                return ex.Message;
            }
        }
    }
    

}
