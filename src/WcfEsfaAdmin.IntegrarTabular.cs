/*
 * Builds a JSON summary of one route's sales for one day. It reads the latest key performance
 * indicator row for that route and date, then runs two raw SQL queries for the top-selling items
 * by summed line total: one over documents of type 'I' and one over type 'O'. The indicator totals
 * and both item lists are serialized into one JSON string. Any exception becomes a JSON object
 * with Exito false and the exception message, so the caller gets a string either way.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Data.Entity;
using System.ServiceModel;
using System.Device.Location;
using Cytenor.Esfa.Modelo.Entidades;
using System.ServiceModel.Channels;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;

namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        /// <summary>
        /// fecha is split on '-' into year, month and day parts; fewer than three parts, or parts
        /// that are not numbers, throw, and the catch turns that into the error JSON.
        /// </summary>
        public virtual string ObtenerIntegrarTabular(string routeId, string fecha)
        {
            dynamic objectReturn = new JObject();
            JArray articulosVentasFacturas = new JArray();
            JArray articulosVentasPedidos = new JArray();
            try
            {
                var dates = fecha.Split('-');
                var date = new DateTime(int.Parse(dates[0]), int.Parse(dates[1]), int.Parse(dates[2]));
                using (eSFAEntities context = new eSFAEntities())
                {
                    // TruncateTime compares only the day part, so every row from that day matches;
                    // the descending sort keeps the latest row.
                    var indicador = context.T_KEY_PERFORMANCE_INDICATORS.Where(x => DbFunctions.TruncateTime(x.curr_date) == DbFunctions.TruncateTime(date) && x.route_id.Equals(routeId)).OrderByDescending(x=>x.curr_date).FirstOrDefault();
                    // Builds a year-month-day key with month and day padded to two digits, so
                    // month 3 and day 5 become "03" and "05"; the SQL casts this @p1 value to
                    // DATE.
                    var fechaConsulta = dates[0] + dates[1].PadLeft(2, '0') + dates[2].PadLeft(2, '0');
                    // The inner query sums LINE_TOTAL per item for the route's SLP_CODE on that
                    // day and keeps the number of items set under the productostop app setting,
                    // largest first; the outer join adds the item description from T_ITEM.
                    var sql = "SELECT ITEM_CODE, ti.LINE_TOTAL, ti1.description DESCRIPTION FROM " +
                        $"(SELECT top {ConfigurationManager.AppSettings["productostop"]} tir.ITEM_CODE, SUM(tir.LINE_TOTAL) LINE_TOTAL " +
                        "FROM t_kpi_sales ti JOIN t_kpi_sales_row tir ON ti.DOC_ENTRY = tir.DOC_ENTRY " +
                        "WHERE ti.SLP_CODE = @p0 AND ti.DOC_TYPE = 'I' AND CAST(ti.DOC_DATE as DATE) = CAST(@p1 AS DATE) " +
                        "GROUP BY tir.ITEM_CODE ORDER BY SUM(tir.LINE_TOTAL) DESC) ti JOIN T_ITEM ti1 ON ti.ITEM_CODE = ti1.item_id ";
                    // SqlQuery is deferred and runs only when the foreach below enumerates it,
                    // still inside the context's using block; a null routeId is sent as an empty
                    // string.
                    var consultaFacturas = context.Database.SqlQuery<TopProducto>(sql, routeId ?? string.Empty, fechaConsulta);

                    // Same query with DOC_TYPE 'O'; its rows fill the orders list.
                    sql = "SELECT ITEM_CODE, ti.LINE_TOTAL, ti1.description DESCRIPTION FROM " +
                        $"(SELECT top {ConfigurationManager.AppSettings["productostop"]} tir.ITEM_CODE, SUM(tir.LINE_TOTAL) LINE_TOTAL " +
                        "FROM t_kpi_sales ti JOIN t_kpi_sales_row tir ON ti.DOC_ENTRY = tir.DOC_ENTRY " +
                        "WHERE ti.SLP_CODE = @p0 AND ti.DOC_TYPE = 'O' AND CAST(ti.DOC_DATE as DATE) = CAST(@p1 AS DATE) " +
                        "GROUP BY tir.ITEM_CODE ORDER BY SUM(tir.LINE_TOTAL) DESC) ti JOIN T_ITEM ti1 ON ti.ITEM_CODE = ti1.item_id ";
                    var consultaPedidos = context.Database.SqlQuery<TopProducto>(sql, routeId ?? string.Empty, fechaConsulta);

                    // The two queries have not run yet, so when no indicator row exists this
                    // throws before either one reaches the database.
                    if (indicador == null)
                    {
                        throw new Exception("No hay informacion el dia de hoy para esta ruta");
                    }

                    foreach (var top in consultaFacturas)
                    {
                        // Each result row becomes an object with IdProducto and SumaVentas, in the
                        // query's descending order of total.
                        dynamic articulo = new JObject();
                        articulo.IdProducto = top.ITEM_CODE;
                        articulo.SumaVentas = top.LINE_TOTAL;
                        articulosVentasFacturas.Add(articulo);
                    }

                    foreach (var top in consultaPedidos)
                    {
                        dynamic articulo = new JObject();
                        articulo.IdProducto = top.ITEM_CODE;
                        articulo.SumaVentas = top.LINE_TOTAL;
                        articulosVentasPedidos.Add(articulo);
                    }

                    objectReturn.DropSizeInvoices = indicador.drop_size_invoices;
                    objectReturn.DropSizeSaleOrders = indicador.drop_size_sale_orders;
                    objectReturn.TotalInvoices = indicador.total_invoices;
                    objectReturn.TotalSaleOrders = indicador.total_sale_orders;
                    objectReturn.TotalCash = indicador.total_cash;
                    objectReturn.TotalChecks = indicador.total_checks;
                    objectReturn.TotalDeposits = indicador.total_deposits;
                    objectReturn.ArticulosVentasFacturas = articulosVentasFacturas;
                    objectReturn.ArticulosVentasPedidos = articulosVentasPedidos;
                    objectReturn.Exito = true;
                    return JsonConvert.SerializeObject(objectReturn, Newtonsoft.Json.Formatting.None);
                }
            }
            catch (Exception ex)
            {
                // Error replies carry only Exito and Mensaje, because the throw paths are reached
                // before the totals are added to objectReturn.
                objectReturn.Exito = false;
                objectReturn.Mensaje = ex.Message;
                return JsonConvert.SerializeObject(objectReturn, Newtonsoft.Json.Formatting.None);
            }
        }
    }
}
