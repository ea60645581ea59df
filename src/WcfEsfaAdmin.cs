/*
 * Looks up the routes whose supervisor equals the given user and returns them as a compact JSON
 * array string, one object per route with selected columns and a fixed image name. On any
 * exception, the exception message text is returned in place of the JSON.
 */
namespace eSFAApi
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.ServiceModel.Activation;
    using Cytenor.Esfa.Modelo.Entidades;

    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {

        #region Rutas

        /// <summary>
        /// Método para recuperar las rutas de un supervisor.
        /// </summary>
        public virtual string ObtenerRutas(string user)
        {
            try
            {
                // Serialization happens inside this block, so the query is fully enumerated before
                // the context is disposed.
                using (eSFAEntities ds = new eSFAEntities())
                {
                    Newtonsoft.Json.Linq.JArray lRutas = new Newtonsoft.Json.Linq.JArray();
                    // Deferred query, run by the foreach; routes with a null or empty supervisor
                    // never match, and no match yields "[]".
                    var respRutas = ds.T_ROUTE.Where(x => !string.IsNullOrEmpty(x.SUPERVISOR) && x.SUPERVISOR.Equals(user));
                    foreach (var item in respRutas)
                    {
                        // Through dynamic, each assignment below creates a JSON property with that
                        // name.
                        dynamic jsonObject = new Newtonsoft.Json.Linq.JObject();

                        jsonObject.RouteId = item.ROUTE_ID;
                        jsonObject.Description = item.DESCRIPTION;
                        jsonObject.SaleEmployeeId = item.SALE_EMPLOYEE_ID;
                        jsonObject.WarehouseId = item.WAREHOUSE_ID;
                        jsonObject.DiscountCode = item.DISCOUNT_CODE;
                        jsonObject.Name = item.NAME;
                        // Same value for every route.
                        jsonObject.PathImagen = "Rutas.png";
                    
                        lRutas.Add(jsonObject);
                    }

                    return Newtonsoft.Json.JsonConvert.SerializeObject(lRutas, Newtonsoft.Json.Formatting.None);
                }
            }
            catch (Exception ex)
            {
                // Callers receive plain message text rather than a JSON array.
                return ex.Message;
            }
        }

        #endregion
       
    }
}
