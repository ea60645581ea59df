namespace eSFAApi
{
    using System;
    using System.Configuration;
    using System.ServiceModel.Web;

    /// <summary>
    /// Hospeda WcfEsfaAdmin y WcfIxdenex en la URL de la opción "url" de App.config, hasta que se
    /// detenga el proceso.
    /// </summary>
    public static class Program
    {
        public static WebServiceHost[] Iniciar(string url)
        {
            WebServiceHost[] hosts =
            {
                new WebServiceHost(typeof(WcfEsfaAdmin), new Uri(url + "/WcfEsfaAdmin.svc")),
                new WebServiceHost(typeof(WcfIxdenex), new Uri(url + "/WcfIxdenex.svc"))
            };
            foreach (WebServiceHost host in hosts)
                host.Open();
            return hosts;
        }

        public static void Main()
        {
            string url = ConfigurationManager.AppSettings["url"];
            Iniciar(url);
            Console.WriteLine("eSFAApi escuchando en " + url + "/WcfEsfaAdmin.svc y " + url + "/WcfIxdenex.svc");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
