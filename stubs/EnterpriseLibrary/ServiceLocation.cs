// Stand-in for CommonServiceLocator 1.x (Microsoft.Practices.ServiceLocation).
using System;

namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>
    /// Unlike CommonServiceLocator, only the generic unkeyed GetInstance exists.
    /// </summary>
    public interface IServiceLocator
    {
        TService GetInstance<TService>();
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
