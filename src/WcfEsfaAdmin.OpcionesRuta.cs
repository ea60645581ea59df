
/*
 * Builds a fixed catalogue of seven option entries and returns it as a compact JSON array string.
 * Each entry is a JObject with four string properties: ControlId, Name, Description and Navegate,
 * where Navegate holds an image file name. Entries are created through dynamic member assignment
 * and appended to one JArray in a set order. The whole array is then serialized in one step.
 */
using System;
using System.Web.Services;
using System.Web.UI.WebControls;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Sockets;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;

using System.Security.Principal;
using System.IO.Compression;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Device.Location;
using System.DirectoryServices.Protocols;

using System.DirectoryServices.AccountManagement;


namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {

        

        /// <summary>
        /// The result is either the JSON array text or, if anything throws, the bare exception
        /// message, so callers can only tell the two apart by the content of the string.
        /// </summary>
        public virtual String ObtenerOpcionesRuta(String user) {
            try {

                JArray root = new JArray();
                // Assigning a member on a dynamic JObject adds a JSON property with that name, and
                // properties are written in the order they were assigned.
                dynamic jObj;


                jObj = new JObject();
                jObj.ControlId = "btn_map_route_execution";
                jObj.Name = "Ejecucion de Ruta";
                jObj.Description = "Visualizar ejecucion de ruta en mapa";
                jObj.Navegate = "ejecucion.png";
                // Entries keep the order in which they are added, so moving one of these blocks
                // moves that entry's position in the output array.
                root.Add(jObj);


                // A fresh JObject for each entry keeps each entry's properties separate from the
                // previous one.
                jObj = new JObject();
                jObj.ControlId = "btn_coverage_effectiveness_x_route";
                jObj.Name = "Cobertura y Efectividad";
                jObj.Description = "Cobertura de ruta y efectividad de venta";
                jObj.Navegate = "cobertura.png";
                root.Add(jObj);

                jObj = new JObject();
                jObj.ControlId = "btn_integrate_tabulate_x_route";
                jObj.Name = "Integrar Tabular";
                jObj.Description = "Resumen de ventas";
                jObj.Navegate = "integrar.png";
                root.Add(jObj);

                jObj = new JObject();
                jObj.ControlId = "btn_sales_x_family";
                jObj.Name = "Ventas por Familia";
                jObj.Description = "Visualizacion de ventas por agrupador";
                jObj.Navegate = "familias.png";
                root.Add(jObj);

                jObj = new JObject();
                jObj.ControlId = "btn_day1_execution";
                jObj.Name = "Ejecucion Dia 1";
                jObj.Description = "Indicadores de visitas 1";
                jObj.Navegate = "ejecucion1.png";
                root.Add(jObj);

                jObj = new JObject();
                jObj.ControlId = "btn_day2_execution";
                jObj.Name = "Ejecucion Dia 2";
                jObj.Description = "Indicadores de visitas 2";
                jObj.Navegate = "ejecucion2.png";
                root.Add(jObj);

                jObj = new JObject();
                jObj.ControlId = "btn_monthly_performance";
                jObj.Name = "Desempeño Mensual";
                jObj.Description = "Indicadores de venta mensuales";
                jObj.Navegate = "performance.png";
                root.Add(jObj);

                // Formatting.None writes everything on one line, for example
                // [{"ControlId":"btn_map_route_execution","Name":"Ejecucion de Ruta",...},...].
                return JsonConvert.SerializeObject(root, Newtonsoft.Json.Formatting.None);
            }
            catch (Exception e)
            {


                // The message is returned as raw text, not wrapped in JSON.
                return e.Message;
            }
        }




    }
}
