/*
 * Base page for intranet pages. It exposes the request's virtual application path and a static
 * accessor to the shared Intranet object, which works only inside a web request.
 */
using System.Web;
using System.Web.UI;
using MelteTro.API.Exceptions;

namespace MelteTro.API {
    public abstract class IntranetPage : System.Web.UI.Page {        
        public string VirtualApplicationPath {
            get {
                // For example / at the site root, or /app for a virtual application.
                return base.Request.ApplicationPath;
            }
        }

        public static Intranet Intranet {
            get {
                // Stops use outside a web request, such as from a background thread.
                if (HttpContext.Current == null) {
                    throw new System.InvalidOperationException("Unable to load Intranet.Current without HttpContext.Current");
                }
                return Intranet.Get;
            }
        }        
    }
}
