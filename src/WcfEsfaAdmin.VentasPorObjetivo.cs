/*
 * Builds a JSON sales-versus-goal report for one route and month. It reads month-wide parameters,
 * the SKU lists tagged as innovation or top, and each goal row for the route joined to that
 * month's summed sales. The goal rows are then reshaped into per-SKU rows for the two tagged
 * lists, per-family totals and one route total. Each of these carries progress, which is sale over
 * goal, and a projection that scales progress by effective over scheduled days. Every failure,
 * including missing data, is returned as a JSON object with Exito false and the exception message
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;

namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {

        /// <summary>
        /// fecha is read as the year, a dash, then the month, and any text after a second dash is
        /// ignored. With no dash, split[1] throws and the caller gets Exito false.
        /// </summary>
        public virtual string ObtenerVentasPorObjetivo(string routeId, string fecha)
        {
            // resultado is a dynamic JObject, so fields can be set by name. It is shared by the
            // success and error paths, which both serialize it with Exito added.
            dynamic resultado = new JObject();
            try
            {
                JArray innovaciones = new JArray();
                JArray top = new JArray();
                JArray categorias = new JArray();
                string[] split = fecha.Split('-');
                using (eSFAEntities context = new eSFAEntities())
                {
                    string query = "select * from T_SALE_GOAL_X_SKU_PARAM where [year] = {0} AND [MONTH] = {1}";
                    // SqlQuery sends the {0} and {1} placeholders as query parameters rather than
                    // splicing them into the text. Year and month go in as the raw strings from
                    // the split.
                    IEnumerable<T_SALE_GOAL_X_SKU_PARAM> parametros = context.Database.SqlQuery<T_SALE_GOAL_X_SKU_PARAM>(query, split[0], split[1]);
                    query = "select * from T_SALE_GOAL_SKU where [year] = {0} AND [MONTH] = {1}";
                    // Holds the SKU lists keyed by TYPE. Only the "INNOVACION" and "TOP" types are
                    // read below, and rows of any other type are ignored.
                    IEnumerable<T_SALE_GOAL_SKU> grupoProductos = context.Database.SqlQuery<T_SALE_GOAL_SKU>(query, split[0], split[1]);
                    // The left join keeps every SKU with a goal row for the route, with or without
                    // a sale line that month, so each goal counts in the totals below.
                    query = "SELECT tsg.RUTA, tsg.FAMILIA, tsg.SKU, tsg.SKUD DESCRIPCION, tsg.VENTA, tsg.OBJETIVO FROM " + "(SELECT * FROM T_SALE_GOAL_X_SKU tsg WHERE tsg.ruta = {0} AND tsg.[year] = {1} AND tsg.[MONTH] = {2}) tsg LEFT JOIN " + "(select ti.ITEM_CODE, SUM(ti.LINE_TOTAL) VENTA from t_kpi_sales_row ti JOIN t_kpi_sales tks ON ti.DOC_ENTRY = tks.DOC_ENTRY " + "where tks.slp_code = {0} and YEAR(tks.doc_date) = {1} AND MONTH(tks.doc_date) = {2} " + "group by ti.ITEM_CODE) tks ON tsg.SKU = tks.ITEM_CODE";
                    
                    IEnumerable<SaleGoalSku> metas = context.Database.SqlQuery<SaleGoalSku>(query, routeId, split[0], split[1]);
                    // SqlQuery is deferred, so each Any() and each later enumeration of metas,
                    // parametros and grupoProductos runs its query again against the open context.
                    // Every use must stay inside this using block.
                    if (metas == null || !metas.Any() || parametros == null || !parametros.Any() || grupoProductos == null || !grupoProductos.Any())
                        throw new Exception("No hay informacion el dia de hoy para esta ruta");
                    int result;
                    // Each parameter is the string VALUE on the row whose ITEM matches exactly,
                    // case included. A missing row gives a null VALUE through ?., and that or
                    // non-integer text parses to 0, which the next check rejects.
                    int diasEfectivos = int.TryParse(parametros.FirstOrDefault(x => x.ITEM.Equals("DIAS_EFECTIVOS"))?.VALUE, out result) ? result : 0;
                    int diasProgramados = int.TryParse(parametros.FirstOrDefault(x => x.ITEM.Equals("DIAS_PROGRAMADOS"))?.VALUE, out result) ? result : 0;
                    int factorTA = int.TryParse(parametros.FirstOrDefault(x => x.ITEM.Equals("FACTOR_TA"))?.VALUE, out result) ? result : 0;
                    // Rejecting zero here keeps the projection's day ratio from dividing by zero.
                    // factorTA is required as well, but it is only echoed in the output and not
                    // used in any calculation.
                    if (diasEfectivos == 0 || diasProgramados == 0 || factorTA == 0)
                        throw new Exception("No hay parametros globales para calcular indicadores");
                    // A goal row joins this list when some product-group row of type INNOVACION
                    // has the same SKU. A goal row for that SKU still appears only once however
                    // many group rows match.
                    SaleGoalSku[] dataInnovacion = metas.Where(x => grupoProductos.Any(y => y.TYPE.Equals("INNOVACION") && y.SKU.Equals(x.SKU))).Select(delegate (SaleGoalSku x)
                    {
                        SaleGoalSku saleGoalSku = new SaleGoalSku();
                        saleGoalSku.SKU = x.SKU;
                        saleGoalSku.DESCRIPCION = x.DESCRIPCION;
                        saleGoalSku.VENTA = x.VENTA;
                        saleGoalSku.OBJETIVO = x.OBJETIVO;
                        // Progress is sale divided by goal, or 0 when the goal is 0. A null sale
                        // or goal from the left join gives a null AVANCE, because lifted decimal
                        // division yields null. For example, a sale of 50 and a goal of 100 give
                        // 0.5.
                        saleGoalSku.AVANCE = x.OBJETIVO == 0M ? 0M : x.VENTA / x.OBJETIVO;
                        // The decimal cast matters, since integer division of 10 by 20 would give
                        // 0 and then a division by zero. Worked: AVANCE 0.5 with 10 effective of
                        // 20 scheduled days gives 0.5 / 0.5 = 1.0, the full goal at the current
                        // rate.
                        saleGoalSku.PROYECCION = (diasEfectivos != 0 && diasProgramados != 0) ? saleGoalSku.AVANCE / ((decimal)diasEfectivos / diasProgramados) : 0M;
                        return saleGoalSku;
                    }).ToArray();
                    // Same shaping as the innovation list, but for SKUs tagged TOP, so a SKU
                    // tagged with both types is listed in both arrays.
                    SaleGoalSku[] dataTop = metas.Where(x => grupoProductos.Any(y => y.TYPE.Equals("TOP") && y.SKU.Equals(x.SKU))).Select(delegate (SaleGoalSku x)
                    {
                        SaleGoalSku saleGoalSku = new SaleGoalSku();
                        saleGoalSku.SKU = x.SKU;
                        saleGoalSku.DESCRIPCION = x.DESCRIPCION;
                        saleGoalSku.VENTA = x.VENTA;
                        saleGoalSku.OBJETIVO = x.OBJETIVO;
                        saleGoalSku.AVANCE = x.OBJETIVO == 0M ? 0M : x.VENTA / x.OBJETIVO;
                        saleGoalSku.PROYECCION = (diasEfectivos != 0 && diasProgramados != 0) ? saleGoalSku.AVANCE / ((decimal)diasEfectivos / diasProgramados) : 0M;
                        return saleGoalSku;
                    }).ToArray();
                    // Family totals sum every goal row of the family, SKUs with no sales included.
                    SaleGoalSku[] dataCategorias = metas.GroupBy(x => x.FAMILIA).Select(x => new SaleGoalSku
                    {
                        FAMILIA = x.Key,
                        VENTA = x.Sum(y => y.VENTA),
                        OBJETIVO = x.Sum(y => y.OBJETIVO)
                    }).Select(delegate (SaleGoalSku sku)
                    {
                        // Enumerable.Sum over nullable decimals skips nulls, so a family whose
                        // rows all lack sales totals 0 rather than null. Its AVANCE is therefore a
                        // number.
                        sku.AVANCE = sku.OBJETIVO == 0M ? 0M : sku.VENTA / sku.OBJETIVO;
                        sku.PROYECCION = (diasEfectivos != 0 && diasProgramados != 0) ? sku.AVANCE / ((decimal)diasEfectivos / diasProgramados) : 0M;
                        return sku;
                    }).ToArray();
                    // The query filters on one route, so this grouping yields at most one group.
                    // FirstOrDefault gives null only when metas is empty, and metas was already
                    // checked to be non-empty.
                    SaleGoalSku totalRuta = metas.GroupBy(x => x.RUTA).Select(x => new SaleGoalSku
                    {
                        VENTA = x.Sum(y => y.VENTA),
                        OBJETIVO = x.Sum(y => y.OBJETIVO)
                    }).Select(delegate (SaleGoalSku sku)
                    {
                        // The route total applies the same formulas to all of the route's goal
                        // rows, whatever their family or type.
                        sku.AVANCE = sku.OBJETIVO == 0M ? 0M : sku.VENTA / sku.OBJETIVO;
                        sku.PROYECCION = (diasEfectivos != 0 && diasProgramados != 0) ? sku.AVANCE / ((decimal)diasEfectivos / diasProgramados) : 0M;
                        return sku;
                    }).FirstOrDefault();
                    // Each SKU row becomes a JSON object. Venta and Objetivo are written as text
                    // in "F" format, which follows the current culture's decimal separator and
                    // digit count, while Proyeccion stays a number.
                    foreach (SaleGoalSku dato in dataInnovacion)
                    {
                        dynamic item = new JObject();
                        item.Sku = dato.SKU;
                        item.Descripcion = dato.DESCRIPCION;
                        item.Venta = dato.VENTA.HasValue ? dato.VENTA.Value.ToString("F") : null;
                        item.Objetivo = dato.OBJETIVO.HasValue ? dato.OBJETIVO.Value.ToString("F") : null;
                        string avance;
                        // Avance is recomputed from the raw values and written as text, so it
                        // equals AVANCE in value but not in type. A null goal or sale gives a null
                        // Avance.
                        if (dato.OBJETIVO == 0M)
                            avance = "0";
                        else
                            avance = (dato.VENTA / dato.OBJETIVO)?.ToString("F");
                        item.Avance = avance;
                        item.Proyeccion = dato.PROYECCION;
                        innovaciones.Add(item);
                    }
                    // Same mapping as the innovation loop, filling the Top array.
                    foreach (SaleGoalSku dato in dataTop)
                    {
                        dynamic item = new JObject();
                        item.Sku = dato.SKU;
                        item.Descripcion = dato.DESCRIPCION;
                        item.Venta = dato.VENTA.HasValue ? dato.VENTA.Value.ToString("F") : null;
                        item.Objetivo = dato.OBJETIVO.HasValue ? dato.OBJETIVO.Value.ToString("F") : null;
                        string avance;
                        if (dato.OBJETIVO == 0M)
                            avance = "0";
                        else
                            avance = (dato.VENTA / dato.OBJETIVO)?.ToString("F");
                        item.Avance = avance;
                        item.Proyeccion = dato.PROYECCION;
                        top.Add(item);
                    }
                    // Family rows carry Familia instead of Sku and Descripcion. Their sums are
                    // never null, so Venta and Objetivo always get formatted text here.
                    foreach (SaleGoalSku dato in dataCategorias)
                    {
                        dynamic item = new JObject();
                        item.Familia = dato.FAMILIA;
                        item.Venta = dato.VENTA.HasValue ? dato.VENTA.Value.ToString("F") : null;
                        item.Objetivo = dato.OBJETIVO.HasValue ? dato.OBJETIVO.Value.ToString("F") : null;
                        string avance;
                        if (dato.OBJETIVO == 0M)
                            avance = "0";
                        else
                            avance = (dato.VENTA / dato.OBJETIVO)?.ToString("F");
                        item.Avance = avance;
                        item.Proyeccion = dato.PROYECCION;
                        categorias.Add(item);
                    }
                    // The day counts and the factor are returned as text. The arrays are attached
                    // only after all three have been filled.
                    resultado.DiasEfectivos = diasEfectivos.ToString();
                    resultado.DiasProgramados = diasProgramados.ToString();
                    resultado.FactorTA = factorTA.ToString();
                    // The route totals are written as raw decimals, not as the "F"-formatted
                    // strings used in the per-row arrays.
                    resultado.Venta = totalRuta != null ? totalRuta.VENTA : null;
                    resultado.Objetivo = totalRuta != null ? totalRuta.OBJETIVO : null;
                    resultado.Avance = totalRuta != null ? totalRuta.AVANCE : null;
                    resultado.Proyeccion = totalRuta != null ? totalRuta.PROYECCION : null;
                    resultado.Familia = categorias;
                    resultado.Innovacion = innovaciones;
                    resultado.Top = top;
                }
                // Exito is set only after the context is disposed, so an error while closing it
                // still reaches the catch and yields Exito false.
                resultado.Exito = true;
                return JsonConvert.SerializeObject(resultado, Newtonsoft.Json.Formatting.None);
            }
            catch (Exception ex)
            {
                // Every exception ends here, including the two no-data throws, a missing dash in
                // fecha and database errors. The JSON then carries Exito false and the message
                // text, plus any fields already set on resultado.
                resultado.Exito = false;
                resultado.Mensaje = ex.Message;
                return JsonConvert.SerializeObject(resultado, Newtonsoft.Json.Formatting.None);
            }
        }
    }
}
