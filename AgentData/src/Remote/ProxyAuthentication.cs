/*
 * Lists proxy authentication modes: none, or HTTP credentials.
 */
using System.ServiceModel;

namespace Agent.Data.Remote
{
    public enum ProxyAuthentication
    {
        None,
        HttpCredentials,
    }




}
