/*
 * Declares the delegate signature for handlers that receive a DiscoveryInfo from a sender.
 */
namespace DiscoveryLib
{
	public delegate void DiscoveryHandler(object sender, DiscoveryInfo info);
}
