// Stand-in for Enterprise Library 5's container: it resolves the log writer from the
// application's loggingConfiguration section.
using System.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public static class EnterpriseLibraryContainer
    {
        public static IServiceLocator Current { get; } = new ConfigurationLocator();

        private class ConfigurationLocator : IServiceLocator
        {
            public TService GetInstance<TService>()
            {
                object logWriter;
                try
                {
                    logWriter = ConfigurationManager.GetSection("loggingConfiguration");
                }
                catch (ConfigurationErrorsException e)
                {
                    throw new ActivationException("The logging configuration is invalid: " + e.Message, e);
                }
                // Every TService gets the loggingConfiguration section cast to it, whereas
                // Enterprise Library's container resolves each requested type from its
                // registrations.
                return (TService)(logWriter ?? throw new ActivationException("The loggingConfiguration section is missing."));
            }
        }
    }
}
