/*
 * Two service operations each open their own eSFAEntities context and answer with a JSON string.
 * Login checks a device licence and the user's credentials, then returns the user's profile with
 * licence data; CrearNuevoCliente inserts one customer row. Both catch any exception and return
 * Exito false with its message instead of throwing.
 */
using log4net;
using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using eSFAApi.Vertical;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        public virtual string Login(UserT resultado)
        {
            using (var db = new eSFAEntities())
            {
                dynamic resp = new JObject();
                try
                {
                    var preMovil = new CriptografiaServicio();
                    string Key = preMovil.Encriptar(resultado.HHID);
                    // First() throws when T_SYSTEM_COMPANY is empty; the catch below turns that
                    // into Exito false.
                    string systemCompany = db.T_SYSTEM_COMPANY.First().SYSTEM_COMPANY_ID;
                    preMovil.VerificaLicencia(Key, systemCompany, resultado.User);

                    // The password is compared in its Cifrar form, so T_USER.PASSWORD must hold
                    // values produced by the same Cifrar call.
                    string pass = preMovil.Cifrar(resultado.Pass);
                    var usuario = db.T_USER.FirstOrDefault(x => x.USER_ID.Equals(resultado.User) && x.PASSWORD.Equals(pass) && x.USER_TYPE.Equals("?"));

                    // With no match the reply is the JSON literal null, not an object with Exito
                    // false, so callers must handle both shapes.
                    if (usuario == null)
                        return JsonConvert.SerializeObject(null);

                    resp.UserId = usuario.USER_ID;
                    resp.FirstName = usuario.FIRST_NAME;
                    resp.LastName = usuario.LAST_NAME;
                    resp.UserType = usuario.USER_TYPE;
                    dynamic routeData = new JObject();
                    // The route id is the login user id itself.
                    routeData.RouteId = resultado.User;
                    routeData.SystemCompanyId = systemCompany;
                    routeData.License = Key;
                    resp.Licencia = routeData;

                    resp.Exito = true;

                    return JsonConvert.SerializeObject(resp);

                }
                catch (Exception e)
                {
                    resp.Exito = false;
                    resp.Mensaje = e.Message;
                    return JsonConvert.SerializeObject(resp);
                }
            }
        }

        public virtual string CrearNuevoCliente(NuevoClienteT content)
        {
            using (var db = new eSFAEntities())
            {
                dynamic resp = new JObject();
                try
                {
                    // The {0}..{3} placeholders become command parameters; a null field maps to
                    // DBNull, so its column is stored as SQL NULL.
                    db.Database.ExecuteSqlCommand("insert into t_customer (customer_id, name, latitude, longitude) values ({0}, {1}, {2}, {3})",
                        (object)content.customer_id ?? DBNull.Value, (object)content.name ?? DBNull.Value,
                        (object)content.latitude ?? DBNull.Value, (object)content.longitude ?? DBNull.Value);

                    resp.Exito = true;
                    return JsonConvert.SerializeObject(resp);
                }
                catch (Exception e)
                {
                    // A failed insert, such as a duplicate customer_id, is reported here with the
                    // database message.
                    resp.Exito = false;
                    resp.Mensaje = e.Message;
                    return JsonConvert.SerializeObject(resp);
                }
            }
        }
    }
}
