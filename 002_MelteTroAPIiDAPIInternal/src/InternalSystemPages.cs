/*
 * Gives fixed site paths for the 401, 404 and 500 error pages, and a login page path chosen by the
 * front-end security type when the object is constructed. The error-page setters discard
 * assignments, so those paths cannot be changed, while Login is an ordinary property that can be
 * overwritten.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

using MelteTro.Core;

namespace MelteTro.API.iDAPIInternal
{
    [DataContract(Name = "SystemPageReference", Namespace = "SystemPageReference")]
    public class InternalSystemPages : SystemPageReference
    {
        [DataMember]
        public override string Error_401_Unauthorized
        {
            get
            {
                return "/cfr/system/error401.aspx";
            }
            set
            {
            }
        }
        [DataMember]
        public override string Error_404_FileNotFound
        {
            get
            {
                return "/cfr/system/error404.aspx";
            }
            set
            {
            }
        }
        [DataMember]
        public override string Error_500_ServerError
        {
            get
            {
                return "/cfr/system/error500.aspx";
            }
            set
            {
            }
        }
        [DataMember]
        public override string Login
        {
            get;
            set;
        }
        /// <summary>
        /// The login path is resolved once, here. A change to the security type after construction
        /// is not reflected in Login.
        /// </summary>
        public InternalSystemPages()
        {
            this.Login = FrontEndSecurity.LoginPageForType(FrontEndSecurity.SecurityType);
        }
    }
}
