// Stand-in for Windows PowerShell's hosting API (System.Management.Automation.PowerShell), which no
// package brings to .NET Framework on Mono. Invoke runs nothing and returns no output.
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
    public class PowerShell : IDisposable
    {
        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            return this;
        }

        public PowerShell AddArgument(object value)
        {
            return this;
        }

        public Collection<object> Invoke()
        {
            return new Collection<object>();
        }

        public void Dispose()
        {
        }
    }
}
