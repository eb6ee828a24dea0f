/*
 * Kinds of organizational unit; Vendor and Account have explicit values 1 and 2.
 */
namespace Agent.ControlPanel.Services
{
    public enum OrganizationalUnitTypes
    {
        Vendor = 1,
        Account = 2
    }
}
