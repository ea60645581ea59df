/*
 * Checks the route reports of both services against rows built by helpers that write INSERT
 * statements: Kpi writes visits, Venta sale headers, Linea sale lines and Plan R1's weekly plan.
 * Each test resets the database with its own rows, calls one report for R1, and compares the JSON
 * fields with figures worked out from those rows. Rows on other days and routes are mixed in to
 * test the filters by route and day. The last test covers empty days and dates that do not parse.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace eSFAApi.Tests
{
    /// <summary>The route reports for R1 on 2024-03-05 (a Tuesday), on rows worked out by hand.</summary>
    public class ReportesTests
    {
        private const string Fecha = "2024-3-5";

        /// <summary>
        /// coverage and duration are pasted in as SQL literals and are NULL unless given. Every
        /// visit sits at 14.61, -90.61.
        /// </summary>
        private static string Kpi(string ruta, string cliente, string fecha, string coverage = "NULL", string duration = "NULL") =>
            $"INSERT INTO T_KEY_PERFORMANCE_INDICATORS (route_id, customer_id, curr_date, latitude, longitude, coverage, duration) VALUES ('{ruta}', '{cliente}', '{fecha}', 14.61, -90.61, {coverage}, {duration});\n";

        /// <summary>
        /// DOC_NUM 12, SERIES 3, type F and CANCELED 'N' are fixed. The total, latitude and
        /// longitude are SQL numbers, and the position is 14.56, -90.55 unless given.
        /// </summary>
        private static string Venta(string doc, string tipo, string ruta, string cliente, string fecha, string total, string lat = "14.56", string lon = "-90.55") =>
            "INSERT INTO t_kpi_sales (DOC_ENTRY, DOC_NUM, SERIES, SERIE_TYPE, CANCELED, DOC_TYPE, SLP_CODE, CARD_CODE, DOC_DATE, DOC_TOTAL, LATITUDE, LONGITUDE) " +
            $"VALUES ('{doc}', 12, 3, 'F', 'N', '{tipo}', '{ruta}', '{cliente}', '{fecha}', {total}, {lat}, {lon});\n";

        private static string Linea(string doc, int linea, string item, string familia, string total) =>
            $"INSERT INTO t_kpi_sales_row (DOC_ENTRY, LINE_NUM, ITEM_CODE, FAMILY_ID, LINE_TOTAL) VALUES ('{doc}', {linea}, '{item}', '{familia}', {total});\n";

        /// <summary>
        /// DAY_ follows DayOfWeek numbering with Sunday as 0, so 2 plans a customer on Tuesdays
        /// such as 2024-03-05. WEEK_ is always 1.
        /// </summary>
        private static string Plan(string cliente, object dia) =>
            $"INSERT INTO T_CUSTOMERS_X_T_ROUTE (ROUTE_ID, CUSTOMER_ID, DAY_, WEEK_) VALUES ('R1', '{cliente}', '{dia}', '1');\n";

        // C1's sales on another day and on another route belong to no visit of R1 that day.
        private static readonly string OtrasVentasDeC1 =
            Venta("8_3_13", "I", "R1", "C1", "2024-03-04 09:10:00", "99") + Venta("9_3_14", "I", "R2", "C1", "2024-03-05 10:10:00", "98");

        [Fact]
        public void ObtenerEjecucionRuta_ListsTheDaysVisitsWithTheirSales()
        {
            // On R1 on 5 March, the only visits are C1 at 09:00 and C2 at 08:00. C3's rows fall on
            // the 6th or on R2.
            Db.Reset(Db.Clientes + Kpi("R1", "C1", "2024-03-05 09:00:00") + Kpi("R1", "C2", "2024-03-05 08:00:00") +
                     Kpi("R1", "C3", "2024-03-06 08:00:00") + Kpi("R2", "C3", "2024-03-05 08:00:00") +
                     Venta("7_3_12", "I", "R1", "C1", "2024-03-05 09:10:00", "150.25") + OtrasVentasDeC1);

            JArray visitas = JArray.Parse(new WcfEsfaAdmin().ObtenerEjecucionRuta("R1", Fecha));

            // C2 comes first because its visit at 08:00 is earlier. C2 made no purchase, so it has
            // no DocNum and shows the visit's position and time. C1 shows its sale's number,
            // series, total, position 14.56 and time 09:10.
            Assert.Equal(new[] { "C2", "C1" }, visitas.Select(x => (string)x["CustomerId"]));
            Assert.Equal("Tienda Dos", (string)visitas[0]["Name"]);
            Assert.Null((string)visitas[0]["DocNum"]);
            Assert.Equal(14.61m, (decimal)visitas[0]["Latitud"]);
            Assert.Equal("05/03/24 08:00", (string)visitas[0]["DocDate"]);
            Assert.Equal("12", (string)visitas[1]["DocNum"]);
            Assert.Equal(3, (int)visitas[1]["Series"]);
            Assert.Equal(150.25m, (decimal)visitas[1]["Venta"]);
            Assert.Equal(14.56m, (decimal)visitas[1]["Latitud"]);
            Assert.Equal("05/03/24 09:10", (string)visitas[1]["DocDate"]);
        }

        [Fact]
        public void Ixdenex_ObtenerEjecucionRuta_SetsThePlanAgainstTheVisits()
        {
            // The Tuesday plan holds C1 and C3, while C2 is planned on day 3. Only C1 and C2 were
            // visited.
            Db.Reset(Db.Clientes + Plan("C1", 2) + Plan("C3", 2) + Plan("C2", 3) + Kpi("R1", "C1", "2024-03-05 09:00:00") +
                     Kpi("R1", "C2", "2024-03-05 08:00:00") + Venta("7_3_12", "I", "R1", "C1", "2024-03-05 09:10:00", "150.25") + OtrasVentasDeC1);

            JArray puntos = JArray.Parse(new WcfIxdenex().ObtenerEjecucionRuta("R1", Fecha));
            JToken Punto(string cliente) => puntos.Single(x => (string)x["CustomerId"] == cliente);

            Assert.Equal(3, puntos.Count);
            Assert.Equal("N", (string)Punto("C1")["Fuera"]);
            Assert.Equal(150.25m, (decimal)Punto("C1")["Venta"]);
            Assert.Equal("Tienda Uno", (string)Punto("C1")["Name"]);
            // Planned and not visited: the customer's own position, no date.
            Assert.Equal("N", (string)Punto("C3")["Fuera"]);
            Assert.Equal(14.7m, (decimal)Punto("C3")["Latitud"]);
            Assert.Equal(string.Empty, (string)Punto("C3")["DocDate"]);
            // Visited and not planned for a Tuesday.
            Assert.Equal("Y", (string)Punto("C2")["Fuera"]);
            Assert.Equal("05/03/24 08:00", (string)Punto("C2")["DocDate"]);
        }

        [Fact]
        public void ObtenerCoberturaYEfectividad_WorksOutVisitsAndTheEstimatedEnd()
        {
            // A day whose weekday is not today's: the plan is the one of the requested day.
            int hoy = (int)DateTime.Now.DayOfWeek;
            // 2024-03-03 is a Sunday, so adding (hoy + 1) % 7 days lands on the weekday after
            // today's. For example, if today is Saturday (6), it adds 0 and uses the 3rd itself.
            // C5, planned on today's weekday, is therefore outside the plan.
            DateTime dia = new DateTime(2024, 3, 3).AddDays((hoy + 1) % 7);
            string d = dia.ToString("yyyy-MM-dd ");
            int sem = (int)dia.DayOfWeek;
            Db.Reset(Plan("C1", sem) + Plan("C2", sem) + Plan("C3", sem) + Plan("C4", sem) + Plan("C5", hoy) +
                     Kpi("R1", "C1", d + "09:00:00", "0.25") + Kpi("R1", "C2", d + "10:00:00", "0.5") +
                     Kpi("R1", "C3", d + "09:30:00", "0.4") + Kpi("R2", "C3", d + "12:00:00", "0.9"));

            // The expected values fit together. Two of the four planned customers is 0.5, and R1's
            // visits at 09:00, 09:30 and 10:00 are 30 minutes apart. Two more visits of 30 minutes
            // after 10:00 end at 11:00. R2's visit at 12:00 is left out.
            JObject ce = JObject.Parse(new WcfEsfaAdmin().ObtenerCoberturaYEfectividad("R1", dia.ToString("yyyy-M-d")));

            Assert.True((bool)ce["Exito"]);
            Assert.Equal(4, (int)ce["ClientesXRuta"]);
            Assert.Equal(2, (int)ce["VisitasRealizadas"]);
            Assert.Equal(0.5m, (decimal)ce["Coverage"]);
            Assert.Equal(30.0, (double)ce["TiempoXVisita"]);
            Assert.Equal(dia.AddHours(11), (DateTime)ce["HoraEstimada"]);
        }

        [Fact]
        public void ObtenerIntegrarTabular_GivesTheLatestFiguresAndTheTopProducts()
        {
            // The second KPI row, with no customer and a later time, holds the day's totals that
            // the report is expected to return. Invoice F1 has lines A1 100, A2 50 and P1 125.
            // Order O1 on the 5th has P1 40, while order O2 falls on the 4th.
            Db.Reset(Db.Clientes + Kpi("R1", "C1", "2024-03-05 08:00:00") +
                     "INSERT INTO T_KEY_PERFORMANCE_INDICATORS (route_id, curr_date, total_invoices, total_sale_orders, total_cash, total_checks, total_deposits, drop_size_invoices, drop_size_sale_orders) " +
                     "VALUES ('R1', '2024-03-05 11:00:00', 300, 120, 250, 30, 20, 150, 60);\n" +
                     Venta("F1", "I", "R1", "C1", "2024-03-05 09:00:00", "175") + Linea("F1", 0, "A1", "F1", "100") + Linea("F1", 1, "A2", "F1", "50") +
                     Linea("F1", 2, "P1", "F2", "125") + Venta("O1", "O", "R1", "C2", "2024-03-05 09:30:00", "40") + Linea("O1", 0, "P1", "F2", "40") +
                     Venta("O2", "O", "R1", "C2", "2024-03-04 09:30:00", "40") + Linea("O2", 0, "A1", "F1", "40"));

            JObject it = JObject.Parse(new WcfEsfaAdmin().ObtenerIntegrarTabular("R1", Fecha));

            Assert.True((bool)it["Exito"]);
            Assert.Equal(new[] { 300m, 120m, 250m, 30m, 20m, 150m, 60m },
                         new[] { "TotalInvoices", "TotalSaleOrders", "TotalCash", "TotalChecks", "TotalDeposits", "DropSizeInvoices", "DropSizeSaleOrders" }.Select(x => (decimal)it[x]));
            // productostop is 2 in the tests' config: the two invoiced products with the highest sums.
            Assert.Equal(new[] { ("A1", 100m), ("P1", 125m) },
                         it["ArticulosVentasFacturas"].Select(x => ((string)x["IdProducto"], (decimal)x["SumaVentas"])).OrderBy(x => x.Item1));
            // Only O1's line counts among the orders, because O2 is dated the day before.
            JToken pedido = ((JArray)it["ArticulosVentasPedidos"]).Single();
            Assert.Equal("P1", (string)pedido["IdProducto"]);
            Assert.Equal(40m, (decimal)pedido["SumaVentas"]);
        }

        [Fact]
        public void ObtenerVentasPorFamilia_SumsTheDaysSalesByFamily()
        {
            // R1's invoice lines that day are summed by family: F1 is 100 + 50.5 = 150.5 and F2 is
            // 25. Invoice F2, on R2, is left out. The family descriptions come from t_item as
            // loaded by Db.Clientes.
            Db.Reset(Db.Clientes + Venta("F1", "I", "R1", "C1", "2024-03-05 09:00:00", "175") + Linea("F1", 0, "A1", "F1", "100") +
                     Linea("F1", 1, "A2", "F1", "50.5") + Linea("F1", 2, "P1", "F2", "25") +
                     Venta("F2", "I", "R2", "C1", "2024-03-05 09:00:00", "9") + Linea("F2", 0, "A1", "F1", "9"));

            JArray familias = (JArray)JObject.Parse(new WcfEsfaAdmin().ObtenerVentasPorFamilia("R1", Fecha))["ArticulosVentasFacturas"];

            Assert.Equal(new[] { ("F1", "Bebidas", 150.5m), ("F2", "Panaderia", 25m) },
                         familias.Select(x => ((string)x["IdFamilia"], (string)x["Descripcion"], (decimal)x["SumaVentas"])).OrderBy(x => x.Item1));
        }

        /// <summary>
        /// For March 2024, A1 is the TOP SKU and P1 the INNOVACION SKU. R1's goals give sale
        /// against target as A1 150/300, P1 30/60 and A2 0/140.
        /// </summary>
        private const string Metas =
            "INSERT INTO T_SALE_GOAL_SKU ([year], [MONTH], TYPE, SKU) VALUES (2024, 3, 'TOP', 'A1'), (2024, 3, 'INNOVACION', 'P1');\n" +
            "INSERT INTO T_SALE_GOAL_X_SKU (RUTA, [year], [MONTH], SKU, SKUD, FAMILIA, VENTA, OBJETIVO) VALUES " +
            "('R1', 2024, 3, 'A1', 'Agua', 'Bebidas', 150, 300), ('R1', 2024, 3, 'P1', 'Pan', 'Panaderia', 30, 60), ('R1', 2024, 3, 'A2', 'Jugo', 'Bebidas', 0, 140);\n";

        /// <summary>
        /// A sale on 1 March with lines for A1 (12) and P1 (8). The expected figures follow the
        /// VENTA column of the goals, not these lines.
        /// </summary>
        private static readonly string VentasDelMes =
            Venta("M1", "I", "R1", "C1", "2024-03-01 09:00:00", "20") + Linea("M1", 0, "A1", "F1", "12") + Linea("M1", 1, "P1", "F2", "8");

        [Fact]
        public void ObtenerVentasPorObjetivo_SetsTheMonthsSalesAgainstTheGoals()
        {
            Db.Reset(Metas + VentasDelMes +
                     "INSERT INTO T_SALE_GOAL_X_SKU_PARAM ([year], [MONTH], ITEM, VALUE) VALUES (2024, 3, 'DIAS_EFECTIVOS', '10'), (2024, 3, 'DIAS_PROGRAMADOS', '20'), (2024, 3, 'FACTOR_TA', '1');");

            // The parameters give 10 effective days, 20 planned days and a factor of 1. The
            // expected totals are 150 + 30 + 0 = 180 sold against 300 + 60 + 140 = 500, an advance
            // of 0.36, and a projection of 0.36 × 20 / 10 × 1 = 0.72.
            JObject vxo = JObject.Parse(new WcfEsfaAdmin().ObtenerVentasPorObjetivo("R1", Fecha));

            Assert.True((bool)vxo["Exito"]);
            Assert.Equal(new[] { "10", "20", "1" }, new[] { "DiasEfectivos", "DiasProgramados", "FactorTA" }.Select(x => (string)vxo[x]));
            // A2 has a goal and no sale line this month; its goal still counts.
            Assert.Equal(new[] { 180m, 500m, 0.36m, 0.72m }, new[] { "Venta", "Objetivo", "Avance", "Proyeccion" }.Select(x => (decimal)vxo[x]));
            // A1 alone gives 150 / 300 = 0.50 and a projection of 1. The per-SKU figures come back
            // as text with two decimals.
            JToken top = vxo["Top"].Single(), innovacion = vxo["Innovacion"].Single();
            Assert.Equal(("A1", "Agua", "150.00", "300.00", "0.50", 1m),
                         ((string)top["Sku"], (string)top["Descripcion"], (string)top["Venta"], (string)top["Objetivo"], (string)top["Avance"], (decimal)top["Proyeccion"]));
            Assert.Equal(("P1", "30.00", "60.00"), ((string)innovacion["Sku"], (string)innovacion["Venta"], (string)innovacion["Objetivo"]));
            // Bebidas combines A1's and A2's goals, 300 + 140 = 440, with sales of 150 + 0.
            Assert.Equal(new[] { ("Bebidas", "150.00", "440.00"), ("Panaderia", "30.00", "60.00") },
                         vxo["Familia"].Select(x => ((string)x["Familia"], (string)x["Venta"], (string)x["Objetivo"])).OrderBy(x => x.Item1));
        }

        [Fact]
        public void ObtenerEjecucionDia1_GivesTheDaysMarksDurationsAndAmounts()
        {
            // R1's visits on the 5th last 2, 0.5 and 3.5, giving a shortest of 0.50, a longest of
            // 3.50 and a mean of 2.00. The 0.1 on the 6th and R2's 0.2 are left out. Sales V1 (15
            // at 09:10) and V2 (200 at 10:10) give the lowest, highest, first and last, and R2's
            // V3 at 08:10 is ignored.
            Db.Reset(Kpi("R1", "C1", "2024-03-05 09:00:00", duration: "2") + Kpi("R1", "C2", "2024-03-05 10:00:00", duration: "0.5") +
                     Kpi("R1", "C3", "2024-03-05 11:00:00", duration: "3.5") + Kpi("R1", "C3", "2024-03-06 11:00:00", duration: "0.1") +
                     Venta("V1", "I", "R1", "C1", "2024-03-05 09:10:00", "15", "14.5601", "-90.5501") +
                     Venta("V2", "I", "R1", "C2", "2024-03-05 10:10:00", "200", "14.6", "-90.6") +
                     // Another route's visit, sale and marks the same day.
                     Kpi("R2", "C4", "2024-03-05 12:00:00", duration: "0.2") + Venta("V3", "I", "R2", "C4", "2024-03-05 08:10:00", "5") +
                     "INSERT INTO t_kpi_log (CURR_DATE, EVENT_TYPE, DESCRIPTION, ROUTE_ID) VALUES ('2024-03-05 06:30:00', 'BEGIN_DAY', '', 'R2'), " +
                     "('2024-03-05 07:00:00', 'BEGIN_DAY', '', 'R1'), ('2024-03-05 18:00:00', 'END_DAY', '', 'R1'), ('2024-03-05 06:00:00', 'NO_SALE', '1', 'R1');");

            JObject ed1 = JObject.Parse(new WcfEsfaAdmin().ObtenerEjecucionDia1("R1", Fecha));

            Assert.True((bool)ed1["Exito"]);
            // The marks are R1's BEGIN_DAY at 07:00 and END_DAY at 18:00. R2's 06:30 start and the
            // NO_SALE row do not count. Times are compared through DateTime.ToString in the
            // current culture.
            Assert.Equal(new DateTime(2024, 3, 5, 7, 0, 0).ToString(), (string)ed1["MarcaInicio"]);
            Assert.Equal(new DateTime(2024, 3, 5, 18, 0, 0).ToString(), (string)ed1["FinDeDia"]);
            Assert.Equal(new DateTime(2024, 3, 5, 9, 10, 0).ToString(), (string)ed1["PrimerPedido"]);
            Assert.Equal(new DateTime(2024, 3, 5, 10, 10, 0).ToString(), (string)ed1["UltimoPedido"]);
            Assert.Equal(new[] { "0.50", "3.50", "1", "2.00", "15.00", "200.00" },
                         new[] { "VisitaMasCorta", "VisitaMasLarga", "VisitasMenorATiempoX", "TiempoPromedioVisita", "VentaMontoMasBajo", "VentaMontoMasAlto" }
                             .Select(x => (string)ed1[x]));
            Assert.Equal(1, (int)ed1["VentasMenorAMontoX"]);
            // V1 lies some 15 m from the fixed point, V2 some 7 km.
            Assert.Equal("1", (string)ed1["Pedidos1Km"]);
        }

        [Fact]
        public void ObtenerEjecucionDia2_CountsVisitsCoverageAndSales()
        {
            // C1, C2 and C3 are planned for Tuesday, and C4 for day 3. R1's visits on the 5th are
            // C1 twice, C2, and C5, which is not planned. C3's visit falls on the 6th.
            Db.Reset(Plan("C1", 2) + Plan("C2", 2) + Plan("C3", 2) + Plan("C4", 3) +
                     Kpi("R1", "C1", "2024-03-05 09:00:00") + Kpi("R1", "C1", "2024-03-05 09:30:00") + Kpi("R1", "C2", "2024-03-05 10:00:00") +
                     Kpi("R1", "C5", "2024-03-05 11:00:00") + Kpi("R1", "C3", "2024-03-06 11:00:00") +
                     Venta("V1", "I", "R1", "C1", "2024-03-05 09:10:00", "100") + Venta("V2", "I", "R1", "C2", "2024-03-05 10:10:00", "50") +
                     Venta("V3", "I", "R1", "C1", "2024-03-01 10:10:00", "30") + Venta("V4", "I", "R1", "C6", "2024-02-28 10:10:00", "30"));

            JObject ed2 = JObject.Parse(new WcfEsfaAdmin().ObtenerEjecucionDia2("R1", Fecha));

            Assert.True((bool)ed2["Exito"]);
            // C1, C2 and C5 count as three visits against three planned, giving 1.00. Two of them
            // bought that day, giving 2 effective visits and 2 / 3 = 0.67. Sales of 100 and 50
            // give 150.00 for the day and 75.00 per effective visit.
            Assert.Equal(new[] { "3", "2", "1", "3", "1.00", "2", "0.50", "2", "0.67", "75.00", "150.00" },
                         new[] { "VisitasAsignadas", "VisitasAsignadasRealizadas", "VisitasNoAsignadasRealizadas", "VisitasRealizadas", "CoberturaDeVisita",
                                 "CoberturaDeClientes", "CoberturaClientesPorcentual", "VisitasEfectivas", "Efecividad", "DropSize", "VentaDiario" }
                             .Select(x => (string)ed2[x]));
        }

        [Fact]
        public void ObtenerRazonesDeNoVenta_CountsTheReasonsWithTheirShare()
        {
            // R1's NO_SALE rows on the 5th give reason 1 three times and reason 2 once. Reason 3
            // on the 4th, the BEGIN_DAY row and R2's rows are left out, so reason 3 gets no entry.
            Db.Reset("INSERT INTO T_NON_SALE_REASON (REASON_ID, DESCRIPTION) VALUES (1, 'Cerrado'), (2, 'Sin dinero'), (3, 'Otro');\n" +
                     "INSERT INTO t_kpi_log (CURR_DATE, EVENT_TYPE, DESCRIPTION, ROUTE_ID) VALUES ('2024-03-05 09:00:00', 'NO_SALE', '1', 'R1'), ('2024-03-05 10:00:00', 'NO_SALE', '1', 'R1'), " +
                     "('2024-03-05 11:00:00', 'NO_SALE', '2', 'R1'), ('2024-03-05 12:00:00', 'NO_SALE', '1', 'R1'), ('2024-03-04 12:00:00', 'NO_SALE', '3', 'R1'), " +
                     "('2024-03-05 07:00:00', 'BEGIN_DAY', 'x', 'R1'), ('2024-03-05 13:00:00', 'NO_SALE', '3', 'R2'), ('2024-03-05 14:00:00', 'NO_SALE', '1', 'R2');");

            JArray razones = (JArray)JObject.Parse(new WcfEsfaAdmin().ObtenerRazonesDeNoVenta("R1", Fecha))["RazonesDeNoVenta"];

            // The shares are 3 / 4 and 1 / 4, formatted with "P" in the current culture.
            Assert.Equal(new[] { (1, "Cerrado", 3, 0.75m.ToString("P")), (2, "Sin dinero", 1, 0.25m.ToString("P")) },
                         razones.Select(x => ((int)x["IdRazon"], (string)x["Descripcion"], (int)x["Cantidad"], (string)x["Porcentaje"])).OrderBy(x => x.Item1));
        }

        [Fact]
        public void Reports_AnswerExitoFalse_OnADayWithNoDataOrABadDate()
        {
            const string SinDatos = "No hay informacion el dia de hoy para esta ruta";
            // With only the goals loaded, each report finds nothing for R1 on the 5th. "2024" is a
            // date with no month or day.
            Db.Reset(Metas);
            var servicio = new WcfEsfaAdmin();
            foreach (Func<string, string, string> reporte in new Func<string, string, string>[]
                     { servicio.ObtenerCoberturaYEfectividad, servicio.ObtenerIntegrarTabular, servicio.ObtenerVentasPorFamilia,
                       servicio.ObtenerVentasPorObjetivo, servicio.ObtenerRazonesDeNoVenta })
            {
                JObject respuesta = JObject.Parse(reporte("R1", Fecha));
                Assert.False((bool)respuesta["Exito"]);
                Assert.Equal(SinDatos, (string)respuesta["Mensaje"]);
                Assert.False((bool)JObject.Parse(reporte("R1", "2024"))["Exito"]);
            }
            Assert.False((bool)JObject.Parse(servicio.ObtenerEjecucionDia1("R1", "2024-3"))["Exito"]);
            Assert.False((bool)JObject.Parse(servicio.ObtenerEjecucionDia2("R1", "2024-x-5"))["Exito"]);
            // With an unusable date this service does not answer with a JSON array, so parsing the
            // reply throws.
            Assert.Throws<Newtonsoft.Json.JsonReaderException>(() => JArray.Parse(new WcfIxdenex().ObtenerEjecucionRuta("R1", "2024-3")));

            // Goals with month sales, and a global parameter that is not a number.
            Db.Reset(Metas + VentasDelMes +
                     "INSERT INTO T_SALE_GOAL_X_SKU_PARAM ([year], [MONTH], ITEM, VALUE) VALUES (2024, 3, 'DIAS_EFECTIVOS', '10'), (2024, 3, 'DIAS_PROGRAMADOS', 'x'), (2024, 3, 'FACTOR_TA', '1');");
            // DIAS_PROGRAMADOS holds "x", which is not a number, and the report answers with this
            // message.
            Assert.Equal("No hay parametros globales para calcular indicadores", (string)JObject.Parse(servicio.ObtenerVentasPorObjetivo("R1", Fecha))["Mensaje"]);
        }
    }
}
