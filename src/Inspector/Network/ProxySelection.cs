/*
 * Proxy choice for network access: none, system settings, or manual.
 */
namespace BrileDor.Inspector.Network
{
    public enum ProxySelection
    {
        None,
        System,
        Manual
    }
}
