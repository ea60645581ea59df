/*
 * Entity Framework 6 code-first mapping of the eSFA tables: the eSFAEntities context exposes one
 * DbSet per table, and each entity class lists that table's columns with its key. The context
 * neither creates nor migrates the database, so every mapped table and column must already exist
 * under exactly these names. Keys come from [Key]; composite keys also set Column(Order) so EF
 * knows the order of their parts. The last two classes have no key and no DbSet, so they stay
 * outside the model and the context does not track them.
 */
namespace Cytenor.Esfa.Modelo.Entidades
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity;
    using System.Data.Entity.ModelConfiguration.Conventions;

    /// <summary>
    /// Contexto de datos de eSFA, sobre la cadena de conexión eSFAEntities. Cada tabla se llama
    /// como su clase.
    /// </summary>
    public class eSFAEntities : DbContext
    {
        /// <summary>
        /// Runs once per process before any instance; a null initializer stops EF6 from creating
        /// the database or checking its schema, so a missing table only shows up when a query
        /// fails.
        /// </summary>
        static eSFAEntities()
        {
            Database.SetInitializer<eSFAEntities>(null);
        }

        /// <summary>
        /// The "name=" form makes EF6 take the string from the config file's connectionStrings
        /// section and throw if no eSFAEntities entry exists, instead of treating the text as a
        /// database name.
        /// </summary>
        public eSFAEntities() : base("name=eSFAEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, EF6 would look for pluralized tables such as T_USERs, and every query
            // would fail against the existing schema.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        /// <summary>
        /// T_SALE_GOAL_X_SKU_PARAM and T_SALE_GOAL_SKU get no DbSet here, so LINQ cannot query them
        /// through this context.
        /// </summary>
        public virtual DbSet<T_ROUTE> T_ROUTE { get; set; }
        public virtual DbSet<T_KEY_PERFORMANCE_INDICATORS> T_KEY_PERFORMANCE_INDICATORS { get; set; }
        public virtual DbSet<T_CUSTOMERS_X_T_ROUTE> T_CUSTOMERS_X_T_ROUTE { get; set; }
        public virtual DbSet<t_kpi_sales> t_kpi_sales { get; set; }
        public virtual DbSet<t_kpi_sales_row> t_kpi_sales_row { get; set; }
        public virtual DbSet<t_kpi_log> t_kpi_log { get; set; }
        public virtual DbSet<T_SHIPMENT_PRIORITY> T_SHIPMENT_PRIORITY { get; set; }
        public virtual DbSet<T_SYSTEM_COMPANY> T_SYSTEM_COMPANY { get; set; }
        public virtual DbSet<T_USER> T_USER { get; set; }
        public virtual DbSet<T_ESFA_LICENSES> T_ESFA_LICENSES { get; set; }
    }

    public class T_ROUTE
    {
        [Key]
        public string ROUTE_ID { get; set; }
        public string DESCRIPTION { get; set; }
        public string SALE_EMPLOYEE_ID { get; set; }
        public string WAREHOUSE_ID { get; set; }
        public string DISCOUNT_CODE { get; set; }
        public string NAME { get; set; }
        public string SUPERVISOR { get; set; }
    }

    public class T_KEY_PERFORMANCE_INDICATORS
    {
        /// <summary>
        /// A single int key is treated by EF6 as store-generated identity, so inserts leave id at 0
        /// and read the new value back after SaveChanges.
        /// </summary>
        [Key]
        public int id { get; set; }
        public string route_id { get; set; }
        public string customer_id { get; set; }
        /// <summary>
        /// DateTime? here but a string in KpisT.
        /// </summary>
        public DateTime? curr_date { get; set; }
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
        /// <summary>
        /// Only the entity has duration; KpisT carries no such field, so it stays null unless set
        /// elsewhere.
        /// </summary>
        public decimal? duration { get; set; }
    }

    public class T_CUSTOMERS_X_T_ROUTE
    {
        /// <summary>
        /// Four-part key: one customer can appear on the same route once for each DAY_ and WEEK_
        /// pair. EF6 needs the Column orders to build a composite key from annotations.
        /// </summary>
        [Key, Column(Order = 0)]
        public string ROUTE_ID { get; set; }
        [Key, Column(Order = 1)]
        public string CUSTOMER_ID { get; set; }
        [Key, Column(Order = 2)]
        public string DAY_ { get; set; }
        [Key, Column(Order = 3)]
        public string WEEK_ { get; set; }
    }

    public class t_kpi_sales
    {
        /// <summary>
        /// A string key is not store-generated, so the caller must set DOC_ENTRY before adding a
        /// row.
        /// </summary>
        [Key]
        public string DOC_ENTRY { get; set; }
        public string SYSTEM_COMPANY_ID { get; set; }
        public int? DOC_NUM { get; set; }
        public string DOC_TYPE { get; set; }
        public string CANCELED { get; set; }
        public string PRINTED { get; set; }
        public DateTime? DOC_DATE { get; set; }
        public DateTime? DOC_DUE_DATE { get; set; }
        public string CARD_CODE { get; set; }
        public string CARD_NAME { get; set; }
        public decimal? DISC_SUM { get; set; }
        public decimal? DOC_TOTAL { get; set; }
        public decimal? PAID_TO_DATE { get; set; }
        public string SLP_CODE { get; set; }
        public DateTime? CREATE_DATE { get; set; }
        public int? SERIES { get; set; }
        public string SERIE_TYPE { get; set; }
        public decimal? LATITUDE { get; set; }
        public decimal? LONGITUDE { get; set; }
    }

    public class t_kpi_sales_row
    {
        /// <summary>
        /// Joined to t_kpi_sales only by equal DOC_ENTRY values; there is no navigation property,
        /// so EF enforces no link between header and lines.
        /// </summary>
        [Key, Column(Order = 0)]
        public string DOC_ENTRY { get; set; }
        [Key, Column(Order = 1)]
        public int LINE_NUM { get; set; }
        public string DOC_TYPE { get; set; }
        public string ITEM_CODE { get; set; }
        public decimal? QUANTITY { get; set; }
        public decimal? PRICE { get; set; }
        public decimal? DISC_PRCNT { get; set; }
        public decimal? LINE_TOTAL { get; set; }
        public string FAMILY_ID { get; set; }
        public string BRAND_ID { get; set; }
        public string FLAVOR_ID { get; set; }
        public string SELLING_UM { get; set; }
        public string STOCK_UM { get; set; }
        public decimal? SELLING_QTY { get; set; }
    }

    public class t_kpi_log
    {
        /// <summary>
        /// Int key, so EF6 treats it as identity and the database assigns it on insert.
        /// </summary>
        [Key]
        public int ID { get; set; }
        public DateTime? CURR_DATE { get; set; }
        public string CUSTOMER_ID { get; set; }
        public string DESCRIPTION { get; set; }
        public string EVENT_TYPE { get; set; }
        public decimal? LATITUDE { get; set; }
        public decimal? LONGITUDE { get; set; }
        public string ROUTE_ID { get; set; }
    }

    public class T_SHIPMENT_PRIORITY
    {
        /// <summary>
        /// Key in the order EMBARQUE, RUTA, CLIENTE, which is also the order of values that
        /// DbSet.Find expects.
        /// </summary>
        [Key, Column(Order = 0)]
        public string EMBARQUE { get; set; }
        [Key, Column(Order = 1)]
        public string RUTA { get; set; }
        [Key, Column(Order = 2)]
        public string CLIENTE { get; set; }
        public string SYSTEM_COMPANY_ID { get; set; }
        public int? PRIORIDAD { get; set; }
        public DateTime? FECHA { get; set; }
    }

    public class T_SYSTEM_COMPANY
    {
        [Key]
        public string SYSTEM_COMPANY_ID { get; set; }
        public string RECORD { get; set; }
    }

    public class T_USER
    {
        /// <summary>
        /// Text key, so USER_ID must be set by the caller and is matched as the database compares
        /// strings.
        /// </summary>
        [Key]
        public string USER_ID { get; set; }
        public string PASSWORD { get; set; }
        public string USER_TYPE { get; set; }
        public string FIRST_NAME { get; set; }
        public string LAST_NAME { get; set; }
    }

    public class T_ESFA_LICENSES
    {
        /// <summary>
        /// At most one LICENSE per company and route pair.
        /// </summary>
        [Key, Column(Order = 0)]
        public string SYSTEM_COMPANY_ID { get; set; }
        [Key, Column(Order = 1)]
        public string ROUTE_ID { get; set; }
        public string LICENSE { get; set; }
    }

    /// <summary>Parámetro global de metas del mes (DIAS_EFECTIVOS, DIAS_PROGRAMADOS, FACTOR_TA).</summary>
    public class T_SALE_GOAL_X_SKU_PARAM
    {
        public string ITEM { get; set; }
        public string VALUE { get; set; }
    }

    /// <summary>Grupo (INNOVACION o TOP) al que pertenece un SKU en el mes.</summary>
    public class T_SALE_GOAL_SKU
    {
        /// <summary>
        /// Keyless like the class above, so EF never tracks or updates these rows.
        /// </summary>
        public string TYPE { get; set; }
        public string SKU { get; set; }
    }
}
