// Stand-in for Lextm.SharpSnmpLib (a small working replacement written for this project).
namespace Lextm.SharpSnmpLib.Security
{
    /// <summary>SNMPv3 users; v3 is not supported here, so it holds nothing.</summary>
    public sealed class UserRegistry
    {
    }
}
