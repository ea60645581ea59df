/*
 * Calls the KPI upload directly on both services after loading an earlier sale of C1, then reads
 * the tables back. A badly formatted date must undo the whole upload. A customer already visited
 * today is not stored again, while the first customer's earlier sales are cleared.
 */
using System;
using System.Linq;
using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using Xunit;

namespace eSFAApi.Tests
{
    public class KpiTests
    {
        /// <summary>
        /// One sale header and its one line, for C1 on R1, both keyed "1_1_1".
        /// </summary>
        private const string VentaPrevia =
            "INSERT INTO t_kpi_sales (DOC_ENTRY, CARD_CODE, SLP_CODE, DOC_TOTAL) VALUES ('1_1_1', 'C1', 'R1', 10);\n" +
            "INSERT INTO t_kpi_sales_row (DOC_ENTRY, LINE_NUM, ITEM_CODE, LINE_TOTAL) VALUES ('1_1_1', 0, 'A1', 10);";

        private static KpisT Visita(string cliente, string fecha) => new KpisT { route_id = "R1", customer_id = cliente, curr_date = fecha };

        [Fact]
        public void Kpi_RollsBackEverything_WhenADateIsNotInTheFormat()
        {
            Db.Reset(VentaPrevia);

            // The visit date is in dd/MM/yyyy but the log date is in yyyy-MM-dd, which fails with
            // a FormatException that is named in the reply.
            string respuesta = new WcfEsfaAdmin().KPI(new KpiT
            {
                Kpis = new[] { Visita("C1", "05/03/2024 09:00:00") },
                KpiL = new[] { new KpiLT { curr_date = "2024-03-05 07:00:00", event_type = "BEGIN_DAY" } }
            });

            Assert.Contains("FormatException", respuesta);
            using (var db = new eSFAEntities())
            {
                // The customer's earlier sale, deleted at the start, is back.
                Assert.Equal("1_1_1", db.t_kpi_sales.Single().DOC_ENTRY);
                Assert.Single(db.t_kpi_sales_row);
                Assert.Empty(db.T_KEY_PERFORMANCE_INDICATORS);
                Assert.Empty(db.t_kpi_log);
            }
        }

        [Fact]
        public void Kpi_SkipsCustomersThatHaveAVisitToday_AndClearsTheFirstCustomersSales()
        {
            Db.Reset(VentaPrevia);
            string hoy = DateTime.Now.ToString("dd/MM/yyyy 08:00:00");
            var servicio = new WcfIxdenex();

            servicio.KPI(new KpiT { Kpis = new[] { Visita("C1", hoy) } });
            // The second upload repeats C1 for the same day, so only C2 is added, leaving one row
            // per customer.
            servicio.KPI(new KpiT { Kpis = new[] { Visita("C1", hoy), Visita("C2", hoy) } });

            using (var db = new eSFAEntities())
            {
                Assert.Equal(new[] { "C1", "C2" }, db.T_KEY_PERFORMANCE_INDICATORS.Select(x => x.customer_id).OrderBy(x => x));
                Assert.Empty(db.t_kpi_sales);
                Assert.Empty(db.t_kpi_sales_row);
            }
        }
    }
}
