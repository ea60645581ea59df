// Stand-in for System.DirectoryServices.AccountManagement.PrincipalContext, which Mono does not
// ship, in place of a directory server that these machines lack. It accepts any non-empty user
// name with a non-empty password and refuses the rest; no directory is asked.
using System;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain,
        ApplicationDirectory
    }

    [Flags]
    public enum ContextOptions
    {
        Negotiate = 1
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType, string name)
        {
        }

        public bool ValidateCredentials(string userName, string password, ContextOptions options)
        {
            return !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password);
        }

        public void Dispose()
        {
        }
    }
}
