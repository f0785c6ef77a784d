// Stand-in for Windows PowerShell's hosting API (System.Management.Automation.PowerShell), which no
// package brings to .NET Framework on Mono. It keeps the script and its arguments; Invoke runs nothing
// and returns no output.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
    public class PowerShell : IDisposable
    {
        private readonly List<string> scripts = new List<string>();
        private readonly List<object> arguments = new List<object>();

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            scripts.Add(script);
            return this;
        }

        public PowerShell AddArgument(object value)
        {
            arguments.Add(value);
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
