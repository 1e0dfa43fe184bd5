/*
 * Plain data holder for one store product's identifier, title and price fields; the price is kept
 * as a string, not a number.
 */
using UnityEngine;

namespace Common
{
  public class StoreKitProduct 
  {
    public string productIdentifier { get; set; }
    public string title { get; set; }
    public string formattedPrice { get; set; }
    public string currencySymbol { get; set; }
    public string price { get; set; }
  }

}// namespace Common
