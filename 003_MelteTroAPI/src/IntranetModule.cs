/*
 * Hooks the ASP.NET pipeline so that every request gets a fresh Guid in HttpContext.Items. Unless
 * the request is for an image, style or script file, it is wrapped by Intranet.BeginRequest and
 * Intranet.EndRequest. The skip decision for each path is made once and kept in the ASP.NET cache.
 * Once per app domain, the first request to get the lock calls a check page on the portal host.
 * Folder requests that have a default.aspx are redirected to add a trailing slash or rewritten to
 * that page, and disposing the module disconnects the shared callback channel.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using MelteTro.API.Exceptions;
using System.Net;
using System.Threading;

namespace MelteTro.API
{
    /// <summary>
    /// The Dordero Intranet HttpModule
    /// </summary>
    public class IntranetModule : IHttpModule
    {
        /// <summary>
        /// Prefix for the cache keys that hold the skip decision for each local path, keeping them
        /// apart from other cache entries.
        /// </summary>
        const string API_PREPEND = "API_PREPEND";
        /// <summary>
        /// Static, so the check-page call succeeds at most once per app domain. It stays false only
        /// when InitializeApplication throws before setting it.
        /// </summary>
        private static bool _HasInitialized = false;

        /// <summary>
        /// Init's the Intranet Module
        /// </summary>
        /// <param name="context"></param>
        public virtual void Init(HttpApplication context)
        {
            if (context == null)
            {
                throw new APIArgumentNullException("context");
            }

            context.BeginRequest += new EventHandler(context_BeginRequest);
            context.PostMapRequestHandler += new EventHandler(context_PostMapRequestHandler);
            context.EndRequest += new EventHandler(context_EndRequest);
        }

        /// <summary>
        /// Acts only when no handler was mapped or the default handler was chosen, as happens for a
        /// folder path.
        /// </summary>
        private void context_PostMapRequestHandler(object sender, EventArgs e)
        {
            HttpApplication app = sender as HttpApplication;
            if (app.Context.Handler == null || app.Context.Handler is System.Web.DefaultHttpHandler)
            {
                // if a folder was requested with no defalt page, check that default aspx is an actual file.
                string path = app.Context.Server.MapPath(app.Context.Request.Url.AbsolutePath);
                string defaultDocPath = System.IO.Path.Combine(path, "default.aspx");
                if (System.IO.Directory.Exists(path)
                    && System.IO.File.Exists(defaultDocPath))
                {
                    // Without the trailing slash, relative links and the default page would not
                    // resolve, so /apps/blog?x=1 is redirected to /apps/blog/?x=1.
                    if (!app.Context.Request.Url.AbsolutePath.EndsWith("/"))
                    {
                        // redirect to add the closing /, otherwise the default.aspx won't be hit.
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        sb.Append(app.Context.Request.Url.AbsolutePath);
                        sb.Append("/");
                        if (app.Context.Request.Url.Query.Length > 0)
                        {
                            sb.Append(app.Context.Request.Url.Query);
                        }
                        app.Context.Response.Redirect(sb.ToString());
                        return;
                    }

                    // rewrite to the default path.
                    System.Text.StringBuilder sbNew = new System.Text.StringBuilder();
                    sbNew.Append(app.Context.Request.Url.AbsolutePath);
                    sbNew.Append("default.aspx");
                    if (app.Context.Request.Url.Query.Length > 0)
                    {
                        sbNew.Append(app.Context.Request.Url.Query);
                    }

                    // Url.Query includes its leading question mark, so /apps/blog/?x=1 becomes
                    // /apps/blog/default.aspx?x=1.
                    app.Context.RewritePath(sbNew.ToString());
                }
            }
        }

        /// <summary>
        /// Serialises the one-time setup. A request that cannot get the lock within one second
        /// skips the check and carries on.
        /// </summary>
        static object _locker = new object();
       
        /// <summary>
        /// The part of ApplicationPath after its first ten characters becomes the f parameter of a
        /// GET to a check page on the same host and scheme. Get swallows its own errors, so an
        /// unreachable page still sets the flag. Only an earlier exception leaves the flag false,
        /// such as Substring on a path shorter than ten characters, and the next request then tries
        /// again.
        /// </summary>
        private void InitializeApplication(HttpRequest request)
        {
            try
            {
                var installFolder = request.ApplicationPath.Substring(10);

                var strUrl = "http" + (request.IsSecureConnection ? "s" : "") + "://"
                    + request.Url.Host
                    + "/admin/apps/API/system/checkApp.aspx?f=" + installFolder;

                Get(strUrl);

                _HasInitialized = true;
            }
            catch (Exception)
            {
                return;
            }

        }

        /// <summary>
        /// Returns the response body, or null on any error. This includes non-success status codes,
        /// which GetResponse reports as a WebException.
        /// </summary>
        private static string Get(string url)
        {
            string result = null;

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                using (HttpWebResponse resp = (HttpWebResponse)request.GetResponse())
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(resp.GetResponseStream()))
                    {
                        result = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            { }

            return result;
        }

        /// <summary>
        /// Disposes the module
        /// </summary>
        public virtual void Dispose()
        {
            Intranet.RemoveCallbackInstance();
        }

        /// <summary>
        /// Uses the same cached skip decision as BeginRequest, so a request skipped there is
        /// normally skipped here too.
        /// </summary>
        private void context_EndRequest(object sender, EventArgs e)
        {
            HttpApplication app = sender as HttpApplication;
            if (shouldSkipApiProxyCall(app))
            {
                return;
            }
            Intranet.EndRequest(app.Context);
        }


        /// <summary>
        /// The Guid is added before the skip test, so every request carries one, skipped or not.
        /// Items.Add would throw if the key were already present.
        /// </summary>
        void context_BeginRequest(object sender, EventArgs e)
        {
            HttpApplication app = sender as HttpApplication;

            if (System.Threading.Monitor.TryEnter(_locker, 1000))
            {
                try
                {
                    if (!_HasInitialized)
                    {
                        InitializeApplication(app.Context.Request);
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(_locker);
                }
            }

            app.Context.Items.Add("IntranedContextGuid", Guid.NewGuid());
            if (shouldSkipApiProxyCall(app))
            {
                return;
            }
            Intranet.BeginRequest(app.Context);
        }

        /// <summary>
        /// A cached answer is parsed back from its string form. Otherwise only URLs that map to an
        /// existing file with an excluded extension are skipped, and the result is cached with the
        /// cache's default settings.
        /// </summary>
        private bool shouldSkipApiProxyCall(HttpApplication app)
        {
            string url = app.Context.Request.Url.LocalPath;
            object _excludeSetting = app.Context.Cache[API_PREPEND + url];
            if (_excludeSetting != null)
            {
                return bool.Parse((string)_excludeSetting);
            }

            if (url == null)
            {
                return false;
            }

            bool skipProcessing = false;
            //auto exclude any uploaded resources/images.
            var serverFile = app.Context.Server.MapPath(url);
            if (serverFile != null && System.IO.File.Exists(serverFile))
            {
                System.IO.FileInfo serverFileInfo = new System.IO.FileInfo(serverFile);

                skipProcessing = isExcludedExtension(serverFileInfo.Extension);
            }

            app.Context.Cache.Insert(API_PREPEND + url, skipProcessing.ToString());
            return skipProcessing;

        }

        /// <summary>
        /// Lowercases the extension first, so .PNG counts like .png. Anything else, including an
        /// empty extension, is processed.
        /// </summary>
        private bool isExcludedExtension(string extension)
        {
            bool returnValue = false;
            switch (extension.ToLower())
            {
                case ".jpg":
                case ".gif":
                case ".png":
                case ".tif":
                case ".jpeg":
                case ".css":
                case ".js":
                    returnValue = true;
                    break;
                default:
                    break;
            }
            return returnValue;
        }
    }
}
