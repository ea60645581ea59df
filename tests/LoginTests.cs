/*
 * Tests login, customer creation and the cryptography service by calling the service classes
 * directly. WcfEsfaAdmin's login meets a company whose licence record is null. WcfIxdenex's login
 * meets users of types H, D and X with ciphered passwords and role privileges. CrearNuevoCliente
 * meets a repeated id, and CriptografiaServicio is checked for round trips and for absent
 * licences.
 */
using System;
using System.Linq;
using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using eSFAApi.Vertical;
using Newtonsoft.Json.Linq;
using Xunit;

namespace eSFAApi.Tests
{
    public class LoginTests
    {
        private static bool Exito(string json) => (bool)JObject.Parse(json)["Exito"];

        [Fact]
        public void Login_IsRefusedWithoutALicence()
        {
            Db.Reset("INSERT INTO T_SYSTEM_COMPANY (SYSTEM_COMPANY_ID, RECORD) VALUES ('SC', NULL);\n" +
                     "INSERT INTO T_USER (USER_ID, PASSWORD, USER_TYPE) VALUES ('u1', 'x', '?');");

            // The two replies differ only by a trailing period: one is for a device id given, the
            // other for an empty one. The asserts pin both texts exactly.
            JObject sinLicencia = JObject.Parse(new WcfEsfaAdmin().Login(new UserT { User = "u1", Pass = "x", HHID = "dev1" }));
            JObject sinEquipo = JObject.Parse(new WcfEsfaAdmin().Login(new UserT { User = "u1", Pass = "x", HHID = "" }));

            Assert.False((bool)sinLicencia["Exito"]);
            Assert.Equal("eSFALic: El texto no puede estar en blanco", (string)sinLicencia["Mensaje"]);
            Assert.False((bool)sinEquipo["Exito"]);
            Assert.Equal("eSFALic: El texto no puede estar en blanco.", (string)sinEquipo["Mensaje"]);
        }

        [Fact]
        public void Ixdenex_Login_ChecksPasswordTypeAndPrivilege()
        {
            string clave = new CriptografiaServicio().Cifrar("secreto");
            // All users share the same ciphered password. Of the two D users, only d1's role ADM
            // holds itm_mer_pro_ver, while d2's role VEN holds itm_ven.
            Db.Reset("INSERT INTO T_USER (USER_ID, PASSWORD, USER_TYPE) VALUES " +
                     $"('h1', '{clave}', 'H'), ('d1', '{clave}', 'D'), ('d2', '{clave}', 'D'), ('x1', '{clave}', 'X');\n" +
                     "INSERT INTO T_USER_X_T_SYSTEM_COMPANY (USER_ID, ROLE_ID) VALUES ('d1', 'ADM'), ('d2', 'VEN');\n" +
                     "INSERT INTO T_PRIV_X_ROLE (ROLE_ID, PRIVILEGE_ID) VALUES ('ADM', 'itm_mer_pro_ver'), ('VEN', 'itm_ven');");
            var servicio = new WcfIxdenex();

            // An H user is expected to pass on the password alone. A D user also needs ADM's
            // privilege, and type X is refused even with the right password.
            Assert.True(Exito(servicio.Login(new UserT { User = "h1", Pass = "secreto" })));
            Assert.False(Exito(servicio.Login(new UserT { User = "h1", Pass = "otra" })));
            Assert.True(Exito(servicio.Login(new UserT { User = "d1", Pass = "secreto" })));
            Assert.False(Exito(servicio.Login(new UserT { User = "d1", Pass = "otra" })));
            Assert.False(Exito(servicio.Login(new UserT { User = "d2", Pass = "secreto" })));
            Assert.False(Exito(servicio.Login(new UserT { User = "x1", Pass = "secreto" })));
        }

        [Fact]
        public void CrearNuevoCliente_StoresTheCustomer_AndRefusesADuplicate()
        {
            Db.Reset();
            var cliente = new NuevoClienteT { customer_id = "C9", name = "Tienda Nueva", latitude = 14.1m, longitude = -90.2m };

            Assert.True(Exito(new WcfEsfaAdmin().CrearNuevoCliente(cliente)));
            // The same customer is sent through the other service. Since C9 already exists, a
            // refusal with a message is expected.
            JObject duplicado = JObject.Parse(new WcfIxdenex().CrearNuevoCliente(cliente));

            Assert.False((bool)duplicado["Exito"]);
            Assert.NotEmpty((string)duplicado["Mensaje"]);
            // The row is read back with raw SQL. Exactly one row is expected, holding the first
            // call's name and latitude.
            using (var db = new eSFAEntities())
                Assert.Equal(("Tienda Nueva", 14.1m), db.Database.SqlQuery<NuevoClienteT>("select * from t_customer").Select(x => (x.name, x.latitude.Value)).Single());
        }

        [Fact]
        public void Criptografia_RoundTrips_AndRefusesLicencesThatAreNotThere()
        {
            Db.Reset("INSERT INTO T_SYSTEM_COMPANY (SYSTEM_COMPANY_ID, RECORD) VALUES ('SC', NULL);");
            var cripto = new CriptografiaServicio();

            // Desencriptar must undo Encriptar. Cifrar must give the same output for the same
            // input and a different one when the letter case differs.
            string cifrado = cripto.Encriptar("R1$dev1");
            Assert.NotEqual("R1$dev1", cifrado);
            Assert.Equal("R1$dev1", cripto.Desencriptar(cifrado));
            Assert.Equal(cripto.Cifrar("secreto"), cripto.Cifrar("secreto"));
            Assert.NotEqual(cripto.Cifrar("secreto"), cripto.Cifrar("Secreto"));
            // Both licence checks are expected to throw Exception here, where RECORD is null and
            // there is no licence row. The licence table is expected to stay empty afterwards.
            Assert.Throws<Exception>(() => cripto.VerificaLicencia(cifrado, "SC", "R1"));
            Assert.Throws<Exception>(() => cripto.VerificarLicenciaSincronizacion(new T_ESFA_LICENSES { SYSTEM_COMPANY_ID = "SC", ROUTE_ID = "R1", LICENSE = cifrado }, "SC", "R1"));
            using (var db = new eSFAEntities())
                Assert.Empty(db.T_ESFA_LICENSES);
        }
    }
}
