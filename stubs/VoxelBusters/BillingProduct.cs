// Stand-in for VoxelBusters.NativePlugins.BillingProduct (Cross Platform Native Plugins): a store product and its price.
using System.Globalization;

namespace VoxelBusters.NativePlugins
{
	public class BillingProduct
	{
		public string ProductIdentifier { get; set; }
		public bool IsConsumable { get; set; }
		public float Price { get; set; }
		public string CurrencyCode { get; } = "USD";

		// The price with its currency code, e.g. "USD 1.99".
		public string LocalizedPrice { get { return CurrencyCode + " " + Price.ToString("0.00", CultureInfo.InvariantCulture); } }
	}
}
