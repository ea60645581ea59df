/*
 * Checks the route lists for a user. Rutas makes sup the SUPERVISOR of R1 and R2 and otro of R3,
 * and assigns R3 to both vend and sup in T_ROUTE_X_T_CAT_USER. WcfEsfaAdmin is expected to return
 * only supervised routes. WcfIxdenex is expected to read the assignments only for a user who
 * supervises none.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace eSFAApi.Tests
{
    public class RutasTests
    {
        private const string Rutas =
            "INSERT INTO T_ROUTE (ROUTE_ID, DESCRIPTION, SALE_EMPLOYEE_ID, WAREHOUSE_ID, DISCOUNT_CODE, NAME, SUPERVISOR) VALUES " +
            "('R1', 'Ruta Norte', 'E1', 'B1', 'D1', 'Norte', 'sup'), ('R2', 'Ruta Sur', 'E2', 'B2', NULL, 'Sur', 'sup'), ('R3', 'Ruta Este', 'E3', 'B3', NULL, 'Este', 'otro');\n" +
            "INSERT INTO T_ROUTE_X_T_CAT_USER (USER_ID, ROUTE_ID) VALUES ('vend', 'R3'), ('sup', 'R3');";

        [Fact]
        public void ObtenerRutas_ReturnsTheRoutesTheUserSupervises()
        {
            Db.Reset(Rutas);

            JArray rutas = JArray.Parse(new WcfEsfaAdmin().ObtenerRutas("sup"));

            Assert.Equal(new[] { "R1", "R2" }, rutas.Select(x => (string)x["RouteId"]).OrderBy(x => x));
            JToken r1 = rutas.Single(x => (string)x["RouteId"] == "R1");
            Assert.Equal("Ruta Norte", (string)r1["Description"]);
            Assert.Equal("E1", (string)r1["SaleEmployeeId"]);
            Assert.Equal("B1", (string)r1["WarehouseId"]);
            Assert.Equal("D1", (string)r1["DiscountCode"]);
            Assert.Equal("Norte", (string)r1["Name"]);
            // vend supervises no route, and this service is expected to ignore vend's assignment.
            Assert.Empty(JArray.Parse(new WcfEsfaAdmin().ObtenerRutas("vend")));
        }

        [Fact]
        public void Ixdenex_ObtenerRutas_FallsBackToTheRoutesAssignedToTheUser()
        {
            Db.Reset(Rutas);

            Assert.Equal("Ruta Este", (string)JArray.Parse(new WcfIxdenex().ObtenerRutas("vend")).Single()["Description"]);
            // A supervisor's own routes come first: the assignment table is not read.
            Assert.Equal(2, JArray.Parse(new WcfIxdenex().ObtenerRutas("sup")).Count);
            // A user with neither supervised nor assigned routes gets an empty array.
            Assert.Empty(JArray.Parse(new WcfIxdenex().ObtenerRutas("nadie")));
        }
    }
}
