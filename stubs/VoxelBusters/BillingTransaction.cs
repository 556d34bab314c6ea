// Stand-in for VoxelBusters.NativePlugins.BillingTransaction (Cross Platform Native Plugins): the store's answer to a purchase or restore.
namespace VoxelBusters.NativePlugins
{
	public enum eBillingTransactionState { PURCHASED, FAILED, RESTORED }

	public enum eBillingTransactionVerificationState { SUCCESS, FAILED }

	public class BillingTransaction
	{
		public string ProductIdentifier { get; set; }
		public eBillingTransactionState TransactionState { get; set; }
		public eBillingTransactionVerificationState VerificationState { get; set; }
		public string TransactionReceipt { get; set; }
		public string RawPurchaseData { get; set; }
	}
}
