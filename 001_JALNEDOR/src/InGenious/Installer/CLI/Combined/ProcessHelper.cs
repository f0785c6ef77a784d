/*
 * Runs an external program with no window and passes each non-empty line it writes to standard
 * output or error to ProgressChanged subscribers. A run counts as failed if any error line
 * appeared. Subscribers must attach before ExecuteAsAdmin is called to receive lines.
 */
using System.Diagnostics;


namespace JALNEDOR.InGenious.Installer.CLI.Combined
{
    public class ProcessHelper
    {
        public delegate void Notify(string msg);
        public event Notify ProgressChanged;

        public bool ExecuteAsAdmin(string fileName, string args)
        {
            // Stays true unless the error handler sees a non-empty line. That handler runs on
            // another thread, and WaitForExit with no timeout also waits for the redirected
            // streams to finish, so the value is final when returned.
            bool result = true;
            Process proc = new Process
            {
                StartInfo =
                {
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    FileName = fileName,
                    Arguments = args,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    Verb= "runas"
                }
            };

            proc.OutputDataReceived += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                    UpdateProgress(e.Data);
            };

            proc.ErrorDataReceived += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    UpdateProgress(e.Data);
                    result = false;
                }
            };

            proc.Start();
            proc.BeginOutputReadLine();
            proc.BeginErrorReadLine();
            proc.WaitForExit();
            proc.Close();

            return result;
        }

        public void UpdateProgress(string msg)
        {
            ProgressChanged?.Invoke(msg);
        }
    }
}
