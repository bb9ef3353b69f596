/*
 * Runs the in-app store screen on Google Play billing. Activate(true) creates the store prefab,
 * hooks billing events, wires the button handlers at the end of the frame, and shows only the
 * offers the player can still buy. Completed purchases and owned products returned by an inventory
 * query both go through PurchaseSuccess(string), which sets UserData flags, updates the status
 * label and rebuilds the buttons. While a purchase request is pending, s_purchaseTriggered is
 * true, and Update copies it onto every GUIHit so no other button reacts. Initialize must run
 * before purchases can work: billing support starts an inventory query, and only a successful
 * query makes CanMakePayments true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Swatches.Menu
{
	public static class StoreMenu
	{
	
		/// <summary>
		/// Product IDs sent to GoogleIAB.purchaseProduct and compared with the productId strings
		/// that the billing callbacks return.
		/// </summary>
		private const string extra5Solves = "extra_5_solves";
		private const string extra15Solves = "extra_15_solves";
		private const string extra20Solves = "extra_20_solves";
		private const string extra30Solves = "extra_30_solves";
		private const string extra45Solves = "extra_45_solves";
		private const string extra50Solves = "extra_50_solves";
		
		private const string simple2LevelPack = "simple2_levelpack";
		private const string medium2LevelPack = "medium2_levelpack";
		private const string hard2LevelPack = "hard2_levelpack";
		private const string master2LevelPack = "master2_levelpack";
		private const string lostLevelPack = "lost_levelpack";
		private const string encore1LevelPack = "encore1_levelpack";
		private const string encore2LevelPack = "encore2_levelpack";

		/// <summary>
		/// Resources path of the store prefab. It is loaded once and cached in s_prefab.
		/// </summary>
		private static string s_prefabString = "GUI/Store";
		private static GameObject s_prefab = null;
		/// <summary>
		/// After DestroyImmediate in Clear, Unity's overloaded equality makes this compare equal to
		/// null, so the next InstacePrefab builds a fresh copy.
		/// </summary>
		private static GameObject s_instance = null;
		/// <summary>
		/// Cached label lookup. Once the instance is destroyed this compares equal to null under
		/// Unity's equality, so SetStatus looks the label up again.
		/// </summary>
		private static TextMesh s_storeStatusText = null;
		/// <summary>
		/// Set by a buy button just before purchaseProduct. Cleared by purchase success, purchase
		/// failure or a failed inventory query.
		/// </summary>
		private static bool s_purchaseTriggered = false;
		/// <summary>
		/// Reset to false before each inventory query and set to true when one succeeds.
		/// CanMakePayments reads false until then.
		/// </summary>
		private static bool s_inventoryReceived = false;
		private static bool s_canMakePayments = false;
		private static bool s_initialized = false;
		/// <summary>
		/// Last value written to the GUIHit ignore flags, so Update walks the hit list only when
		/// s_purchaseTriggered changes.
		/// </summary>
		private static bool s_disabledButtons = false;

		/// <summary>
		/// Every product is passed to queryInventory, so the result can list all owned items for
		/// restoring.
		/// </summary>
		private static readonly string[] allProducts = new string[]
		{
			extra5Solves,
			extra15Solves,
			extra20Solves,
			extra30Solves,
			extra45Solves,
			extra50Solves,
			simple2LevelPack,
			medium2LevelPack,
			hard2LevelPack,
			master2LevelPack,
			lostLevelPack,
			encore1LevelPack,
			encore2LevelPack
		};
		
		public static void Deactivate()
		{
			Activate(false);
		}
		
		/// <summary>
		/// true shows the store and attaches its listeners; false removes them and destroys the UI.
		/// The back button follows in both cases.
		/// </summary>
		public static void Activate(bool p_value)
		{
			if(p_value)
			{
				// Removing before adding keeps repeated activation from subscribing Update twice;
				// removing an absent delegate does nothing.
				SwatchesGame.Updating -= Update;
				SwatchesGame.Updating += Update;

				// Instantiated first so that the named objects looked up by the following calls
				// exist.
				InstacePrefab();
				
				SwatchesGame.CurrentState = SwatchesGame.State.STORE;

				Initialize();

				UserData.ShownNewLevels = true;
				
				// The coroutine attaches button handlers at the end of the frame, but SetupButtons
				// below shows or hides them right away.
				CoroutineManager.StartCoroutine(RegisterButtons());
				
				SetupButtons();
				
				SetupStore();

				Flurry.LogEvent("Store");

				SwatchesGame.TriggerCloseAll += Deactivate;
			}
			else
			{
				SwatchesGame.Updating -= Update;

				UnregisterButtons();

				Clear();

				SwatchesGame.TriggerCloseAll -= Deactivate;
			}
			
			Back.Activate(p_value);
		}
		
		/// <summary>
		/// Must be started as a coroutine. It waits 0.1 seconds of scaled time and then runs
		/// Initialize.
		/// </summary>
		public static IEnumerator InitializeDelayed()
		{
			yield return new WaitForSeconds(0.1f);
			
			Initialize();
		}
		
		/// <summary>
		/// Does nothing when no instance exists. Only the purchase events are detached here; the
		/// inventory and billing-support handlers stay subscribed while the store is hidden.
		/// </summary>
		private static void Clear()
		{
			if(s_instance == null)
			{
				return;
			}

			GoogleIABManager.purchaseSucceededEvent -= PurchaseSuccess;
			GoogleIABManager.purchaseFailedEvent -= PurchaseFailed;

			// Clears any pending purchase so Update re-enables the GUI buttons on its next call.
			s_purchaseTriggered = false;

			UnityEngine.Object.DestroyImmediate(s_instance);
		}
		
		private static void InstacePrefab()
		{
			if(s_prefab == null)
			{
				s_prefab = Resources.Load(s_prefabString) as GameObject;
			}
			
			if(s_instance == null)
			{
				s_instance = UnityEngine.Object.Instantiate(s_prefab) as GameObject;
			}
		}
		
		/// <summary>
		/// Example: a buy press sets s_purchaseTriggered to true while s_disabledButtons is false,
		/// so every GUIHit gets m_ignoreTrigger = true once. When a callback clears the flag, the
		/// next Update sets them all back to false.
		/// </summary>
		private static void Update()
		{
			if(s_purchaseTriggered != s_disabledButtons)
			{
				foreach(GUIHit guiHit in GUIHit.s_GUIHits)
				{
					guiHit.m_ignoreTrigger = s_purchaseTriggered;
				}

				s_disabledButtons = s_purchaseTriggered;
			}
		}

		/// <summary>
		/// Lowercases the text and wraps it in brackets, so "Ready" shows as "[ready]". If the
		/// label cannot be found, it returns without showing anything.
		/// </summary>
		private static void SetStatus(string p_text)
		{
			if(s_storeStatusText == null)
			{
				s_storeStatusText = ObjectRegister.Get<TextMesh>("store.status");
			}

			if(s_storeStatusText == null)
			{
				return;
			}

			s_storeStatusText.text = "[" + p_text.ToLowerInvariant() + "]";
		}

		/// <summary>
		/// Deactivates first so the store's handlers and UI are gone before the splash menu
		/// appears.
		/// </summary>
		private static void TriggerBack()
		{
			Activate(false);
			
			SplashMenu.Activate(true);
		}

		/// <summary>
		/// Waits for end of frame before looking up the buttons. Each lookup result is dereferenced
		/// directly, so every named button must exist in the instance.
		/// </summary>
		private static IEnumerator RegisterButtons()
		{
			yield return new WaitForEndOfFrame();

			GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
			backButton.Trigger += TriggerBack;
			
			GUIHit buy5SolvesButton = ObjectRegister.Get<GUIHit>("store.buy5Solves");
			buy5SolvesButton.Trigger += TriggerBuy5Solves;
			
			GUIHit buy15SolvesButton = ObjectRegister.Get<GUIHit>("store.buy15Solves");
			buy15SolvesButton.Trigger += TriggerBuy15Solves;
			
			GUIHit buy20SolvesButton = ObjectRegister.Get<GUIHit>("store.buy20Solves");
			buy20SolvesButton.Trigger += TriggerBuy20Solves;
			
			GUIHit buy30SolvesButton = ObjectRegister.Get<GUIHit>("store.buy30Solves");
			buy30SolvesButton.Trigger += TriggerBuy30Solves;
			
			GUIHit buy45SolvesButton = ObjectRegister.Get<GUIHit>("store.buy45Solves");
			buy45SolvesButton.Trigger += TriggerBuy45Solves;
			
			GUIHit buy50SolvesButton = ObjectRegister.Get<GUIHit>("store.buy50Solves");
			buy50SolvesButton.Trigger += TriggerBuy50Solves;

			
			GUIHit buySimple2Button = ObjectRegister.Get<GUIHit>("store.buySimple2");
			buySimple2Button.Trigger += TriggerBuySimple2;
			
			GUIHit buyMedium2Button = ObjectRegister.Get<GUIHit>("store.buyMedium2");
			buyMedium2Button.Trigger += TriggerBuyMedium2;
			
			GUIHit buyHard2Button = ObjectRegister.Get<GUIHit>("store.buyHard2");
			buyHard2Button.Trigger += TriggerBuyHard2;
			
			GUIHit buyMaster2Button = ObjectRegister.Get<GUIHit>("store.buyMaster2");
			buyMaster2Button.Trigger += TriggerBuyMaster2;
			
			GUIHit buyLostButton = ObjectRegister.Get<GUIHit>("store.buyLost");
			buyLostButton.Trigger += TriggerBuyLost;
			
			GUIHit buyEncore1Button = ObjectRegister.Get<GUIHit>("store.buyEncore1");
			buyEncore1Button.Trigger += TriggerBuyEncore1;
			
			GUIHit buyEncore2Button = ObjectRegister.Get<GUIHit>("store.buyEncore2");
			buyEncore2Button.Trigger += TriggerBuyEncore2;
		}
		
		/// <summary>
		/// Must list the same buttons and handlers as RegisterButtons. Removing a handler that was
		/// never added leaves the event unchanged.
		/// </summary>
		private static void UnregisterButtons()
		{
			GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
			backButton.Trigger -= TriggerBack;
			
			GUIHit buy5SolvesButton = ObjectRegister.Get<GUIHit>("store.buy5Solves");
			buy5SolvesButton.Trigger -= TriggerBuy5Solves;
			
			GUIHit buy15SolvesButton = ObjectRegister.Get<GUIHit>("store.buy15Solves");
			buy15SolvesButton.Trigger -= TriggerBuy15Solves;
			
			GUIHit buy20SolvesButton = ObjectRegister.Get<GUIHit>("store.buy20Solves");
			buy20SolvesButton.Trigger -= TriggerBuy20Solves;
			
			GUIHit buy30SolvesButton = ObjectRegister.Get<GUIHit>("store.buy30Solves");
			buy30SolvesButton.Trigger -= TriggerBuy30Solves;
			
			GUIHit buy45SolvesButton = ObjectRegister.Get<GUIHit>("store.buy45Solves");
			buy45SolvesButton.Trigger -= TriggerBuy45Solves;
			
			GUIHit buy50SolvesButton = ObjectRegister.Get<GUIHit>("store.buy50Solves");
			buy50SolvesButton.Trigger -= TriggerBuy50Solves;


			GUIHit buySimple2Button = ObjectRegister.Get<GUIHit>("store.buySimple2");
			buySimple2Button.Trigger -= TriggerBuySimple2;
			
			GUIHit buyMedium2Button = ObjectRegister.Get<GUIHit>("store.buyMedium2");
			buyMedium2Button.Trigger -= TriggerBuyMedium2;
			
			GUIHit buyHard2Button = ObjectRegister.Get<GUIHit>("store.buyHard2");
			buyHard2Button.Trigger -= TriggerBuyHard2;
			
			GUIHit buyMaster2Button = ObjectRegister.Get<GUIHit>("store.buyMaster2");
			buyMaster2Button.Trigger -= TriggerBuyMaster2;
			
			GUIHit buyLostButton = ObjectRegister.Get<GUIHit>("store.buyLost");
			buyLostButton.Trigger -= TriggerBuyLost;
			
			GUIHit buyEncore1Button = ObjectRegister.Get<GUIHit>("store.buyEncore1");
			buyEncore1Button.Trigger -= TriggerBuyEncore1;
			
			GUIHit buyEncore2Button = ObjectRegister.Get<GUIHit>("store.buyEncore2");
			buyEncore2Button.Trigger -= TriggerBuyEncore2;
		}

		/// <summary>
		/// Hides everything, then shows out-of-stock alone or the offers still available. It runs
		/// on activation and after each new grant.
		/// </summary>
		private static void SetupButtons()
		{
			SetHideAll(true);

			bool bought5SolvesPerDay = UserData.Bought5SolvesPerDay;
			bool bought15SolvesPerDay = UserData.Bought15SolvesPerDay;
			bool bought20SolvesPerDay = UserData.Bought20SolvesPerDay;
			bool bought30SolvesPerDay = UserData.Bought30SolvesPerDay;
			bool bought45SolvesPerDay = UserData.Bought45SolvesPerDay;
			bool bought50SolvesPerDay = UserData.Bought50SolvesPerDay;
			
			// custom rules for hiding buttons
			bool hasBought50SolvePerDay = bought30SolvesPerDay || bought45SolvesPerDay || bought50SolvesPerDay;
			// Solve offers form tiers. Owning 30, 45 or 50 counts as the top tier, and no solve
			// button is shown. Owning 15 or 20 offers only 30. Owning just 5 offers 15 and 45.
			// Owning none offers 5, 20 and 50.
			bool canBuy30SolvePerDay = !hasBought50SolvePerDay && (bought15SolvesPerDay || bought20SolvesPerDay);
			bool canBuy15SolvePerDay = !hasBought50SolvePerDay && !canBuy30SolvePerDay && bought5SolvesPerDay;
			
			// Any top-tier solve purchase plus all seven level packs counts as fully bought.
			bool allIAPsPurchased = hasBought50SolvePerDay &&
									UserData.BoughtSimple2 &&
									UserData.BoughtMedium2 &&
									UserData.BoughtHard2 &&
									UserData.BoughtMaster2 &&
									UserData.BoughtLost &&
									UserData.BoughtEncore1 &&
									UserData.BoughtEncore2;

			// Shows out-of-stock and returns early, so no offer button is re-enabled.
			if(allIAPsPurchased)
			{
				GameObject outOfStock = ObjectRegister.Get<GameObject>("store.outOfStock");
				outOfStock.SetActiveRecursively(true);
				
				return;
			}

			// Empty on purpose: top tier owned, so no solve offer is shown.
			if(hasBought50SolvePerDay)
			{
			}
			else if(canBuy30SolvePerDay)
			{
				GUIHit buy30SolvesButton = ObjectRegister.Get<GUIHit>("store.buy30Solves");
				buy30SolvesButton.gameObject.SetActiveRecursively(true);
			}
			else if(canBuy15SolvePerDay)
			{
				GUIHit buy15SolvesButton = ObjectRegister.Get<GUIHit>("store.buy15Solves");
				buy15SolvesButton.gameObject.SetActiveRecursively(true);
				
				GUIHit buy45SolvesButton = ObjectRegister.Get<GUIHit>("store.buy45Solves");
				buy45SolvesButton.gameObject.SetActiveRecursively(true);
			}
			else
			{
				GUIHit buy5SolvesButton = ObjectRegister.Get<GUIHit>("store.buy5Solves");
				buy5SolvesButton.gameObject.SetActiveRecursively(true);
				
				GUIHit buy20SolvesButton = ObjectRegister.Get<GUIHit>("store.buy20Solves");
				buy20SolvesButton.gameObject.SetActiveRecursively(true);
				
				GUIHit buy50SolvesButton = ObjectRegister.Get<GUIHit>("store.buy50Solves");
				buy50SolvesButton.gameObject.SetActiveRecursively(true);
			}
			
			// Level packs do not depend on the solve tier. Each button appears only while its pack
			// is unowned.
			if(!UserData.BoughtSimple2)
			{
				GUIHit buySimple2Button = ObjectRegister.Get<GUIHit>("store.buySimple2");
				buySimple2Button.gameObject.SetActiveRecursively(true);
			}
			
			if(!UserData.BoughtMedium2)
			{
				GUIHit buyMedium2Button = ObjectRegister.Get<GUIHit>("store.buyMedium2");
				buyMedium2Button.gameObject.SetActiveRecursively(true);
			}
			
			if(!UserData.BoughtHard2)
			{
				GUIHit buyHard2Button = ObjectRegister.Get<GUIHit>("store.buyHard2");
				buyHard2Button.gameObject.SetActiveRecursively(true);
			}
			
			if(!UserData.BoughtMaster2)
			{
				GUIHit buyMaster2Button = ObjectRegister.Get<GUIHit>("store.buyMaster2");
				buyMaster2Button.gameObject.SetActiveRecursively(true);
			}
			
			if(!UserData.BoughtLost)
			{
				GUIHit buyLostButton = ObjectRegister.Get<GUIHit>("store.buyLost");
				buyLostButton.gameObject.SetActiveRecursively(true);
			}
			
			if(!UserData.BoughtEncore1)
			{
				GUIHit buyEncore1Button = ObjectRegister.Get<GUIHit>("store.buyEncore1");
				buyEncore1Button.gameObject.SetActiveRecursively(true);
			}
			
			if(!UserData.BoughtEncore2)
			{
				GUIHit buyEncore2Button = ObjectRegister.Get<GUIHit>("store.buyEncore2");
				buyEncore2Button.gameObject.SetActiveRecursively(true);
			}
		}
		
		/// <summary>
		/// true hides the out-of-stock sign, every offer and the restore button; false shows them
		/// all. SetupButtons never shows the restore button again.
		/// </summary>
		private static void SetHideAll(bool p_value)
		{
			GameObject outOfStock = ObjectRegister.Get<GameObject>("store.outOfStock");
			outOfStock.SetActiveRecursively(!p_value);
			
			GUIHit buy5SolvesButton = ObjectRegister.Get<GUIHit>("store.buy5Solves");
			buy5SolvesButton.gameObject.SetActiveRecursively(!p_value);
			
			GUIHit buy15SolvesButton = ObjectRegister.Get<GUIHit>("store.buy15Solves");
			buy15SolvesButton.gameObject.SetActiveRecursively(!p_value);
			
			GUIHit buy20SolvesButton = ObjectRegister.Get<GUIHit>("store.buy20Solves");
			buy20SolvesButton.gameObject.SetActiveRecursively(!p_value);
			
			GUIHit buy30SolvesButton = ObjectRegister.Get<GUIHit>("store.buy30Solves");
			buy30SolvesButton.gameObject.SetActiveRecursively(!p_value);
			
			GUIHit buy45SolvesButton = ObjectRegister.Get<GUIHit>("store.buy45Solves");
			buy45SolvesButton.gameObject.SetActiveRecursively(!p_value);
			
			GUIHit buy50SolvesButton = ObjectRegister.Get<GUIHit>("store.buy50Solves");
			buy50SolvesButton.gameObject.SetActiveRecursively(!p_value);

			
			GUIHit buySimple2Button = ObjectRegister.Get<GUIHit>("store.buySimple2");
			buySimple2Button.gameObject.SetActiveRecursively(!p_value);
			
			GUIHit buyMedium2Button = ObjectRegister.Get<GUIHit>("store.buyMedium2");
			buyMedium2Button.gameObject.SetActiveRecursively(!p_value);
			
			GUIHit buyHard2Button = ObjectRegister.Get<GUIHit>("store.buyHard2");
			buyHard2Button.gameObject.SetActiveRecursively(!p_value);
			
			GUIHit buyMaster2Button = ObjectRegister.Get<GUIHit>("store.buyMaster2");
			buyMaster2Button.gameObject.SetActiveRecursively(!p_value);
			
			GUIHit buyLostButton = ObjectRegister.Get<GUIHit>("store.buyLost");
			buyLostButton.gameObject.SetActiveRecursively(!p_value);
			
			GUIHit buyEncore1Button = ObjectRegister.Get<GUIHit>("store.buyEncore1");
			buyEncore1Button.gameObject.SetActiveRecursively(!p_value);
			
			GUIHit buyEncore2Button = ObjectRegister.Get<GUIHit>("store.buyEncore2");
			buyEncore2Button.gameObject.SetActiveRecursively(!p_value);
			
			GUIHit restoreButton = ObjectRegister.Get<GUIHit>("store.restore");
			restoreButton.gameObject.SetActiveRecursively(!p_value);
		}
		
		/// <summary>
		/// Returns true only for a known product ID whose flag was not already set. Unknown or
		/// already-owned IDs return false and change no state apart from RemovedAds.
		/// </summary>
		private static bool PurchaseSuccess(string p_purchase)
		{			
			bool retVal = false;

			bool solvesPurchased = false;

			string message = string.Empty;

			// Set before any ID is matched, so every call turns ads off, even one for an unknown
			// or already-owned product.
			UserData.RemovedAds = true;

			// solves purchase
			if(p_purchase == extra5Solves &&
			   !UserData.Bought5SolvesPerDay)
			{
				UserData.Bought5SolvesPerDay = true;
				solvesPurchased = true;
				retVal = true;
				message = "extra 5 solves!";
			}

			if(p_purchase == extra15Solves &&
			   !UserData.Bought15SolvesPerDay)
			{
				UserData.Bought15SolvesPerDay = true;
				solvesPurchased = true;
				retVal = true;
				message = "extra 15 solves!";
			}

			if(p_purchase == extra20Solves &&
			   !UserData.Bought20SolvesPerDay)
			{
				UserData.Bought20SolvesPerDay = true;
				solvesPurchased = true;
				retVal = true;
				message = "extra 20 solves!";
			}

			if(p_purchase == extra30Solves &&
			   !UserData.Bought30SolvesPerDay)
			{
				UserData.Bought30SolvesPerDay = true;
				solvesPurchased = true;
				retVal = true;
				message = "extra 30 solves!";
			}
			
			if(p_purchase == extra45Solves &&
			   !UserData.Bought45SolvesPerDay)
			{
				UserData.Bought45SolvesPerDay = true;
				solvesPurchased = true;
				retVal = true;
				message = "extra 45 solves!";
			}
			
			if(p_purchase == extra50Solves &&
			   !UserData.Bought50SolvesPerDay)
			{
				UserData.Bought50SolvesPerDay = true;
				solvesPurchased = true;
				retVal = true;
				message = "extra 50 solves!";
			}


			// level packs purchase
			if(p_purchase == simple2LevelPack &&
			   !UserData.BoughtSimple2)
			{
				UserData.BoughtSimple2 = true;
				retVal = true;
				message = "simple 2 level pack!";
			}

			if(p_purchase == medium2LevelPack &&
			   !UserData.BoughtMedium2)
			{
				UserData.BoughtMedium2 = true;
				retVal = true;
				message = "medium 2 level pack!";
			}

			if(p_purchase == hard2LevelPack &&
			   !UserData.BoughtHard2)
			{
				UserData.BoughtHard2 = true;
				retVal = true;
				message = "hard 2 level pack!";
			}

			if(p_purchase == master2LevelPack &&
			   !UserData.BoughtMaster2)
			{
				UserData.BoughtMaster2 = true;
				retVal = true;
				message = "master 2 level pack!";
			}

			if(p_purchase == lostLevelPack &&
			   !UserData.BoughtLost)
			{
				UserData.BoughtLost = true;
				retVal = true;
				message = "lost level pack!";
			}

			if(p_purchase == encore1LevelPack &&
			   !UserData.BoughtEncore1)
			{
				UserData.BoughtEncore1 = true;
				retVal = true;
				message = "encore 1 level pack!";
			}

			if(p_purchase == encore2LevelPack &&
			   !UserData.BoughtEncore2)
			{
				UserData.BoughtEncore2 = true;
				retVal = true;
				message = "encore 2 level pack!";
			}

			if(solvesPurchased)
			{
				// Solves is reset to GetSolvesPerDay after the new flag is set, so the new
				// allowance applies right away.
				UserData.Solves = UserData.GetSolvesPerDay();
			}

			// Only a new grant plays the sound, rebuilds the buttons and refreshes screens. During
			// a restore, QueryInventorySucceeded then replaces the status text.
			if(retVal)
			{
				SetStatus("purchase successful - " + message);

				SwatchesGame.PlaySuccessSound();
				
				SetupButtons();
				
				ScreenLocator.RefreshAll();
			}

			return retVal;
		}

		/// <summary>
		/// Safe to call repeatedly: each handler is removed before it is added, and GoogleIAB.init
		/// runs only on the first call.
		/// </summary>
		public static void Initialize()
		{			
			GoogleIABManager.billingSupportedEvent -= SetCanMakePayments;
			GoogleIABManager.billingSupportedEvent += SetCanMakePayments;

			GoogleIABManager.billingNotSupportedEvent -= SetCantMakePayments;
			GoogleIABManager.billingNotSupportedEvent += SetCantMakePayments;

			// Purchase and inventory handlers are attached before init, so callbacks that follow
			// initialization have a listener.
			SetupStore();

			if(!s_initialized)
			{
				GoogleIAB.init("YOUR_GOOGLE_PLAY_LICENSE_KEY");
			}

			s_initialized = true;
		}

		/// <summary>
		/// Reads false until an inventory query has succeeded, even if billing is reported as
		/// supported.
		/// </summary>
		private static bool CanMakePayments
		{
			get
			{
				if(!s_inventoryReceived)
				{
					return false;
				}

				return s_canMakePayments;

			}
			set
			{
				s_canMakePayments = value;
			}
		}

		/// <summary>
		/// The status reads "ready for purchase" here, but CanMakePayments stays false until the
		/// inventory query started below succeeds.
		/// </summary>
		private static void SetCanMakePayments()
		{
			CanMakePayments = true;

			SetStatus("ready for purchase");

			QueryInventory();
		}

		/// <summary>
		/// Clears the flag so buy buttons stop sending requests, and shows the reason the billing
		/// callback gave.
		/// </summary>
		private static void SetCantMakePayments(string p_reason)
		{
			CanMakePayments = false;

			SetStatus("error - " + p_reason);
		}

		private static void QueryInventory()
		{
			// Cleared before querying, so CanMakePayments reports false until this query succeeds.
			s_inventoryReceived = false;

			GoogleIAB.queryInventory(allProducts);
		}

		/// <summary>
		/// Attaches the billing result handlers and sets the status from CanMakePayments. Before
		/// any inventory success it shows "unable to connect to store".
		/// </summary>
		private static void SetupStore()
		{
			GoogleIABManager.queryInventorySucceededEvent -= QueryInventorySucceeded;
			GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceeded;

			GoogleIABManager.queryInventoryFailedEvent -= QueryInventoryFailed;
			GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailed;

			GoogleIABManager.purchaseSucceededEvent -= PurchaseSuccess;
			GoogleIABManager.purchaseSucceededEvent += PurchaseSuccess;
			
			GoogleIABManager.purchaseFailedEvent -= PurchaseFailed;
			GoogleIABManager.purchaseFailedEvent += PurchaseFailed;

			if(CanMakePayments)
			{
				SetStatus("ready for purchase");
			}
			else
			{
				SetStatus("unable to connect to store");
			}
		}

		/// <summary>
		/// Matches the GooglePurchase delegate of purchaseSucceededEvent. It grants the product by
		/// ID, then clears the pending flag so Update re-enables input.
		/// </summary>
		private static void PurchaseSuccess(GooglePurchase p_purchase)
		{
			PurchaseSuccess(p_purchase.productId);

			s_purchaseTriggered = false;
		}

		/// <summary>
		/// Clears the pending flag so Update re-enables the GUI buttons after a failed or cancelled
		/// purchase.
		/// </summary>
		private static void PurchaseFailed(string p_productID)
		{
			SetStatus("purchase failed");

			s_purchaseTriggered = false;
		}

		/// <summary>
		/// Replays every owned purchase through PurchaseSuccess(string), so items bought earlier or
		/// on another install are granted again.
		/// </summary>
		private static void QueryInventorySucceeded(List<GooglePurchase> p_purchases, List<GoogleSkuInfo> p_skus)
		{
			s_inventoryReceived = true;

			bool newPurchase = false;

			foreach(GooglePurchase googlePurchase in p_purchases)
			{
				// Called before the OR below, so short-circuiting never skips granting a later
				// purchase once newPurchase is true.
				bool purchased = PurchaseSuccess(googlePurchase.productId);

				newPurchase = newPurchase || purchased;
			}

			// Example: two owned packs, one already flagged locally, give results false then true.
			// newPurchase ends true, so the status reads restore successful.
			if(newPurchase)
			{
				SetStatus("restore successful");

				SwatchesGame.UpdateCameraHeight(true);
			}
			else
			{
				SetStatus("ready for purchase");
			}
		}

		/// <summary>
		/// Writes the field directly, and s_inventoryReceived stays false, so CanMakePayments reads
		/// false until a later query succeeds.
		/// </summary>
		private static void QueryInventoryFailed(string p_reason)
		{
			s_purchaseTriggered = false;

			s_canMakePayments = false;

			SetStatus("error - " + p_reason);
		}

		/// <summary>
		/// Reads the raw field rather than CanMakePayments, so billing support alone allows the
		/// request. When it is false, it returns without sound.
		/// </summary>
		private static void TriggerBuy5Solves()
		{
			if(!s_canMakePayments)
			{
				return;
			}
			
			// Set before the request so the next Update blocks other buttons until a callback
			// clears it.
			s_purchaseTriggered = true;
			
			GoogleIAB.purchaseProduct(extra5Solves);
		}
		
		private static void TriggerBuy15Solves()
		{
			if(!s_canMakePayments)
			{
				return;
			}
			
			s_purchaseTriggered = true;
			
			GoogleIAB.purchaseProduct(extra15Solves);
		}
		
		private static void TriggerBuy20Solves()
		{
			if(!s_canMakePayments)
			{
				return;
			}
			
			s_purchaseTriggered = true;
			
			GoogleIAB.purchaseProduct(extra20Solves);
		}
		
		private static void TriggerBuy30Solves()
		{
			if(!s_canMakePayments)
			{
				return;
			}
			
			s_purchaseTriggered = true;
			
			GoogleIAB.purchaseProduct(extra30Solves);
		}
		
		private static void TriggerBuy45Solves()
		{
			if(!s_canMakePayments)
			{
				return;
			}
			
			s_purchaseTriggered = true;
			
			GoogleIAB.purchaseProduct(extra45Solves);
		}
		
		private static void TriggerBuy50Solves()
		{
			if(!s_canMakePayments)
			{
				return;
			}
			
			s_purchaseTriggered = true;
			
			GoogleIAB.purchaseProduct(extra50Solves);
		}
		
		
		
		/// <summary>
		/// Level pack triggers differ from the solve triggers only in playing the failed sound when
		/// payments are unavailable.
		/// </summary>
		private static void TriggerBuySimple2()
		{
			if(!s_canMakePayments)
			{
				SwatchesGame.PlayFailedSound();

				return;
			}

			s_purchaseTriggered = true;
			
			// The result arrives through purchaseSucceededEvent or purchaseFailedEvent, both
			// handled in this class.
			GoogleIAB.purchaseProduct(simple2LevelPack);
		}

		private static void TriggerBuyMedium2()
		{
			if(!s_canMakePayments)
			{
				SwatchesGame.PlayFailedSound();
				
				return;
			}

			s_purchaseTriggered = true;
			
			GoogleIAB.purchaseProduct(medium2LevelPack);
		}
		
		private static void TriggerBuyHard2()
		{
			if(!s_canMakePayments)
			{
				SwatchesGame.PlayFailedSound();
				
				return;
			}

			s_purchaseTriggered = true;
			
			GoogleIAB.purchaseProduct(hard2LevelPack);
		}
		
		private static void TriggerBuyMaster2()
		{
			if(!s_canMakePayments)
			{
				SwatchesGame.PlayFailedSound();
				
				return;
			}

			s_purchaseTriggered = true;
			
			GoogleIAB.purchaseProduct(master2LevelPack);
		}
		
		private static void TriggerBuyLost()
		{
			if(!s_canMakePayments)
			{
				SwatchesGame.PlayFailedSound();
				
				return;
			}

			s_purchaseTriggered = true;
			
			GoogleIAB.purchaseProduct(lostLevelPack);
		}
		
		private static void TriggerBuyEncore1()
		{
			if(!s_canMakePayments)
			{
				SwatchesGame.PlayFailedSound();
				
				return;
			}

			s_purchaseTriggered = true;
			
			GoogleIAB.purchaseProduct(encore1LevelPack);
		}
		
		private static void TriggerBuyEncore2()
		{
			if(!s_canMakePayments)
			{
				SwatchesGame.PlayFailedSound();
				
				return;
			}

			s_purchaseTriggered = true;
			
			GoogleIAB.purchaseProduct(encore2LevelPack);
		}
		
		private static void TriggerRestore()
		{
		}
	}
}
