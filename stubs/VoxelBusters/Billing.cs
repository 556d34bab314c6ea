// Stand-in for VoxelBusters.NativePlugins.Billing (Cross Platform Native Plugins): lists the requested products with their prices; a purchase
// ends unpaid (FAILED, with an error) and restore finds nothing, unless a test sets TestAnswersPaid.
using System;
using System.Collections.Generic;

namespace VoxelBusters.NativePlugins
{
	public class Billing
	{
		public delegate void RequestForBillingProductsCompletion(BillingProduct[] _regProductsList, string _error);
		public delegate void ProductPurchaseCompletion(BillingTransaction _transaction);
		public delegate void RestorePurchasesCompletion(BillingTransaction[] _transactions, string _error);

		public static event RequestForBillingProductsCompletion DidFinishRequestForBillingProductsEvent;
		public static event ProductPurchaseCompletion DidFinishProductPurchaseEvent;
		public static event RestorePurchasesCompletion DidFinishRestoringPurchasesEvent;

		// Only tests set this: purchases then succeed and non-consumables count as purchased.
		public static bool TestAnswersPaid;

		BillingProduct[] products = new BillingProduct[0];
		// Host/test-facing: the non-consumables bought while TestAnswersPaid was set.
		public readonly List<string> PurchasedProducts = new List<string>();

		public void RequestForBillingProducts(BillingProduct[] _billingProducts)
		{
			products = _billingProducts ?? new BillingProduct[0];
			// This stub answers at once, before the call returns, with the products exactly as
			// passed in and a null error. The real plugin answers later, with the store's data.
			DidFinishRequestForBillingProductsEvent?.Invoke(products, null);
		}

		public BillingProduct GetStoreProduct(string _productIdentifier)
		{
			return Array.Find(products, p => p.ProductIdentifier == _productIdentifier);
		}

		public bool IsProductPurchased(BillingProduct _product)
		{
			return _product != null && PurchasedProducts.Contains(_product.ProductIdentifier);
		}

		public void BuyProduct(BillingProduct _product)
		{
			BillingTransaction t = new BillingTransaction { ProductIdentifier = _product?.ProductIdentifier };
			if (TestAnswersPaid && _product != null)
			{
				t.TransactionState = eBillingTransactionState.PURCHASED;
				t.VerificationState = eBillingTransactionVerificationState.SUCCESS;
				t.TransactionReceipt = t.RawPurchaseData = "test-receipt-" + _product.ProductIdentifier;
				if (!_product.IsConsumable && !PurchasedProducts.Contains(_product.ProductIdentifier)) PurchasedProducts.Add(_product.ProductIdentifier);
			}
			else
			{
				t.TransactionState = eBillingTransactionState.FAILED;
				t.VerificationState = eBillingTransactionVerificationState.FAILED;
			}
			DidFinishProductPurchaseEvent?.Invoke(t);
		}

		public void RestorePurchases()
		{
			// Only the ids recorded in memory by BuyProduct in this process come back, so a new
			// run restores nothing. The real plugin asks the store.
			BillingTransaction[] restored = PurchasedProducts.ConvertAll(id => new BillingTransaction
			{
				ProductIdentifier = id,
				TransactionState = eBillingTransactionState.RESTORED,
				VerificationState = eBillingTransactionVerificationState.SUCCESS
			}).ToArray();
			DidFinishRestoringPurchasesEvent?.Invoke(restored, null);
		}
	}
}
