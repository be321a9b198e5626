/*
 * Maps a brokerage name to its adapter, handing the options to the adapter's constructor.
 */
using SeldeVia.SignalTrader.Brokerages.Sinopac;
using SeldeVia.SignalTrader.Core.Abstraction;

namespace SeldeVia.SignalTrader.Brokerages;

public static class BrokerageFactory
{
	public static IBrokerage Create(string name, Dictionary<string, object> options)
	{
		// Matching is exact and case-sensitive; any other name, including null, throws
		// BrokerageNotSupportedException.
		switch (name)
		{
			case "Sinopac Futures":
				return new SinopacBrokerage(options);
			default:
				throw new BrokerageNotSupportedException(name);
		}
	}
}
