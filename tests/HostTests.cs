/*
 * Calls the services over HTTP, as a client would. The Host fixture starts the hosts from
 * Program.Iniciar at the configured url and closes them on dispose, and xunit shares one fixture
 * across all tests of HostTests. Each reply is decoded twice, because the services answer a JSON
 * string whose text is the JSON itself.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using Cytenor.Esfa.Modelo.Entidades;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace eSFAApi.Tests
{
    public sealed class Host : IDisposable
    {
        private readonly WebServiceHost[] hosts = Program.Iniciar(ConfigurationManager.AppSettings["url"]);

        public void Dispose()
        {
            foreach (WebServiceHost host in hosts)
                host.Close();
        }
    }

    /// <summary>The calls as a client makes them, on the services that Program hosts.</summary>
    public class HostTests : IClassFixture<Host>
    {
        /// <summary>
        /// The path is appended to the configured url as it is, so each path passed here begins
        /// with a slash.
        /// </summary>
        private static string Url(string path) => ConfigurationManager.AppSettings["url"] + path;

        // The services answer a JSON string whose text is the JSON document.
        private static string Get(string path) => JsonConvert.DeserializeObject<string>(new WebClient().DownloadString(Url(path)));

        private static string Post(string path, string json)
        {
            var client = new WebClient();
            // The body is sent with the JSON content type, and the reply is unwrapped once here,
            // as in Get.
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            return JsonConvert.DeserializeObject<string>(client.UploadString(Url(path), json));
        }

        [Theory]
        [InlineData("/WcfEsfaAdmin.svc/Ops/anyone")]
        [InlineData("/WcfIxdenex.svc/Ops/anyone")]
        public void Ops_ReturnsTheSevenReportOptions(string path)
        {
            JArray ops = JArray.Parse(Get(path));

            // Assert.Equal compares the two sequences element by element, so both services must
            // give the seven control ids in this order.
            Assert.Equal(new[] { "btn_map_route_execution", "btn_coverage_effectiveness_x_route", "btn_integrate_tabulate_x_route",
                                 "btn_sales_x_family", "btn_day1_execution", "btn_day2_execution", "btn_monthly_performance" },
                         ops.Select(x => (string)x["ControlId"]));
        }

        [Fact]
        public void Kpi_StoresTheUploadInOneGo_AndRouteExecutionShowsIt()
        {
            Db.Reset(Db.Clientes);
            // Dates are sent as dd/MM/yyyy HH:mm:ss, so "05/03/2024 09:10:00" means 5 March 2024
            // at 09:10, as the DateTime asserts below expect. The KpiR line with DocEntry 8 has no
            // header in KpiH, and only the A1 line is expected to be stored.
            string kpi = @"{""Kpis"":[{""route_id"":""R1"",""customer_id"":""C1"",""curr_date"":""05/03/2024 09:00:00"",""latitude"":14.5,""longitude"":-90.5,""coverage"":0.25}],
                ""KpiH"":[{""DocEntry"":7,""Series"":3,""DocNum"":12,""SystemCompanyId"":""SC"",""DocType"":""I"",""Canceled"":""N"",""DocDate"":""05/03/2024 09:10:00"",
                          ""DocDueDate"":""05/03/2024 09:10:00"",""CardCode"":""C1"",""CardName"":""Tienda Uno"",""DocTotal"":150.25,""SlpCode"":""R1"",
                          ""CreateDate"":""05/03/2024 09:10:00"",""SerieType"":""F"",""Latitude"":14.56,""Longitude"":-90.55}],
                ""KpiR"":[{""DocEntry"":7,""DocType"":""I"",""LineNum"":0,""ItemCode"":""A1"",""Quantity"":2,""LineTotal"":150.25,""FamilyId"":""F1""},
                          {""DocEntry"":8,""DocType"":""I"",""LineNum"":0,""ItemCode"":""P1"",""LineTotal"":9}],
                ""KpiL"":[{""curr_date"":""05/03/2024 07:00:00"",""event_type"":""BEGIN_DAY"",""route_id"":""R1""}],
                ""KpiO"":[{""cliente"":""C1"",""ruta"":""R1"",""system_company_id"":""SC"",""embarque"":""E1"",""prioridad"":1,""fecha"":""05/03/2024 06:00:00""}]}";

            // Post has already removed one layer of encoding. The text left is itself a JSON
            // string, and a second deserialize gives "exito".
            Assert.Equal("exito", JsonConvert.DeserializeObject<string>(Post("/WcfIxdenex.svc/KPI", kpi)));

            using (var db = new eSFAEntities())
            {
                Assert.Equal(0.25m, db.T_KEY_PERFORMANCE_INDICATORS.Single().coverage);
                // The stored key joins DocEntry, Series and DocNum with underscores: 7, 3 and 12
                // give "7_3_12".
                Assert.Equal("7_3_12", db.t_kpi_sales.Single().DOC_ENTRY);
                Assert.Equal(new DateTime(2024, 3, 5, 9, 10, 0), db.t_kpi_sales.Single().DOC_DATE);
                Assert.Equal("A1", db.t_kpi_sales_row.Single().ITEM_CODE);
                Assert.Equal("BEGIN_DAY", db.t_kpi_log.Single().EVENT_TYPE);
                Assert.Equal(new DateTime(2024, 3, 5, 6, 0, 0), db.T_SHIPMENT_PRIORITY.Single().FECHA);
            }
            // The route day goes into the path without leading zeros. The one visit shows the
            // sale's DocNum, its total, and its date as dd/MM/yy HH:mm.
            JObject visita = (JObject)JArray.Parse(Get("/WcfEsfaAdmin.svc/RouteExecution/R1/2024-3-5")).Single();
            Assert.Equal("12", (string)visita["DocNum"]);
            Assert.Equal(150.25m, (decimal)visita["Venta"]);
            Assert.Equal("05/03/24 09:10", (string)visita["DocDate"]);
        }

        [Fact]
        public void Login_ReadsThePostedUser()
        {
            // T_USER holds the Cifrar form of "secreto", made with the same CriptografiaServicio,
            // while the plain password is posted.
            Db.Reset("INSERT INTO T_USER (USER_ID, PASSWORD, USER_TYPE) VALUES ('h1', '" + new Vertical.CriptografiaServicio().Cifrar("secreto") + "', 'H');");

            Assert.True((bool)JObject.Parse(Post("/WcfIxdenex.svc/Login", @"{""User"":""h1"",""Pass"":""secreto"",""HHID"":""dev1""}"))["Exito"]);
        }
    }
}
