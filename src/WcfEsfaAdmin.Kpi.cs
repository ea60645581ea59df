/*
 * Takes a KPI payload and writes it to the database in one transaction: KPI rows per route and
 * customer, sales document headers with their lines, event log entries and shipment priorities.
 * Each section runs only when its array is non-empty. Raw SQL deletes run at once inside the
 * transaction, while the new entities wait for a single SaveChanges before the commit. Any
 * exception rolls the whole batch back, deletes included, and the error text is returned as a JSON
 * string in place of "exito".
 */
using Newtonsoft.Json;
using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        /// <summary>
        /// Returns a JSON-serialized string rather than throwing, so callers tell success from
        /// failure by comparing the text with "exito".
        /// </summary>
        public virtual string KPI(KpiT content)
        {
            using (var context = new eSFAEntities())
            {
                try
                {
                    // The transaction must be opened here so that the raw deletes and the later
                    // SaveChanges share it, and so that CurrentTransaction is set when the catch
                    // blocks roll back.
                    context.Database.BeginTransaction();

                    if (content.Kpis != null && content.Kpis.Length > 0)
                    {
                        // Sales lines are deleted before their headers because the subquery finds
                        // them through t_kpi_sales; once the headers are gone it would match
                        // nothing. Both deletes use only the first KPI's customer_id, with null
                        // sent as an empty string.
                        context.Database.ExecuteSqlCommand("delete from t_kpi_sales_row where doc_entry in (select doc_entry from t_kpi_sales where card_code = {0})", content.Kpis.First().customer_id ?? string.Empty);
                        context.Database.ExecuteSqlCommand("delete from t_kpi_sales where card_code = {0}", content.Kpis.First().customer_id ?? string.Empty);
                        // The first entry's route_id is used for every KPI row added below,
                        // whatever route the other entries carry.
                        var route_id = content.Kpis.First().route_id;
                        // Skips entries whose customer already has a stored KPI for this route
                        // dated today (DiffDays of 0). The filter is deferred and runs in memory
                        // over the array, so one database query per entry runs when AddRange
                        // enumerates it. Duplicates inside the same payload are not caught,
                        // because pending inserts are not yet in the database.
                        var kpis = content.Kpis.Where(a => context.T_KEY_PERFORMANCE_INDICATORS.Where(b => DbFunctions.DiffDays(b.curr_date, DateTime.Today) == 0 && b.route_id.Equals(route_id)).Select(b => b.customer_id).Contains(a.customer_id) == false);
                        // Dates must match "dd/MM/yyyy HH:mm:ss" exactly, as in "05/03/2024
                        // 14:30:00". Any other form throws a FormatException, which the general
                        // catch turns into a rollback.
                        context.T_KEY_PERFORMANCE_INDICATORS.AddRange(kpis.Select(x => new T_KEY_PERFORMANCE_INDICATORS()
                        {
                            route_id = route_id,
                            curr_date = DateTime.ParseExact(x.curr_date, "dd/MM/yyyy HH:mm:ss", null),
                            sale_employee_id = x.sale_employee_id,
                            latitude = x.latitude,
                            longitude = x.longitude,
                            total_invoices = x.total_invoices,
                            total_sale_orders = x.total_sale_orders,
                            total_cash = x.total_cash,
                            total_checks = x.total_checks,
                            total_deposits = x.total_deposits,
                            coverage = x.coverage,
                            effectiveness = x.effectiveness,
                            drop_size_invoices = x.drop_size_invoices,
                            drop_size_sale_orders = x.drop_size_sale_orders,
                            customer_id = x.customer_id
                        }));
                    }

                    if (content.KpiH != null && content.KpiH.Length > 0)
                    {
                        foreach (var kpih in content.KpiH)
                        {
                            // DOC_ENTRY is a composite key built from DocEntry, Series and DocNum.
                            // For example, 15, 3 and 120 give "15_3_120". The lines below store
                            // the same key so they can be joined back to this header.
                            context.t_kpi_sales.Add(new t_kpi_sales
                            {
                                DOC_ENTRY = string.Format("{0:####}_{1}_{2:####}", kpih.DocEntry, kpih.Series, kpih.DocNum),
                                SYSTEM_COMPANY_ID = kpih.SystemCompanyId,
                                DOC_NUM = kpih.DocNum,
                                DOC_TYPE = kpih.DocType,
                                CANCELED = kpih.Canceled,
                                PRINTED = kpih.Printed,
                                DOC_DATE = DateTime.ParseExact(kpih.DocDate, "dd/MM/yyyy HH:mm:ss", null),
                                DOC_DUE_DATE = DateTime.ParseExact(kpih.DocDueDate, "dd/MM/yyyy HH:mm:ss", null),
                                CARD_CODE = kpih.CardCode,
                                CARD_NAME = kpih.CardName,
                                DISC_SUM = kpih.DiscSum,
                                DOC_TOTAL = kpih.DocTotal,
                                PAID_TO_DATE = kpih.PaidToDate,
                                SLP_CODE = kpih.SlpCode,
                                CREATE_DATE = DateTime.ParseExact(kpih.CreateDate, "dd/MM/yyyy HH:mm:ss", null),
                                SERIES = kpih.Series,
                                SERIE_TYPE = kpih.SerieType,
                                LATITUDE = kpih.Latitude,
                                LONGITUDE = kpih.Longitude
                            });
                            // Lines are matched to the header by the raw DocEntry value. A line
                            // whose DocEntry matches no header in the payload is never saved.
                            context.t_kpi_sales_row.AddRange(content.KpiR.Where(x => x.DocEntry == kpih.DocEntry).Select(x => new t_kpi_sales_row
                            {
                                DOC_ENTRY = string.Format("{0:####}_{1}_{2:####}", kpih.DocEntry, kpih.Series, kpih.DocNum),
                                DOC_TYPE = x.DocType,
                                LINE_NUM = x.LineNum,
                                ITEM_CODE = x.ItemCode,
                                QUANTITY = x.Quantity,
                                PRICE = x.Price,
                                DISC_PRCNT = x.DiscPrcnt,
                                LINE_TOTAL = x.LineTotal,
                                FAMILY_ID = x.FamilyId,
                                BRAND_ID = x.BrandId,
                                FLAVOR_ID = x.FlavorId,
                                SELLING_UM = x.SellingUm,
                                STOCK_UM = x.StockUm,
                                SELLING_QTY = x.SellingQty
                            }));
                        }
                    }

                    if (content.KpiL != null && content.KpiL.Length > 0)
                    {
                        // When an entry has no date, the server's local current time is stored
                        // instead.
                        context.t_kpi_log.AddRange(content.KpiL.Select(x => new t_kpi_log()
                        {
                            CURR_DATE = !string.IsNullOrEmpty(x.curr_date) ? DateTime.ParseExact(x.curr_date, "dd/MM/yyyy HH:mm:ss", null) : DateTime.Now,
                            CUSTOMER_ID = x.customer_id,
                            DESCRIPTION = x.description,
                            EVENT_TYPE = x.event_type,
                            LATITUDE = x.latitude,
                            LONGITUDE = x.longitude,
                            ROUTE_ID = x.route_id
                        }));
                    }

                    if (content.KpiO != null && content.KpiO.Length > 0)
                    {
                        // Old priorities are deleted only for the first entry's embarque and ruta.
                        // Entries in the same batch for other shipments are inserted without any
                        // earlier delete.
                        context.Database.ExecuteSqlCommand("delete from T_SHIPMENT_PRIORITY where EMBARQUE = {0} and RUTA = {1}", content.KpiO.First().embarque ?? string.Empty, content.KpiO.First().ruta ?? string.Empty);
                        context.T_SHIPMENT_PRIORITY.AddRange(content.KpiO.Select(x => new T_SHIPMENT_PRIORITY()
                        {
                            CLIENTE = x.cliente,
                            RUTA = x.ruta,
                            SYSTEM_COMPANY_ID = x.system_company_id,
                            EMBARQUE = x.embarque,
                            PRIORIDAD = x.prioridad,
                            FECHA = !string.IsNullOrEmpty(x.fecha) ? DateTime.ParseExact(x.fecha, "dd/MM/yyyy HH:mm:ss", null) : DateTime.Now
                        }));
                    }

                    // All pending inserts are written here, after the deletes. Commit then makes
                    // the deletes and the inserts permanent together.
                    context.SaveChanges();
                    context.Database.CurrentTransaction.Commit();

                    return JsonConvert.SerializeObject("exito");

                }
                catch (DbEntityValidationException ex)
                {
                    // Rolling back also undoes the raw deletes, so earlier data survives a failed
                    // batch.
                    context.Database.CurrentTransaction.Rollback();
                    string response = string.Empty;
                    foreach (var eve in ex.EntityValidationErrors)
                    {
                        // All entities and their property errors are joined into one string with
                        // no separators between entries.
                        response += string.Format("Entity of type \"{0}\" in state \"{1}\" has the following validation errors: ", eve.Entry.Entity.GetType().Name, eve.Entry.State);
                        foreach (var ve in eve.ValidationErrors)
                        {
                            response += string.Format("- Property: \"{0}\", Error: \"{1}\"", ve.PropertyName, ve.ErrorMessage);
                        }
                    }
                    return JsonConvert.SerializeObject(response);
                }
                catch (Exception ex)
                {
                    // Handles every other failure as well, such as date parse errors and SQL
                    // errors. It returns the full exception text, stack trace included.
                    context.Database.CurrentTransaction.Rollback();
                    return JsonConvert.SerializeObject(ex.ToString());
                }
            }
        }
    }
}
