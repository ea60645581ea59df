/*
 * Exposes three service operations on top of WcfEsfaAdmin, each opening its own eSFAEntities
 * context and returning a JSON string: the routes a user may see, the planned and actual customer
 * points of one route on one day, and a login check. Query results are copied field by field into
 * JObject items, and callers read the JSON by property names such as RouteId or Fuera. When
 * something throws, the route methods return the bare exception message instead of JSON, while
 * Login still returns a JSON object with Exito set to false and Mensaje set.
 */
using eSFAApi.Vertical;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.ServiceModel;

namespace eSFAApi
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class WcfIxdenex : WcfEsfaAdmin
    {
        public override string ObtenerRutas(string user)
        {
            try
            {
                using (eSFAEntities context = new eSFAEntities())
                {
                    JArray json = new JArray();
                    // Routes supervised by the user come first. The empty-string check keeps rows
                    // with no supervisor out of the result.
                    List<T_ROUTE> ruta = context.T_ROUTE.Where(x => !string.IsNullOrEmpty(x.SUPERVISOR) && x.SUPERVISOR.Equals(user)).ToList();

                    // Only when the user supervises nothing are the routes assigned to them
                    // through the user link table used, so the two sources are never merged.
                    if (!ruta.Any())
                    {
                        ruta = context.Database
                                      .SqlQuery<T_ROUTE>("SELECT b.* FROM T_ROUTE_X_T_CAT_USER a JOIN T_ROUTE b ON a.ROUTE_ID = b.ROUTE_ID WHERE a.USER_ID = @user",
                                                         new SqlParameter("@user", (object)user ?? DBNull.Value)).ToList();
                    }

                    foreach (var item in ruta)
                    {
                        dynamic jsonObject = new JObject();

                        jsonObject.RouteId = item.ROUTE_ID;
                        jsonObject.Description = item.DESCRIPTION;
                        jsonObject.SaleEmployeeId = item.SALE_EMPLOYEE_ID;
                        jsonObject.WarehouseId = item.WAREHOUSE_ID;
                        jsonObject.DiscountCode = item.DISCOUNT_CODE;
                        jsonObject.Name = item.NAME;
                        // Every route gets the same fixed image name.
                        jsonObject.PathImagen = "Rutas.png";
                        json.Add(jsonObject);

                    }

                    // No matching routes serializes to an empty array, "[]".
                    return JsonConvert.SerializeObject(json);
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public override string ObtenerEjecucionRuta(string idRuta, string fecha)
        {
            try
            {
                // Expects year, month and day separated by '-'. With fewer than three parts the
                // indexing throws, and the catch returns only the message.
                string[] fechas = fecha.Split('-');
                // DayOfWeek counts Sunday as 0 up to Saturday as 6, so a Monday gives 1. This
                // number is matched against the DAY_ column.
                int diaSemana = (int)new DateTime(Convert.ToInt16(fechas[0]), Convert.ToInt16(fechas[1]), Convert.ToInt16(fechas[2])).DayOfWeek;
                // Never changes, so only plan rows for week 1 are selected.
                int semana = 1;

                using (eSFAEntities context = new eSFAEntities())
                {
                    // The planned customers of the route for that weekday are full outer joined
                    // with the KPI rows for that route and date, which are left joined to their
                    // sales. A planned customer with no activity keeps its own name and
                    // coordinates and has null sale fields. A KPI customer outside the plan gets
                    // fuera = 'Y', and its id and name come from the KPI or sale. Coordinates
                    // prefer the sale, then the KPI, then the customer record.
                    string sql = "SELECT ISNULL(tcxr.CUSTOMER_ID, tk.customer_id) CUSTOMER_ID, ISNULL(tc.name, tk.card_name) name, ISNULL(tk.latitude, tc.latitude) LATITUDE, ISNULL(tk.longitude, tc.longitude) LONGITUDE, tk.total_cash, tk.DOC_NUM, tk.SERIES, tk.SERIE_TYPE, tk.CANCELED, tk.doc_date, CASE WHEN tcxr.CUSTOMER_ID IS NULL THEN 'Y' ELSE 'N' END fuera " +
                                $"FROM(SELECT * FROM T_CUSTOMERS_X_T_ROUTE WHERE ROUTE_ID = @idRuta AND DAY_ = {diaSemana} and WEEK_ = {semana}) tcxr " +
                                "JOIN t_customer tc ON tcxr.customer_id = tc.customer_id " +
                                "FULL outer join (SELECT tkpi.customer_id, ISNULL(tks.LATITUDE, tkpi.latitude) LATITUDE, ISNULL(tks.LONGITUDE, tkpi.longitude) LONGITUDE, tks.doc_total total_cash, tks.DOC_NUM, tks.SERIES, tks.SERIE_TYPE, tks.CANCELED, ISNULL(tks.DOC_DATE, tkpi.curr_date) doc_date, tks.card_name FROM T_KEY_PERFORMANCE_INDICATORS tkpi LEFT JOIN t_kpi_sales tks ON tkpi.customer_id = tks.CARD_CODE AND tkpi.route_id = tks.SLP_CODE AND CAST(tks.DOC_DATE as DATE) = CAST(tkpi.curr_date as DATE) " +
                                    "WHERE tkpi.route_id = @idRuta " +
                                    "AND CAST(tkpi.curr_date as DATE) = CAST(@fecha AS DATE)) tk " +
                                "ON tcxr.CUSTOMER_ID = tk.customer_id ";

                    DbRawSqlQuery<KpiGeoposition> colPoints = context.Database.SqlQuery<KpiGeoposition>(sql,
                        new SqlParameter("@idRuta", (object)idRuta ?? DBNull.Value),
                        new SqlParameter("@fecha", fechas[0] + fechas[1].PadLeft(2, '0') + fechas[2].PadLeft(2, '0')));
                    JArray json = new JArray();

                    // Enumerating the DbRawSqlQuery runs the query, and that happens inside the
                    // try and before the context is disposed.
                    foreach (KpiGeoposition item in colPoints)
                    {
                        dynamic jsonObject = new JObject();
                        jsonObject.CustomerId = item.customer_id;
                        jsonObject.Name = item.name;
                        // The "####" format prints no zeros, so 1234 gives "1234" and 0 gives an
                        // empty string, while a null number stays null.
                        jsonObject.DocNum = item.doc_num?.ToString("####");
                        jsonObject.Series = item.series;
                        jsonObject.SerieType = item.serie_type;
                        jsonObject.Latitud = item.latitude;
                        jsonObject.Longitude = item.longitude;
                        jsonObject.Venta = item.total_cash;
                        jsonObject.Canceled = item.canceled;
                        // "HH" is the 24-hour clock. A missing date becomes an empty string.
                        jsonObject.DocDate = item.doc_date?.ToString("dd/MM/yy HH:mm") ?? string.Empty;
                        // 'Y' marks a customer with activity that day who is not in the route plan
                        // for that day.
                        jsonObject.Fuera = item.fuera;
                        json.Add(jsonObject);
                    }

                    return JsonConvert.SerializeObject(json);
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public override string Login(UserT resultado)
        {
            // Created before the try so the catch can still fill in and return the same object.
            dynamic responseWS = new JObject();

            try
            {
                CriptografiaServicio criptografia = new CriptografiaServicio();

                using (eSFAEntities context = new eSFAEntities())
                {
                    // Type 'H' users are checked first, by comparing the encrypted form of the
                    // given password with the stored one. A match succeeds at once, without
                    // directory or privilege checks.
                    var usuario = context.Database
                                     .SqlQuery<T_USER>("SELECT * FROM T_USER tu WHERE tu.USER_ID = @user AND tu.USER_TYPE = 'H' AND tu.PASSWORD = @pass",
                                                       new SqlParameter("@user", (object)resultado.User ?? DBNull.Value),
                                                       new SqlParameter("@pass", (object)criptografia.Cifrar(resultado.Pass) ?? DBNull.Value))
                                     .FirstOrDefault();

                    if (usuario != null)
                    {
                        responseWS.Exito = true;
                        return JsonConvert.SerializeObject(responseWS);
                    }

                    // Only when UseAD is "Y" are the credentials also checked against the domain
                    // named by the AD setting, and failing there ends the login.
                    if (ConfigurationManager.AppSettings["UseAD"] != null && ConfigurationManager.AppSettings["UseAD"] == "Y")
                    {
                        using (PrincipalContext DomainContext = new PrincipalContext(ContextType.Domain, ConfigurationManager.AppSettings["AD"]))
                        {
                            if (!DomainContext.ValidateCredentials(resultado.User, resultado.Pass, ContextOptions.Negotiate))
                            {
                                responseWS.Exito = false;
                                return JsonConvert.SerializeObject(responseWS);
                            }
                        }
                    }

                    // Type 'D' users still need a stored password matching the encrypted one, even
                    // after a successful domain check.
                    usuario = context.Database
                                     .SqlQuery<T_USER>("SELECT * FROM T_USER tu WHERE tu.USER_ID = @user AND tu.USER_TYPE = 'D' AND tu.PASSWORD = @pass",
                                                       new SqlParameter("@user", (object)resultado.User ?? DBNull.Value),
                                                       new SqlParameter("@pass", (object)criptografia.Cifrar(resultado.Pass) ?? DBNull.Value))
                                     .FirstOrDefault();

                    if (usuario == null)
                    {
                        responseWS.Exito = false;
                        return JsonConvert.SerializeObject(responseWS);
                    }

                    // The user's roles must also grant a privilege whose id starts with
                    // 'itm_mer_pro'. The password is not checked again here.
                    usuario = context.Database
                                     .SqlQuery<T_USER>("SELECT tu.* FROM T_USER tu JOIN T_USER_X_T_SYSTEM_COMPANY tuxtsc ON tu.USER_ID = tuxtsc.USER_ID JOIN T_PRIV_X_ROLE tpxr ON tpxr.ROLE_ID = tuxtsc.ROLE_ID " +
                                                    "WHERE tu.USER_ID = @user AND tu.USER_TYPE = 'D' and tpxr.PRIVILEGE_ID like 'itm_mer_pro%'",
                                                       new SqlParameter("@user", (object)resultado.User ?? DBNull.Value))
                                     .FirstOrDefault();

                    if (usuario == null)
                    {
                        responseWS.Exito = false;
                        return JsonConvert.SerializeObject(responseWS);
                    }

                    responseWS.Exito = true;

                    return JsonConvert.SerializeObject(responseWS);
                }
            }
            catch (Exception e)
            {
                // Any exception, including database or directory errors, is reported as a failed
                // login with the exception message in Mensaje.
                responseWS.Exito = false;
                responseWS.Mensaje = e.Message;
                return JsonConvert.SerializeObject(responseWS);
            }
        }
    }
}
