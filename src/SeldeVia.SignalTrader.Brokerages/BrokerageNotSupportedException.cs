/*
 * Reports a brokerage name the factory cannot build, with that name in the message.
 */
namespace SeldeVia.SignalTrader.Brokerages;

public sealed class BrokerageNotSupportedException : Exception
{
	public BrokerageNotSupportedException(string brokerageName)
		: base($"Brokerage {brokerageName} not supported.")
	{
	}
}
