/*
 * Unity component that owns the shop configuration and the in-app purchase flow. ReloadConfig
 * parses Stores.xml, applies StoresOverride.xml when present, computes each weapon item's maximum
 * stats from its full upgrade tree, refreshes item states and raises onConfigReload. Lookup
 * helpers search the loaded item list and groups by id, product id, weapon, consumable, level or
 * sale state. Awake loads the config and attaches the purchase-plugin and weapon-equipped
 * handlers, and OnDestroy detaches the same set. Purchase receipts deliver the matching IAP item
 * and confirm the receipt, and store-item queries fill a dictionary keyed by SKU.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenmetor;
using Zenmetor.Plugins.AInAppPurchase;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ShopData : MonoBehaviour {
	public const float maxWeaponAccuracy = 3.3f; // maximum accuracy value of single stat

	public event Action onIAPsValidationUpdated;
	public event Action onConfigReload;

	/// <summary>
	/// Read by TryReload, which reloads the config once and clears the flag.
	/// </summary>
	public bool reloadRecommended;

	/// <summary>
	/// Holds the highest stats per weapon type. It is filled by RecalculateSummaryParameters and
	/// never cleared here, so on reload the values can only rise.
	/// </summary>
	public Dictionary<WeaponData.Type, WeaponShopStats> maxShopWeaponStatsByType = new Dictionary<WeaponData.Type, WeaponShopStats>();

	public ShopConfig shopConfig { get; private set; }
	/// <summary>
	/// Replaced on every store-items response, so callers holding the old instance keep stale data.
	/// </summary>
	Dictionary<string, ItemDescription> _itemsRecieved = new Dictionary<string, ItemDescription>();

	/// <summary>
	/// The purchased IAP item while a receipt is handled; HandleReceiptReceived and the failed and
	/// cancelled handlers reset it to null.
	/// </summary>
	private IAPShopItem _item;

	/// <summary>
	/// If ReloadConfig throws, the flag stays set and the next call tries again.
	/// </summary>
	public void TryReload() {
		if ( reloadRecommended ) {
			ReloadConfig();
			reloadRecommended = false;
		}
	}

	/// <summary>
	/// The config is loaded before any handler is attached, so the first weapon-equipped refresh
	/// already has shopConfig.
	/// </summary>
	void Awake() {
		ReloadConfig();
		Singleton.playerInfo.weapons.onWeaponEquipped += OnWeaponEquipped;

		AInAppPurchase.PurchasePending += HandlePurchasePending;
		AInAppPurchase.ReceiptReceived += HandleReceiptReceived;
		AInAppPurchase.PurchaseFailed += HandlePurchaseFailed;
		AInAppPurchase.PurchaseCancelled += HandlePurchaseCancelled;

		AInAppPurchase.StoreItemsReceived += HandleStoreItemsReceived;
	}

	void Start() {
	}

	void OnDestroy() {
		AInAppPurchase.PurchasePending -= HandlePurchasePending;
		AInAppPurchase.ReceiptReceived -= HandleReceiptReceived;
		AInAppPurchase.PurchaseFailed -= HandlePurchaseFailed;
		AInAppPurchase.PurchaseCancelled -= HandlePurchaseCancelled;

		AInAppPurchase.StoreItemsReceived -= HandleStoreItemsReceived;

		Singleton.playerInfo.weapons.onWeaponEquipped -= OnWeaponEquipped;
	}

	public void ValidateIAPs() {
		// Sends the product id of every IAP item for validation.
		IAP.ValidateProducts( shopConfig.items.OfType<IAPShopItem>().Select( item => item.productId ).ToArray() );
	}

	/// <summary>
	/// Items are refreshed before processing starts and before listeners are told, so listeners see
	/// updated IAP states.
	/// </summary>
	void OnProductsValidated( bool changed ) {
		RefreshIAPs();
		IAP.StartProcessing();
		if ( onIAPsValidationUpdated != null )
			onIAPsValidationUpdated();
	}

	void RefreshIAPs() {
		foreach ( var iapShopItem in shopConfig.items.OfType<IAPShopItem>() ) {
			iapShopItem.RefreshState();
		}
	}

	void OnTransactionRestored( string productId, string transactionId, string receipt ) {
	}

	/// <summary>
	/// An unknown product id returns early, so its transaction is not finalized. Otherwise the item
	/// is delivered, the transaction is finalized, the purchase counter goes up and the player is
	/// saved, all before the tracking calls. Those calls send the price times 100 as an integer,
	/// for example 2.5 becomes 250.
	/// </summary>
	void OnTransactionCompleted( string productId, string transactionId, string receipt ) {
		var iapShopItem = GetIAPShopItemByProductId( productId );

		if ( iapShopItem == null ) {
			return;
		}

		iapShopItem.Deliver();
		IAP.FinalizeTransaction( productId );
		Singleton.playerInfo.statistics.globalStatistics.iapsPurchased++;
		Singleton.playerInfo.Save();

		Zenmetor.MobileAppTracking.MobileAppTracking.TrackSuccessfulPurchase( productId, transactionId, receipt );
		Nanigans.TrackPurchase( productId, ( uint ) ( iapShopItem.defaultPrice * 100 ) );
		GameAnalytics.LogIAPPurchaseSucceed( productId, ( int ) ( iapShopItem.defaultPrice * 100 ), transactionId, productId, iapShopItem.currency );

		Zenmetor.Kontagent.Kontagent.RevenueTracking( ( int ) ( iapShopItem.defaultPrice * 100 ) );
		AStats.Nanigans.TrackRevenue( productId, iapShopItem.defaultPrice );
	}

	void OnWeaponEquipped( string weapon ) {
		RefreshWeapons();
	}

	void RefreshWeapons() {
		foreach ( var wsi in shopConfig.items.OfType<WeaponShopItem>() ) {
			wsi.RefreshState();
		}
	}

	void RefreshAll() {
		foreach ( var shopItem in shopConfig.items ) {
			if ( shopItem is BaseShopItem ) {
				( shopItem as BaseShopItem ).RefreshState();
			}
		}
	}

	/// <summary>
	/// Old items are marked obsolete before the config is replaced; on the first load there is no
	/// config and nothing is done.
	/// </summary>
	void MarkAllItemsObsolete() {
		if ( shopConfig == null ) {
			return;
		}

		foreach ( var shopItem in shopConfig.items ) {
			if ( shopItem is BaseShopItem ) {
				( shopItem as BaseShopItem ).MarkObsolete();
			}
		}
	}

	/// <summary>
	/// Order matters: old items are marked obsolete, then the base file is loaded, then the
	/// override is applied. The override needs non-null bytes and at least one entry; otherwise the
	/// base config is kept. Summary parameters are computed before items refresh, and listeners are
	/// notified last.
	/// </summary>
	public void ReloadConfig() {
		MarkAllItemsObsolete();

		using( var inStream = new MemoryStream( Util.LoadConfigFile( "Stores.xml" ) ) ) {
			shopConfig = ShopConfig.Load( inStream );
		}

		byte[] overrideBytes = Util.LoadConfigFile( "StoresOverride.xml" );
		if ( overrideBytes != null ) {
			using( var inStream = new MemoryStream( overrideBytes, false ) ) {
				ShopOverride shopOverride = ShopOverride.Load( inStream );
				if ( shopOverride.overrides.Count > 0 ) {
					shopConfig = shopConfig.Override( shopOverride );
				}
			}
		}

		CheckData();

		RecalculateSummaryParameters();
		RefreshAll();

		if ( onConfigReload != null ) {
			onConfigReload();
		}
	}

	/// <summary>
	/// A group counts as empty when none of its referenced items is readyToShow; a group with no
	/// references is empty.
	/// </summary>
	public bool IsShopGroupEmpty( ShopConfigGroup group ) {
		foreach ( ShopConfigGroup.Reference reference in group.itemRefs ) {
			if ( reference.item.readyToShow )
				return false;
		}
		return true;
	}

	/// <summary>
	/// Returns the first item whose id matches, or null.
	/// </summary>
	public ShopConfigItem GetShopItem( string shopItemId ) {
		return shopConfig.items.Find(
			shopItem => {
				if ( shopItem.id == shopItemId )
					return true;

				return false;
			}
		);
	}

	/// <summary>
	/// Returns an empty string, not null, when no weapon item has that id.
	/// </summary>
	public string GetShopWeaponWeapon( string id ) {
		WeaponShopItem wsi = shopConfig.items.OfType<WeaponShopItem>().FirstOrDefault( i => i.id == id );
		return wsi != null ? wsi.weapon : string.Empty;
	}

	public IAPShopItem GetIAPShopItemByProductId( string productId ) {
		ShopConfigItem item = shopConfig.items.Find(
			shopItem => 
				shopItem is IAPShopItem && ( shopItem as IAPShopItem ).productId == productId );

		return item != null ? item as IAPShopItem : null;
	}

	// returns WeaponShopItem by weapon name
	public WeaponShopItem GetWeaponShopItemByWeapon( string weapon ) {
		return shopConfig.items.Find( item => item is WeaponShopItem && ( item as WeaponShopItem ).weapon == weapon ) as WeaponShopItem;
	}

	// returns ConsumableShopItem by consumable name
	public ConsumableShopItem GetConsumableShopItemByConsumable( string consumable ) {
		return shopConfig.items.Find( item => item is ConsumableShopItem && ( item as ConsumableShopItem ).consumable == consumable ) as ConsumableShopItem;
	}

	/// <summary>
	/// Returns the first group, in config order, that references any weapon of the given type.
	/// </summary>
	public ShopConfigGroup GetShopGroupOfWeaponsWithTheSameType( WeaponData.Type type ) {
		foreach ( var group in shopConfig.groups ) {
			foreach ( var reference in group.itemRefs ) {
				if ( reference.item is WeaponShopItem && ( reference.item as WeaponShopItem ).GetWeaponData().type == type ) {
					return group;
				}
			}
		}

		return null;
	}

	// returns the list of shop items unlocked on specified level
	public List<ShopConfigItem> GetItemsUnlockedOnLevel( int level ) {
		return shopConfig.items.FindAll(
			shopItem => 
				shopItem is CommonShopItem && ( shopItem as CommonShopItem ).unlockLevel == level && ( shopItem as CommonShopItem ).unlockLevel != null
		);
	}

	/// <summary>
	/// Matches by item id against rawItemRefs, unlike the other group searches, which use itemRefs.
	/// </summary>
	public ShopConfigGroup FindGroupWithItem( ShopConfigItem item ) {
		foreach ( var group in shopConfig.groups ) {
			if ( group.rawItemRefs.Find( obj => obj.itemId == item.id ) != null ) {
				return group;
			}
		}

		return null;
	}

	/// <summary>
	/// Walks items through their groups, so an item referenced by two groups is added twice.
	/// </summary>
	public List<CommonShopItem> GetItemsWithSale() {
		var result = new List<CommonShopItem>();
		foreach ( var g in shopConfig.groups ) {
			foreach ( var r in g.itemRefs ) {
				var cs = r.item as CommonShopItem;
				if ( cs != null && cs.readyToShow && cs.IsOnSale() && cs.isSaleWithTimer ) {
					result.Add( cs );
				}
			}
		}
		return result;
	}

	void CheckData() {
	}

	// returns CommonShopItem which should be notified about
	public CommonShopItem GetNewAvailableItemToNotify() {
		int level = Singleton.playerInfo.stats.level;
		foreach ( var shopItem in shopConfig.items ) {
			var commonShopItem = shopItem as CommonShopItem;
			if ( commonShopItem == null )
				continue;

			if ( commonShopItem.readyToShow && commonShopItem.notifyWhenAvailable && commonShopItem.minLevel == level && commonShopItem.minLevel != null )
				return commonShopItem;
		}
		return null;
	}

	public class WeaponShopStats {
		public float damage;
		public int accuracy;
		public float rateOfFire;
		public float overheatTime;
		public int power;
	}

	// calculates accumulated parameters (damage, accuracy, speed, ect.) using data from shop and otemplates
	void RecalculateSummaryParameters() {
		// reset BreakThrough upgrades counter
		Singleton.data.weaponsBTNodesCount = 0;

		foreach ( var shopItem in shopConfig.items ) {
			var weaponShopItem = shopItem as WeaponShopItem;
			if ( weaponShopItem == null )
				continue;
			
			var weaponData = weaponShopItem.GetWeaponData();
			var tree = Singleton.data.upgradeTrees[ weaponShopItem.GetUpgradeTreeId() ];

			var sum = new UpgradeTreeData.WeaponNodeData();
			foreach ( var node in tree.GetAllNodes() ) {
				sum.Sum( node );
				if ( node.GetUpgradeType() == UpgradeTreeData.UpgradeType.BreakThrough ) {
					++Singleton.data.weaponsBTNodesCount;
				}
			}

			weaponShopItem.damageMax = WeaponShopItem.GetDamage(
				weaponData.damageToHumansBase + sum.damageToHumansAdd,
				weaponData.damageToRobotsBase + sum.damageToRobotsAdd,
				weaponData.damageToCoversBase + sum.damageToCoversAdd,
				weaponShopItem.magicDamageCoeff
			);

			weaponShopItem.accuracyMax = WeaponShopItem.GetAccuracy( weaponData.accuracyBase + sum.accuracyAdd );
			weaponShopItem.rateOfFireMax = WeaponShopItem.GetRateOfFire( weaponData.rateOfFireBase + sum.rateOfFireAdd );
			weaponShopItem.overheatTimeMax = WeaponShopItem.GetOverheatTime( weaponData.heatPerShotBase + sum.heatPerShotAdd, weaponData.rateOfFireBase + sum.rateOfFireAdd, weaponData.heatReduceSpeedUsualBase + sum.heatReduceSpeedAdd );
			weaponShopItem.powerMax = weaponData.powerBase + sum.powerAdd;

			var type = weaponData.type;
			WeaponShopStats weaponStats;
			if ( !maxShopWeaponStatsByType.TryGetValue( type, out weaponStats ) ) {
				weaponStats = new WeaponShopStats();
				maxShopWeaponStatsByType[ type ] = weaponStats;
			}

			weaponStats.damage = Mathf.Max( weaponStats.damage, weaponShopItem.damageMax );
			weaponStats.accuracy = Mathf.Max( weaponStats.accuracy, weaponShopItem.accuracyMax );
			weaponStats.rateOfFire = Mathf.Max( weaponStats.rateOfFire, weaponShopItem.rateOfFireMax );
			weaponStats.overheatTime = 3;
			weaponStats.power = Mathf.Max( weaponStats.power, weaponShopItem.powerMax );
		}
	}

	void HandlePurchasePending( object sender, PurchasePendingEventArgs e ) {
		if ( e.ResponseOrigin == ResponseOrigin.Manual ) {
		}
	}

	/// <summary>
	/// Handles inventory items by the Inventory bit flag; the receipt is confirmed even when no
	/// item matches the SKU, and revenue is tracked only when one does. A subscription receipt's
	/// data is wrapped in a JSON object with a nonce and an orders field and passed on with the
	/// user id. Any other type is logged and not confirmed. _item is cleared on every path.
	/// </summary>
	void HandleReceiptReceived( object sender, ReceiptReceivedEventArgs e ) {
		Receipt receipt = e.Receipt;
		string sku = receipt.SKU;
		ItemType type = receipt.Type;

		if ( ( type & ItemType.Inventory ) == ItemType.Inventory ) {
			if ( _item != null ) {
				_item.Deliver();
			} else {
				_item = shopConfig.items.Find( shopItem => shopItem.GetType() == typeof( IAPShopItem ) && ( shopItem as IAPShopItem ).productId.ToLower().Equals( sku ) ) as IAPShopItem;
				Debug.Log( "HANDLE ASYNC: " + sku + ": " + receipt.DeveloperPayload );

				if ( _item != null ) {
					_item.Deliver();
				} else {
					Debug.Log( "item not found?? : " + sku );
				}
			}
			receipt.Confirm();

			if ( _item != null ) {
				Zenmetor.Kontagent.Kontagent.RevenueTracking( ( int ) ( _item.defaultPrice * 100 ) );
				AStats.Nanigans.TrackRevenue( _item.productId, _item.defaultPrice );
			}

		} else if ( type == ItemType.Subscription ) {
			string json = string.Format( "{{\"nonce\":-100, \"orders\":{0}}}", receipt.Data );
			GWallet.Subscribe( json, AInAppPurchase.UserID );
			receipt.Confirm();
		} else {
			string msg = string.Format( "Unexpected item type (sku={0}, type={1})", sku, receipt.Type );
			Debug.LogError( msg );
		}
		
		_item = null;
	}

	/// <summary>
	/// Queried responses return before _item is cleared.
	/// </summary>
	void HandlePurchaseFailed( object sender, ReceiptReceivedEventArgs e ) {
		if ( e.IsQueried ) {
			return;
		}

		bool showMessage = AJavaTools.Properties.GetBuildType() != "amazon";

		if ( showMessage ) {
		}
		
		_item = null;
	}

	void HandlePurchaseCancelled( object sender, ReceiptReceivedEventArgs e ) {
		if ( e.IsQueried ) {
			return;
		}

		bool showMessage = AJavaTools.Properties.GetBuildType() != "amazon";

		if ( showMessage ) {
		}
		
		_item = null;
	}

	public Dictionary<string, ItemDescription> ItemsRecieved
	{
		get { return _itemsRecieved; }
	}

	/// <summary>
	/// Requests store descriptions for every IAP item's product id; the answer arrives in
	/// HandleStoreItemsReceived.
	/// </summary>
	public void QueryStoreItems() {
		AInAppPurchase.QueryStoreItems(
			shopConfig.items.FindAll( e => e is IAPShopItem )
			                .Select( e => ( e as IAPShopItem ).productId ).ToList()
		);
	}

	/// <summary>
	/// A non-successful response leaves an empty dictionary. Dictionary.Add throws if the response
	/// repeats a SKU.
	/// </summary>
	void HandleStoreItemsReceived( object sender, StoreItemsReceivedEventArgs e ) {
		_itemsRecieved = new Dictionary<string, ItemDescription>();

		if ( e.Status == ResponseStatus.Successful ) {
			IList<ItemDescription> items = e.Items;
			foreach ( ItemDescription item in items )
				_itemsRecieved.Add( item.SKU, item );
		}
	}
}
