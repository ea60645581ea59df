/*
 * Builds a JSON string of one route's sales totals per product family on one day. The date text is
 * reshaped for a parameterized SQL query, and each grouped row becomes one JSON object. Any
 * failure, including an empty result, is returned as JSON with Exito false and the exception
 * message.
 */
using System;
using System.Linq;
using Cytenor.Esfa.Modelo.Entidades;
using Newtonsoft.Json;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using Newtonsoft.Json.Linq;
using System.Device.Location;
using System.Data.Entity;
using System.Data.SqlClient;

namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {

        public virtual string ObtenerVentasPorFamilia(string routeId, string fecha)
        {
            dynamic result = new JObject();
            JArray arrayProducts = new JArray();
            try
            {
                // A null fecha, or one with fewer than three '-' parts, throws here or at the next
                // index and ends up in the catch.
                var fechaParts = fecha.Split('-');
                using (var modelo = new eSFAEntities())
                {
                    // Month and day are padded to two digits, so parts "5" and "7" become "05" and
                    // "07", giving a yyyymmdd string that CAST to DATE can read.
                    var fechaSql = $"{fechaParts[0]}{fechaParts[1].PadLeft(2, '0')}{fechaParts[2].PadLeft(2, '0')}";
                    // Both sides are cast to DATE, so any time of day on DOC_DATE is ignored. The
                    // LEFT JOIN keeps families absent from t_item, whose DESCRIPTION is then null.
                    var query = "SELECT tir.FAMILY_ID FAMILY_ID, ti1.family_dsc DESCRIPTION, SUM(tir.LINE_TOTAL) LINE_TOTAL FROM t_kpi_sales ti " +
                        "JOIN t_kpi_sales_row tir ON ti.DOC_ENTRY = tir.DOC_ENTRY " +
                        "LEFT JOIN (SELECT DISTINCT family_id, family_dsc FROM t_item) ti1 ON tir.FAMILY_ID = ti1.family_id " +
                        "WHERE ti.SLP_CODE = @routeId AND CAST(ti.DOC_DATE as DATE) = CAST(@fecha AS DATE) " +
                        "GROUP BY tir.FAMILY_ID, ti1.family_dsc ";
                    // The query runs once, into a list: a second run would add the same
                    // SqlParameter objects to another command, which SqlClient refuses.
                    var productsSales = modelo.Database.SqlQuery<TopProducto>(query,
                        new SqlParameter("@routeId", routeId ?? string.Empty),
                        new SqlParameter("@fecha", fechaSql)).ToList();
                    // An empty result is reported through the same failure path as errors, not as
                    // an empty array.
                    if (productsSales == null || !productsSales.Any())
                    {
                        throw new Exception("No hay informacion el dia de hoy para esta ruta");
                    }

                    foreach (var family in productsSales)
                    {
                        dynamic familia = new JObject();

                        familia.IdFamilia = family.FAMILY_ID;
                        familia.Descripcion = family.DESCRIPTION;
                        
                        familia.SumaVentas = family.LINE_TOTAL;
                        arrayProducts.Add(familia);
                    }

                    result.ArticulosVentasFacturas = arrayProducts;
                    result.Exito = true;
                    return JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.None);
                }
            }
            catch (Exception ex)
            {
                // On failure the result has only Exito and Mensaje, with no
                // ArticulosVentasFacturas key.
                result.Exito = false;
                result.Mensaje = ex.Message;
                return JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.None);
            }
        }
    }
}
