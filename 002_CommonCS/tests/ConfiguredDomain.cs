using System;
using System.Collections.Generic;
using H;

namespace CommonCS.Tests
{
    /// <summary>
    /// Runs CommonCS in a fresh application domain that reads the tests' App.config, as a host
    /// application's own domain would. Under Mono, once System.Web has started in a domain its
    /// ConfigurationManager reads web configuration instead, so the jobs that take their settings
    /// from the application configuration run here.
    /// </summary>
    public class ConfiguredDomain : MarshalByRefObject
    {
        public static T Run<T>(Func<ConfiguredDomain, T> job)
        {
            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            AppDomain domain = AppDomain.CreateDomain("configured-" + Guid.NewGuid().ToString("N"), null, setup);
            try
            {
                return job((ConfiguredDomain)domain.CreateInstanceAndUnwrap(typeof(ConfiguredDomain).Assembly.FullName, typeof(ConfiguredDomain).FullName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public string[] GetRantingChange(int iProxyPort, string sPattern, DateTime dt)
        {
            LoopbackWeb.UseProxy(iProxyPort);
            return HInvestment.GetRantingChange(sPattern, ref dt).ToArray();
        }

        public bool eMail(string sFrom, string sTo, string sSubject, string sBody)
        {
            Web.eMail(sFrom, sTo, sSubject, sBody);
            return true;
        }
    }
}
