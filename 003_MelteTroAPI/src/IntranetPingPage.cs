/*
 * Each load of this page calls Intranet.AddCallbackInstance, and the page has no other logic.
 */
using System;
using static MelteTro.API.IntranetSecurityLevel;

namespace MelteTro.API {
    public class IntranetPingPage : System.Web.UI.Page {
        public void Page_Load(Object sender, EventArgs e) {
            Intranet.AddCallbackInstance();
        }
    }
}
