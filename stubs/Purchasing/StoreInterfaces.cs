// Stand-in for Unity IAP (UnityEngine.Purchasing, 1.x API): the listener, controller and
// extension interfaces and the enums, with exactly the members Purchaser.cs uses.
using System;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Implemented by the game's Purchaser; the store answers through these four methods.
	/// </summary>
	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IStoreExtension
	{
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IPurchasingModule
	{
	}

	public enum ProductType
	{
		NonConsumable,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
	}

	public enum InitializationFailureReason
	{
		NoProductsAvailable,
	}

	public enum PurchaseFailureReason
	{
		PaymentDeclined,
	}
}
