/*
 * Registers a fixed set of non-consumable in-app products with Unity Purchasing, starts purchases
 * and price lookups, validates receipts and records what the player owns in PlayerPrefs. Awake
 * sorts the short product ids into train, rail-attachment and sight lists, and Start then calls
 * InitializePurchasing, which maps each short id to App Store and Google Play ids. The store
 * answers through the IStoreListener callbacks: OnInitialized keeps the controller in static
 * fields that BuyProductID, GetPrice and actionRestorePurchases check first, and ProcessPurchase
 * picks an unlock routine by list membership. Each unlock routine writes a PlayerPrefs key named
 * after the product id, asks the matching Define singleton to rebuild, and reports to a GameObject
 * named "MyUI" by SendMessage.
 */
using Valrelio.EduApp32;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using System;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Valrelio.EduApp32
{
	public class Purchaser : MonoBehaviour, IStoreListener
    {
		/// <summary>
		/// Static so a controller obtained once stays usable across scene loads and across
		/// Purchaser instances; both fields are set only in OnInitialized, and IsInitialized needs
		/// both to be non-null.
		/// </summary>
		private static IStoreController m_StoreController;          // The Unity Purchasing system.
		private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

        /// <summary>
        /// The short ids double as PlayerPrefs keys: the unlock routines write under them, and
        /// RailAttachmentDefine reads kProductIDRailAttachMent1 to 5 to decide which attachments
        /// exist.
        /// </summary>
        public static string kProductIDTrainPack1			= "trainpack1";
        public static string kProductIDFiveTrainPack1		= "fivetrainpack1";
        public static string kProductIDFiveTrainPack2		= "fivetrainpack2";
        public static string kProductIDFiveTrainPack3		= "fivetrainpack3";
        public static string kProductIDFiveTrainPack4		= "fivetrainpack4";
        public static string kProductIDFiveTrainPack5		= "fivetrainpack5";
        public static string kProductIDFiveTrainPack6		= "fivetrainpack6";
        public static string kProductIDFiveTrainPack7		= "fivetrainpack7";
		public static string kProductIDFiveTrainPack8		= "fivetrainpack8";
		public static string kProductIDFiveTrainPack9		= "fivetrainpack9";
		public static string kProductIDFiveTrainPack10		= "fivetrainpack10";
		public static string kProductIDFiveTrainPack11		= "fivetrainpack11";
		public static string kProductIDFiveTrainPack12		= "fivetrainpack12";
		public static string kProductIDFiveTrainPack13		= "fivetrainpack13";
		public static string kProductIDFiveTrainPack14		= "fivetrainpack14";
		public static string kProductIDRailAttachMent1		= "railattachment1";
        public static string kProductIDRailAttachMent2		= "railattachment2";
		public static string kProductIDTenSightPack1		= "tensightpack1";
		public static string kProductIDRailAttachMent3		= "railattachment3";
		public static string kProductIDRailAttachMent4		= "railattachment4";
		public static string kProductIDRailAttachMent5		= "railattachment5";
		public static string kProductIDTenSightPack2		= "tensightpack2";
		public static string kProductIDFiveTrainPack15		= "fivetrainpack15";
		public static string kProductIDFiveTrainPack16		= "fivetrainpack16";
		public static string kProductIDFiveTrainPack17		= "fivetrainpack17";
		
		public const string prefKeyAddPackBadge = "prefKeyAddPackBadge";
		public const string prefKeyAddPackBadgeID = "AddPackBadgeID_181002";

        #region TransitionInfo
		/// <summary>
		/// Store-specific ids are prefix plus short id, e.g. "com.valrelio.ios.eduapp32." +
		/// "trainpack1" on iPhone. iPad uses its own prefix, so the same pack is a separate product
		/// there.
		/// </summary>
		const string iPhonePrefix = "com.valrelio.ios.eduapp32.";
		const string iPadPrefix = "com.valrelio.ios.eduapp32pad.";
		/// <summary>
		/// Google Play ids have no device split, so "railattachment2" becomes
		/// "com.valrelio.android.eduapp32.railattachment2" on every Android device.
		/// </summary>
		const string AndroidPrefix = "com.valrelio.android.eduapp32.";
        /// <summary>
        /// Membership in these lists decides which unlock routine ProcessPurchase runs; an id that
        /// is in none of them is reported to MyUI as a failure.
        /// </summary>
        List<string> trainProductIds;
        List<string> railAttachmentProductIds;
        List<string> sightProductIds;
        #endregion 

		/// <summary>
		/// Awake runs before Start, so the lists are filled before Start can reach
		/// InitializePurchasing; DontDestroyOnLoad keeps this object, and with it the store
		/// listener, alive across scene changes.
		/// </summary>
		void Awake()
        {
            GameObject.DontDestroyOnLoad (gameObject);
            trainProductIds = new List<string>();
            railAttachmentProductIds = new List<string>();
			sightProductIds = new List<string>();

			trainProductIds.Add (kProductIDTrainPack1);
			trainProductIds.Add (kProductIDFiveTrainPack1);
			trainProductIds.Add (kProductIDFiveTrainPack2);
			trainProductIds.Add (kProductIDFiveTrainPack3);
			trainProductIds.Add (kProductIDFiveTrainPack4);
			trainProductIds.Add (kProductIDFiveTrainPack5);
			trainProductIds.Add (kProductIDFiveTrainPack6);
			trainProductIds.Add (kProductIDFiveTrainPack7);
			trainProductIds.Add (kProductIDFiveTrainPack8);
			trainProductIds.Add (kProductIDFiveTrainPack9);
			trainProductIds.Add (kProductIDFiveTrainPack10);
			trainProductIds.Add (kProductIDFiveTrainPack11);
			trainProductIds.Add (kProductIDFiveTrainPack12);
			trainProductIds.Add (kProductIDFiveTrainPack13);
			trainProductIds.Add (kProductIDFiveTrainPack14);
			railAttachmentProductIds.Add (kProductIDRailAttachMent1);
			railAttachmentProductIds.Add (kProductIDRailAttachMent2);
			sightProductIds.Add (kProductIDTenSightPack1);
			railAttachmentProductIds.Add (kProductIDRailAttachMent3);
			railAttachmentProductIds.Add (kProductIDRailAttachMent4);
			railAttachmentProductIds.Add (kProductIDRailAttachMent5);
			sightProductIds.Add (kProductIDTenSightPack2);
			trainProductIds.Add (kProductIDFiveTrainPack15);
			trainProductIds.Add (kProductIDFiveTrainPack16);
			trainProductIds.Add (kProductIDFiveTrainPack17);
        }

        // Use this for initialization
        void Start ()
        {
			// Offline at startup, nothing is registered and Start does not try again;
			// InitializePurchasing is public and can be called later.
			if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable) {
				return;
			}

            if (m_StoreController == null)
            {
                InitializePurchasing();
            }
        }

        public void InitializePurchasing() 
        {
            // UnityPurchasing.Initialize is asynchronous and IsInitialized stays false until
            // OnInitialized runs, so this guard only stops a second registration after success.
            if (IsInitialized())
            {
                return;
            }

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            var isIpad = Define.ios_type == Define.IOS_TYPE.IPAD;

            foreach (var trainInfo in trainProductIds) {
                // Products are registered under the short id, so the rest of the code works with
                // short ids and the IDs table supplies the store-specific one; NonConsumable lets
                // the store keep ownership for restores.
                builder.AddProduct(trainInfo, ProductType.NonConsumable,new IDs {
					{(isIpad ? iPadPrefix + trainInfo : iPhonePrefix + trainInfo), AppleAppStore.Name},
					{AndroidPrefix + trainInfo, GooglePlay.Name}
				});
            }

			foreach (var railAttachment in railAttachmentProductIds) {
				builder.AddProduct(railAttachment, ProductType.NonConsumable,new IDs {
					{(isIpad ? iPadPrefix + railAttachment : iPhonePrefix + railAttachment), AppleAppStore.Name},
					{AndroidPrefix + railAttachment, GooglePlay.Name}
				});
			}

			foreach (var sight in sightProductIds) {
				builder.AddProduct(sight, ProductType.NonConsumable,new IDs {
					{(isIpad ? iPadPrefix + sight : iPhonePrefix + sight), AppleAppStore.Name},
					{AndroidPrefix + sight, GooglePlay.Name}
				});
			}
                
            // The outcome comes back on this listener, through OnInitialized or
            // OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        public bool IsInitialized()
		{
			return m_StoreController != null && m_StoreExtensionProvider != null;
		}

        /// <summary>
        /// Takes a short id; the result arrives later in ProcessPurchase or OnPurchaseFailed. When
        /// not initialized, or when the product is missing or not purchasable, the call only logs
        /// and MyUI receives no message.
        /// </summary>
        public void BuyProductID(string productId)
		{
			if (IsInitialized())
			{
				Product product = m_StoreController.products.WithID(productId);
				if (product != null && product.availableToPurchase)
				{
					MyDebug.Log (string.Format("Purchaser|Purchasing product asychronously: '{0}'", product.definition.id));				
					m_StoreController.InitiatePurchase(product);
				}
				else
				{
					MyDebug.Log ("Purchaser|BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				}
			}
			else
			{
				MyDebug.Log ("Purchaser|BuyProductID FAIL. Not initialized.");
			}
		}

        /// <summary>
        /// Returns the store's localized price text, or null when not initialized or when the
        /// product is missing or not purchasable, so callers must handle null.
        /// </summary>
        public string GetPrice(string productId)
        {
            if (IsInitialized())
            {
                Product product = m_StoreController.products.WithID(productId);
                if (product != null && product.availableToPurchase)
                {
                    return product.metadata.localizedPriceString;
                }
                else
                {
                    MyDebug.Log("Purchaser|GetPrice: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            else
            {
                MyDebug.Log("Purchaser|GetPrice FAIL. Not initialized.");
            }

            return null;
        }

        /// <summary>
        /// The SendMessage uses DontRequireReceiver, so a MyUI object without a showAddPackButton
        /// method raises no error; with no MyUI object the message is skipped.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            MyDebug.Log("Purchaser|OnInitialized: PASS");
            m_StoreController = controller;
			m_StoreExtensionProvider = extensions;

			var myui = GameObject.Find ("MyUI");
			if (myui != null) {
				myui.gameObject.SendMessage("showAddPackButton",SendMessageOptions.DontRequireReceiver);
			}
		}

        /// <summary>
        /// The controller stays null, so BuyProductID, GetPrice and actionRestorePurchases keep
        /// failing their IsInitialized check.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            MyDebug.Log("Purchaser|OnInitializeFailed InitializationFailureReason:" + error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
			bool validPurchase = true; // Presume valid for platforms with no R.V.

			// Only Google Play receipts can set these flags, and they are never reset, so if any
			// receipt in the result is cancelled or refunded the whole purchase is treated that
			// way.
			bool isRefunded = false;
			bool isCanceled = false;
			// The validator checks the receipt against the Google Play and Apple tangle data and
			// the app identifier; Validate throws IAPSecurityException when the receipt does not
			// pass, which skips every unlock below. Exceptions of other types are not caught here.
			var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
			try {
				IPurchaseReceipt[] result = validator.Validate(args.purchasedProduct.receipt);
				Debug.Log("Receipt is valid. Contents:");
				foreach (IPurchaseReceipt productReceipt in result) {
					MyDebug.Log(productReceipt.productID);
					MyDebug.Log(productReceipt.purchaseDate);
					MyDebug.Log(productReceipt.transactionID);

					GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
					if (null != google) {
						MyDebug.Log(google.transactionID);
						MyDebug.Log(google.purchaseState.ToString());
						if (google.purchaseState == GooglePurchaseState.Cancelled) {
							isCanceled = true;
						} else if (google.purchaseState == GooglePurchaseState.Refunded) {
							isRefunded = true;
						}
					}

					AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
					if (null != apple) {
						MyDebug.Log(apple.originalTransactionIdentifier);
						MyDebug.Log(apple.subscriptionExpirationDate.ToString());
						MyDebug.Log(apple.cancellationDate.ToString());
						MyDebug.Log(apple.quantity.ToString());
					}
				}
			} catch (IAPSecurityException) {
				Debug.Log("Invalid receipt, not unlocking content");
				validPurchase = false;
			}

			// Lists are checked trains first, then rail attachments, then sights, so an id in more
			// than one list would reach only the first matching routine.
			if (validPurchase) {
				string productId = args.purchasedProduct.definition.id;
				if (trainProductIds.Contains(productId)) {
					MyDebug.Log(string.Format("Purchaser|ProcessPurchase: PASS. Product: '{0}'", productId));
					purchaseTrains(productId,isRefunded,isCanceled);
				}
				else if (railAttachmentProductIds.Contains(productId)) {
					MyDebug.Log(string.Format("Purchaser|ProcessPurchase: PASS. Product: '{0}'", productId));
					purchaseRailAttachment(productId,isRefunded,isCanceled);
				}
				else if (sightProductIds.Contains(productId)) {
					MyDebug.Log(string.Format("Purchaser|ProcessPurchase: PASS. Product: '{0}'", productId));
					purchaseSight(productId,isRefunded,isCanceled);
				}
				else {
					MyDebug.Log(string.Format("Purchaser|ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));		
					var myui = GameObject.Find ("MyUI");
					if (myui != null) {
						myui.gameObject.SendMessage("OnBuyFailure",SendMessageOptions.DontRequireReceiver);
					}
				}
			}

            // Complete is returned on every path, including a failed validation, so Unity
            // Purchasing treats the transaction as finished and does not deliver it again.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // Logs the store-specific id rather than the short id, then tells MyUI with
            // OnBuyFailure.
            MyDebug.Log(string.Format("Purchaser|OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
			var myui = GameObject.Find ("MyUI");
			if (myui != null) {
				myui.gameObject.SendMessage("OnBuyFailure",SendMessageOptions.DontRequireReceiver);
			}
        }

		/// <summary>
		/// Refunded clears the unlock and rebuilds the train catalog without telling MyUI;
		/// cancelled does nothing; otherwise the key is set to the unlock value, saved, the catalog
		/// rebuilt and OnBuySuccess sent. With both flags set, the refund branch runs.
		/// </summary>
		public void purchaseTrains(string productId, bool isRefunded, bool isCancel) {
			if (isRefunded) {
				// Writing 0 matches the default 0 that RailAttachmentDefine passes to GetInt, so a
				// refunded pack reads there as never bought.
				PlayerPrefs.SetInt(productId,0);
				PlayerPrefs.Save ();
				TrainDefine.Instance.updateDefine();
				return;
			} else if (isCancel) {
				return;
			}

			// The product id itself is the key, and Define.prefValueUnlockInt is the exact value
			// RailAttachmentDefine compares against; Save writes it out so the unlock outlasts the
			// session.
			PlayerPrefs.SetInt(productId,Define.prefValueUnlockInt);
			PlayerPrefs.Save ();

			TrainDefine.Instance.updateDefine();
			var myui = GameObject.Find ("MyUI");
			if (myui != null) {
				myui.gameObject.SendMessage("OnBuySuccess",SendMessageOptions.DontRequireReceiver);
			}
		}
			
		/// <summary>
		/// Same three outcomes as purchaseTrains. For example, unlocking "railattachment1" writes
		/// that key, and the following updateDefine adds Crossing1 and Crossing2.
		/// </summary>
		public void purchaseRailAttachment(string productId, bool isRefunded, bool isCancel) {
			if (isRefunded) {
				PlayerPrefs.SetInt(productId,0);
				PlayerPrefs.Save ();
				RailAttachmentDefine.Instance.updateDefine();
				return;
			} else if (isCancel) {
				return;
			}

			PlayerPrefs.SetInt(productId,Define.prefValueUnlockInt);
			PlayerPrefs.Save ();

			// updateDefine reads PlayerPrefs when it rebuilds, so it has to come after the write;
			// in the other order the new attachments would stay hidden until the next rebuild.
			RailAttachmentDefine.Instance.updateDefine();
			var myui = GameObject.Find ("MyUI");
			if (myui != null) {
				myui.gameObject.SendMessage("OnBuySuccess",SendMessageOptions.DontRequireReceiver);
			}
		}

		/// <summary>
		/// Same three outcomes as purchaseTrains, rebuilding SightDefine instead.
		/// </summary>
		public void purchaseSight(string productId, bool isRefunded, bool isCancel) {
			if (isRefunded) {
				PlayerPrefs.SetInt(productId,0);
				PlayerPrefs.Save ();
				SightDefine.Instance.updateDefine();
				return;
			} else if (isCancel) {
				return;
			}

			PlayerPrefs.SetInt(productId,Define.prefValueUnlockInt);
			PlayerPrefs.Save ();

			SightDefine.Instance.updateDefine();
			var myui = GameObject.Find ("MyUI");
			if (myui != null) {
				myui.gameObject.SendMessage("OnBuySuccess",SendMessageOptions.DontRequireReceiver);
			}
		}

		/// <summary>
		/// When not initialized, MyUI gets OnBuyFailure. On Apple platforms RestoreTransactions
		/// replays owned purchases through ProcessPurchase, which unlocks them; its callback only
		/// logs the success flag. Other platforms only log here, and MyUI gets no message.
		/// </summary>
		public void actionRestorePurchases() {
			if (!IsInitialized()) {
				MyDebug.Log ("Purchaser|RestorePurchases FAIL. Not initialized.");
				var myui = GameObject.Find ("MyUI");
				if (myui != null) {
					myui.gameObject.SendMessage("OnBuyFailure",SendMessageOptions.DontRequireReceiver);
				}
				return;
			}

			if (Application.platform == RuntimePlatform.IPhonePlayer || 
				Application.platform == RuntimePlatform.OSXPlayer) {
				MyDebug.Log("Purchaser|RestorePurchases started ...");

				var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
				apple.RestoreTransactions((result) => {
					MyDebug.Log("Purchaser|RestorePurchases continuing: " + result +
						". If no further messages, no purchases available to restore.");
				});
			} else {
				MyDebug.Log("Purchaser|RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
			}
		}
    }
}
