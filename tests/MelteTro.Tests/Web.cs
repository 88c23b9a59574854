using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace MelteTro.Tests
{
    /// <summary>
    /// What the tests over HTTP share: the response of a request whatever its status, files of
    /// this repository, found from the test's base folder, and scripts run in node.
    /// </summary>
    static class Web
    {
        public static HttpWebResponse Response(HttpWebRequest request)
        {
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        public static string RepositoryFile(string path)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "MelteTro.slnx")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, path);
        }

        /// <summary>Runs the script in node, after the given options, and gives what it printed.</summary>
        public static string Node(string script, out int exitCode, string options = "")
        {
            string file = Path.GetTempFileName() + ".js";
            File.WriteAllText(file, script);
            try
            {
                var node = Process.Start(new ProcessStartInfo("node", options + file) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                string output = node.StandardOutput.ReadToEnd() + node.StandardError.ReadToEnd();
                node.WaitForExit();
                exitCode = node.ExitCode;
                return output.Replace("\r", "");
            }
            finally { File.Delete(file); }
        }
    }
}
