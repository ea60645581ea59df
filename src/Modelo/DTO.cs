/*
 * Plain data shapes with public get/set auto-properties and no logic, carrying request bodies in
 * and query rows out. KpiT groups five arrays whose element types match, column for column, the
 * entities T_KEY_PERFORMANCE_INDICATORS, t_kpi_sales, t_kpi_sales_row, t_kpi_log and
 * T_SHIPMENT_PRIORITY. The differences are that dates travel here as strings and DocEntry is an
 * int where the entities key on a string. KpiGeoposition, TopProducto, SaleGoalSku and Reason are
 * result rows whose property names must match the column names of the query that fills them.
 * Nullable numbers let a missing value stay null rather than turn into zero.
 */
namespace Cytenor.Esfa.Modelo.Entidades.DTO
{
    using System;

    /// <summary>Credenciales enviadas a /Login.</summary>
    public class UserT
    {
        public string User { get; set; }
        public string Pass { get; set; }
        public string HHID { get; set; }
    }

    /// <summary>Cliente nuevo enviado a /CrearNuevoCliente.</summary>
    public class NuevoClienteT
    {
        public string customer_id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Nullable, so a client that has no position sends nothing and the value stays null; a
        /// position of exactly 0 stays a real 0.
        /// </summary>
        public decimal? latitude { get; set; }
        public decimal? longitude { get; set; }
    }

    /// <summary>Carga de indicadores enviada a /KPI; las fechas van como dd/MM/yyyy HH:mm:ss.</summary>
    public class KpiT
    {
        /// <summary>
        /// Each array is a reference with no initializer, so any group the client leaves out is
        /// null rather than empty, and code that walks it must check first.
        /// </summary>
        public KpisT[] Kpis { get; set; }
        public KpiHT[] KpiH { get; set; }
        public KpiRT[] KpiR { get; set; }
        public KpiLT[] KpiL { get; set; }
        public KpiOT[] KpiO { get; set; }
    }

    /// <summary>
    /// One indicator row per route, customer and date, with the same fields as
    /// T_KEY_PERFORMANCE_INDICATORS minus the generated id and duration.
    /// </summary>
    public class KpisT
    {
        public string route_id { get; set; }
        public string customer_id { get; set; }
        /// <summary>
        /// Text, while the entity's curr_date is DateTime?, so storing it needs a parse with the
        /// pattern named on KpiT.
        /// </summary>
        public string curr_date { get; set; }
        public string sale_employee_id { get; set; }
        public decimal? latitude { get; set; }
        public decimal? longitude { get; set; }
        public decimal? total_invoices { get; set; }
        public decimal? total_sale_orders { get; set; }
        public decimal? total_cash { get; set; }
        public decimal? total_checks { get; set; }
        public decimal? total_deposits { get; set; }
        public decimal? coverage { get; set; }
        public decimal? effectiveness { get; set; }
        public decimal? drop_size_invoices { get; set; }
        public decimal? drop_size_sale_orders { get; set; }
    }

    /// <summary>
    /// Document header with the fields of t_kpi_sales in PascalCase; each date is text here but
    /// DateTime? in the entity.
    /// </summary>
    public class KpiHT
    {
        /// <summary>
        /// An int, while the t_kpi_sales key DOC_ENTRY is a string, so the value has to be
        /// converted on the way in.
        /// </summary>
        public int DocEntry { get; set; }
        public int Series { get; set; }
        public int DocNum { get; set; }
        public string SystemCompanyId { get; set; }
        public string DocType { get; set; }
        public string Canceled { get; set; }
        public string Printed { get; set; }
        public string DocDate { get; set; }
        public string DocDueDate { get; set; }
        public string CardCode { get; set; }
        public string CardName { get; set; }
        public decimal? DiscSum { get; set; }
        public decimal? DocTotal { get; set; }
        public decimal? PaidToDate { get; set; }
        public string SlpCode { get; set; }
        public string CreateDate { get; set; }
        public string SerieType { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
    }

    /// <summary>
    /// Document line; DocEntry together with LineNum is the same pair that makes up the composite
    /// key of t_kpi_sales_row.
    /// </summary>
    public class KpiRT
    {
        public int DocEntry { get; set; }
        public string DocType { get; set; }
        public int LineNum { get; set; }
        public string ItemCode { get; set; }
        public decimal? Quantity { get; set; }
        public decimal? Price { get; set; }
        public decimal? DiscPrcnt { get; set; }
        public decimal? LineTotal { get; set; }
        public string FamilyId { get; set; }
        public string BrandId { get; set; }
        public string FlavorId { get; set; }
        public string SellingUm { get; set; }
        public string StockUm { get; set; }
        public decimal? SellingQty { get; set; }
    }

    /// <summary>
    /// Has no ID, because t_kpi_log keys on an int ID that the entity side supplies.
    /// </summary>
    public class KpiLT
    {
        public string curr_date { get; set; }
        public string customer_id { get; set; }
        public string description { get; set; }
        public string event_type { get; set; }
        public decimal? latitude { get; set; }
        public decimal? longitude { get; set; }
        public string route_id { get; set; }
    }

    /// <summary>
    /// Fields of T_SHIPMENT_PRIORITY with lowercase names; embarque, ruta and cliente together form
    /// that table's key, so two entries sharing all three clash.
    /// </summary>
    public class KpiOT
    {
        public string cliente { get; set; }
        public string ruta { get; set; }
        public string system_company_id { get; set; }
        public string embarque { get; set; }
        public int? prioridad { get; set; }
        public string fecha { get; set; }
    }

    /// <summary>Fila de visita o venta leída por SqlQuery para la ejecución de ruta.</summary>
    public class KpiGeoposition
    {
        public string customer_id { get; set; }
        public string name { get; set; }
        public decimal? latitude { get; set; }
        public decimal? longitude { get; set; }
        public decimal? total_cash { get; set; }
        public int? doc_num { get; set; }
        public int? series { get; set; }
        public string serie_type { get; set; }
        public string canceled { get; set; }
        /// <summary>
        /// A real DateTime? here, unlike the string dates of the upload shapes, because it is read
        /// back from a query and not sent by a client.
        /// </summary>
        public DateTime? doc_date { get; set; }
        public string fuera { get; set; }
    }

    /// <summary>Venta sumada por producto o por familia.</summary>
    public class TopProducto
    {
        /// <summary>
        /// Which of ITEM_CODE and FAMILY_ID the query fills depends on how it groups the rows.
        /// </summary>
        public string ITEM_CODE { get; set; }
        public string FAMILY_ID { get; set; }
        public string DESCRIPTION { get; set; }
        public decimal? LINE_TOTAL { get; set; }
    }

    /// <summary>Venta del mes contra la meta de un SKU.</summary>
    public class SaleGoalSku
    {
        public string RUTA { get; set; }
        public string FAMILIA { get; set; }
        public string SKU { get; set; }
        public string DESCRIPCION { get; set; }
        public decimal? VENTA { get; set; }
        public decimal? OBJETIVO { get; set; }
        public decimal? AVANCE { get; set; }
        public decimal? PROYECCION { get; set; }
    }

    /// <summary>Razón de no venta con su número de casos.</summary>
    public class Reason
    {
        /// <summary>
        /// Non-nullable ints, so a query that returns NULL for REASON_ID or COUNT cannot be read
        /// into this class.
        /// </summary>
        public int REASON_ID { get; set; }
        public string DESCRIPTION { get; set; }
        public int COUNT { get; set; }
    }
}
