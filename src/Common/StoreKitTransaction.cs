/*
 * Holds a single settable string, productIdentifier, for one store transaction.
 */
namespace Common
{	
	public class StoreKitTransaction
    {
        public string productIdentifier { get; set; }
	}
}
