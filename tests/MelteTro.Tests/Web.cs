using System;
using System.IO;
using System.Net;

namespace MelteTro.Tests
{
    /// <summary>
    /// What the tests over HTTP share: the response of a request whatever its status, and files of
    /// this repository, found from the test's base folder.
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
    }
}
