/*
 * IntranetBase.Proxy throws this, with a fixed message, when no service proxy could be created.
 */
using MelteTro.API.Exceptions;

namespace MelteTro.API.Exceptions {    
    public class IntranetConnectionLostException: APIException {        
        public IntranetConnectionLostException(): base("The proxy object is null, unable to connect to MelteTro") {
        }
    }
}
