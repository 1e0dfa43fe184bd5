/*
 * Connects the game to Android in-app billing through the GoogleIAB plugin and keeps purchase
 * flags, coins, selected character and weapon, and level progress in PlayerPrefs. Initialize
 * subscribes the billing callbacks once and calls RequestProductData, which starts GoogleIAB.
 * Billing support then triggers an inventory query with the lower-cased identifiers. The inventory
 * result sets a flag for each owned product, builds the product list under the mixed-case ids and
 * hands it to ProductListRecieved, which broadcasts it. Purchases from PurchaseInAppProduct, and
 * store failures with code 7, end in FinishSuccessfulTransaction, which persists the flag and
 * broadcasts PRODUCT_PURCHASED.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using valdetix;
using valdetix.Sys;
using UI;

namespace Common
{
    /// <summary>
    /// Runs as a singleton; every callback below touches the same product list, in-progress flags
    /// and PlayerPrefs keys, so there is one billing state per game.
    /// </summary>
    public class AppStoreKit : Singleton<AppStoreKit>
    {
        /// <summary>
        /// Passed to GoogleIAB.init on every product request, not only the first.
        /// </summary>
        private const string ANDROID_PUBLIC_KEY   = "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";
		
		/// <summary>
		/// Broadcast through MessengerGlobal with the new product list as payload; listeners
		/// subscribe by this exact string.
		/// </summary>
		public const string APPSTOREKIT_MESSAGE_PRODUCT_LIST_RECIEVED = "APPSTOREKIT_MESSAGE_PRODUCT_LIST_RECIEVED";
		/// <summary>
		/// Broadcast with an int payload of -1 once a restore has finished.
		/// </summary>
		public const string APPSTOREKIT_MESSAGE_RESTORE_FINISHED      = "APPSTOREKIT_MESSAGE_RESTORE_FINISHED";
        /// <summary>
        /// Finishing this product also writes the eight single-playground flags, and
        /// IsPlaygroundProduct counts it as a playground.
        /// </summary>
        public const string ALL_PLAYGROUNDS_PRODUCT_ID				  = "Playground_AllPlayground";
        /// <summary>
        /// Key prefixes: a player id, level number or product id is appended, e.g. ACTUAL_WEAPON +
        /// 2 gives "ACTUAL_WEAPON_2" and IN_APP_PRODUCT + "Weapon_Axe_0" gives
        /// "IN_APP_PRODUCT_Weapon_Axe_0".
        /// </summary>
        public const string ACTUAL_WEAPON                 			  = "ACTUAL_WEAPON_";
        public const string ACTUAL_CHARACTER              			  = "ACTUAL_CHARACTER_";
        public const string COINS                         			  = "COINS";
        public const string IN_APP_PRODUCT                			  = "IN_APP_PRODUCT_";
        public const string FINISHED_LEVEL				  			  = "FINISHED_LEVEL_";
        /// <summary>
        /// Written only once, on the first playground purchase, because FinishSuccessfulTransaction
        /// checks HasKey before setting it.
        /// </summary>
        public const string SOME_PLAYGROUND_PURCHASED   			  = "SOME_PLAYGROUND_PURCHASED";
        
        /// <summary>
        /// Null until the first inventory result; each later result replaces the whole list.
        /// </summary>
        private List<StoreKitProduct> 		  _products;			//da se produkty.
        private bool						  _initialized = false; //Da se inicializuje len raz.
        
        /// <summary>
        /// Set when a request starts and cleared by ProductListRecieved, ProductListRequestFailed
        /// or any of the three billing result handlers, so overlapping requests are dropped.
        /// </summary>
        private bool					      _requestProductDataInProgress = false;
        /// <summary>
        /// PurchaseFailedEvent reports this id because its callback only gets a message and a code;
        /// it is reset to empty after each failure callback.
        /// </summary>
        private string			              _productInPurchaseProgress    = string.Empty;
        /// <summary>
        /// Frames left before an automatic retry; zero means no retry is pending.
        /// </summary>
        private int							  _resendProductRequestCounter  = 0;

        /// <summary>
        /// Mixed-case ids used as PlayerPrefs keys and product ids in game code; they are
        /// lower-cased before reaching the store. A new id also needs a case in
        /// ConvertFromAndroidToIOSIdentifier, or the store's answer maps to the UNDEFINED string.
        /// </summary>
        private string[]                      _productIdentifiers =  { "Playground_GreenIsland_3", "Playground_GreenIsland_4", "Playground_FrozenLake_2", "Playground_FrozenLake_3",  "Playground_FrozenLake_4", 
        													           "Playground_Volcano_2",      "Playground_Volcano_3",      "Playground_Volcano_4",      "Playground_AllPlayground",
        													   	       "Character_Dracula",         "Character_Diver"   ,        "Character_Lulu",            "Character_George",        
        													           "Character_Wizard",          "Character_Hero" ,           "Character_Ashley",          "Weapon_Axe_0",          
        													   	       "Weapon_Axe_1",              "Weapon_Axe_2",              "Weapon_Axe_3",              "Weapon_Axe_4",          
        													   	       "Weapon_Baseball",           "Weapon_RocketTennis",       "Weapon_Sword_1",            "Weapon_Sword_2",          
        													   	       "Weapon_Sword_3"
        													   	      };
        ///
        /// PRODUCTS
        ///
        public List<StoreKitProduct> Products { get { return _products; } }
        
        ///
        ///  RESTORE PURCHASES
        ///
        public bool RestorePurchasesInProgress { get; private set; }

        ///
        /// PRODUCT LIST - Request Data
        ///
        public bool RequestProductsInProgress
        {
            get
            {
                return _requestProductDataInProgress;
            }
        }
        
        /// <summary>
        /// Null before any billing callback, empty after a successful inventory, otherwise the
        /// message from the last failure callback.
        /// </summary>
        public string ProductListRequestFailedMsg { get; private set; }
        
        ///
        ///  INITIALIZE
        ///
        public void Initialize()
        {
            // An early return keeps the event handlers from being subscribed twice, which would
            // run every handler twice per billing event.
            if (_initialized == true)
                return ;
            
            //===============================================================================================
            //						 RESTORE PURCHASES
            //===============================================================================================
            RestorePurchasesInProgress = false;
            
            GoogleIABManager.billingSupportedEvent          += BillingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent       += BillingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent   += QueryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent      += QueryInventoryFailedEvent;
	
            GoogleIABManager.purchaseSucceededEvent         += PurchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent            += PurchaseFailedEvent;


            Debug.Log ("============ INITIALIZE APP STORE KIT ================");
			// Forced, so the request runs even if a product list is already cached.
			RequestProductData( true );
            _initialized = true;
        }

        public void RestorePurchases()
        {
        }

        ///
        /// PRODUCTS
        ///
        public void RequestProductData(bool forced)
        {
            // Requests made while one is running are ignored, not queued.
            if ( _requestProductDataInProgress == true )
                return ;
            
            // Without forcing, a non-empty cached list is kept and the store is not contacted.
            if ( _products != null && _products.Count > 0 && forced == false )
                return ;	//Uz mame data a ani nevynucujeme request, tak zajtra!


            Debug.Log ("============ APPSTOREKIT - REQUEST PRODUCT DATA CALLED ================"); 
            // START OF LOADING STATE
            _requestProductDataInProgress = true;

            GoogleIAB.enableLogging(true);
            // The result arrives later through billingSupportedEvent or billingNotSupportedEvent,
            // and the in-progress flag stays set until a handler clears it.
            GoogleIAB.init(ANDROID_PUBLIC_KEY);



        }
        
        ///
        ///  IN APP PURCHASE
        ///
        public void PurchaseInAppProduct(string productName, bool forIngameCurrency)
        {
            //In Game Currency - dame product Purchased EVENT.
            if ( forIngameCurrency == true )
            {
            	// In-game-currency buys skip the store and unlock right away; this method does not
            	// read or change COINS, so charging coins is up to the caller.
            	FinishSuccessfulTransaction(productName);
            	return ;
            }

            if ( _products == null )
            {
                // Before the list has loaded, every store purchase is reported through
                // PRODUCT_PURCHASE_FAILED.
                PurchaseFailed(productName);
                return ;
            }
            
        	StoreKitProduct product = _products.Find( x => x.productIdentifier == productName );
            if ( product == null )
            {
                // Ids missing from the last inventory result fail the same way.
                PurchaseFailed(productName);
                return ;
            }

            Debug.Log ("============ PurchaseInAppProduct(...) - StoreKitBinding.purchaseProduct ================ (" + productName + ")");
            // Kept so PurchaseFailedEvent knows which product the store refused.
            _productInPurchaseProgress = productName;
            
            Debug.Log (" ====== Common.AppStoreKit.PurchaseInAppProduct(...) - " + productName); 
            // The store receives the lower-case form, e.g. "Character_Lulu" becomes
            // "character_lulu".
            GoogleIAB.purchaseProduct(ConvertFromIOSToAndroidIdentifier(productName));
        }
        
        public bool IsInAppProductPurchased(string productName)
        {
            Debug.Assert ( productName != string.Empty, "AppStoreKit.InAppProductPurchased(string productName) - name cannot be EMPTY", false ); 
            
            string productNameIdentifier = IN_APP_PRODUCT + productName;
            // A missing key and a stored 0 both count as not owned; only exactly 1 counts as
            // owned.
            if ( PlayerPrefs.HasKey( productNameIdentifier ) && PlayerPrefs.GetInt( productNameIdentifier ) == 1 )
            {
                return true;
            }
            
            return false;
        }
        
        public bool IsSomePlaygroundPurchased()
        {
            if ( ! PlayerPrefs.HasKey( SOME_PLAYGROUND_PURCHASED ) )
            	return false;
            
            // Any non-zero stored value counts as purchased.
            return PlayerPrefs.GetInt( SOME_PLAYGROUND_PURCHASED ) == 0 ? false : true;
        }
        
        public int GetActualCoinsCount()
        {
            if ( PlayerPrefs.HasKey( COINS ) )
            {
                return PlayerPrefs.GetInt( COINS  );
            }
            
            // The first read creates the key with 0 and saves it, so later reads hit the HasKey
            // branch.
            PlayerPrefs.SetInt( COINS, 0 );
            PlayerPrefs.Save ();
            
            return 0;
        }
        
        public void SetActualCoinsCount(int value)
        {
            PlayerPrefs.SetInt( COINS, value );
            PlayerPrefs.Save ();
        }
        
        public void IncrementActualCoinsCount(int value)
        {
            // Read-modify-write through GetActualCoinsCount; a negative value spends coins and the
            // result is not clamped.
            PlayerPrefs.SetInt( COINS, GetActualCoinsCount() + value );
            PlayerPrefs.Save ();
        }
        
        
        public string GetActualCharacter(int playerId)
        {
            string characterTypeKey = ACTUAL_CHARACTER + playerId;
            
            if ( PlayerPrefs.HasKey( characterTypeKey ) )
            {
                return PlayerPrefs.GetString( characterTypeKey );
            }

            // The first read for a player stores "Knight" as the default and returns it.
            PlayerPrefs.SetString( characterTypeKey, "Knight" );
            PlayerPrefs.Save ();

            return "Knight";
        }
        
        public void SetActualCharacter(int playerId, string characterName)
        {
            string characterTypeKey = ACTUAL_CHARACTER + playerId;

            PlayerPrefs.SetString( characterTypeKey, characterName );
            PlayerPrefs.Save ();
        }
        
        public string GetActualWeapon(int playerId)
        {
            string weaponTypeKey = ACTUAL_WEAPON + playerId;
            
            if ( PlayerPrefs.HasKey( weaponTypeKey ) )
            {
                return PlayerPrefs.GetString( weaponTypeKey );
            }

            // The first read for a player stores "Sword" as the default and returns it.
            PlayerPrefs.SetString( weaponTypeKey, "Sword" );
            PlayerPrefs.Save ();

            return "Sword";
        }
        
        public void SetActualWeapon(int playerId, string weaponName)
        {
            string weaponTypeKey = ACTUAL_WEAPON + playerId;

            PlayerPrefs.SetString( weaponTypeKey, weaponName );
            PlayerPrefs.Save ();
        }

        ///
        /// Green Island singleplayer level finished?
        ///
        public bool GreenSingleplayerFinished()
        {
            // Checks levels 1 to 6 only; any level still at 0 makes the result false.
            bool allLevelsFinished = true;
            
            for ( int i = 1; i <= 6; ++i )
            {
                if ( PlayerPrefs.HasKey ( FINISHED_LEVEL + i ) == false )
                {
                    // These writes are not followed by PlayerPrefs.Save inside this method.
                    PlayerPrefs.SetInt ( FINISHED_LEVEL + i, 0 ); //I realized it is better if we set all unset levels on GreenIsland to "0"
                    allLevelsFinished = false;
                }
                
                // A key created just above reads back 0, so it also counts as unfinished.
                if ( PlayerPrefs.GetInt ( FINISHED_LEVEL + i ) == 0 )
                {
                    allLevelsFinished = false;
                }
            }
            
            return allLevelsFinished;
        }
        
        public void FinishGreenSingleplayer()
        {
            for ( int i = 1; i <= 6; ++i )
            {
                // Stores 0 for levels 1 through 6 and saves once after the loop.
                PlayerPrefs.SetInt ( FINISHED_LEVEL + i, 0 );
            }
            
            PlayerPrefs.Save ();
        }

        ///
        /// All Levels finished
        ///
        public bool GetLevelFinished( int levelNumber )
        {
            // A missing key is created as 0 and saved, so the read below always finds it.
            if ( ! PlayerPrefs.HasKey( FINISHED_LEVEL + levelNumber ) )
            {
                PlayerPrefs.SetInt ( FINISHED_LEVEL + levelNumber, 0 );
                PlayerPrefs.Save ();
            }
            
            return PlayerPrefs.GetInt ( FINISHED_LEVEL + levelNumber ) == 0 ? false : true ;
        }
        
        public void SetLevelFinished( int levelNumber )
        {
            // The stored 1 is read as finished by GetLevelFinished and GreenSingleplayerFinished.
            PlayerPrefs.SetInt ( FINISHED_LEVEL + levelNumber, 1 );
            PlayerPrefs.Save ();
        }

        ///
        /// Unity Methods
        ///
        void Update()
        {
            // Counts frames, not seconds: after ProductListRequestFailed sets 1800, the forced
            // request runs on the 1800th following Update, so the real delay depends on frame
            // rate.
            if (_resendProductRequestCounter > 0 )
            {
                _resendProductRequestCounter--;
                if ( _resendProductRequestCounter == 0 )
                    RequestProductData( true );
            }
        }
        
        ///
        ///	Android Query Inventory 
        ///
        void BillingSupportedEvent()
        {
            Debug.Log (" ===== Common.AppStoreKit.BillingSupportedEvent()"); 
			// Asks the store for every known product, using the lower-cased ids.
			GoogleIAB.queryInventory( ConvertToAndroidIdentifiers(_productIdentifiers) );
        }

        private string[] ConvertToAndroidIdentifiers(string[] originIdentifiers)
		{
            string[] resultIdentifiers = new string[ originIdentifiers.Length ];
            for ( int i = 0; i < resultIdentifiers.Length; i++ )
            {
                // Keeps the order and length of the source array.
                resultIdentifiers[i] = ConvertFromIOSToAndroidIdentifier( originIdentifiers[i] );
            }
            return resultIdentifiers;
		}

        private string ConvertFromIOSToAndroidIdentifier( string iosIdentifier )
        {
            // Plain lower-casing, e.g. "Playground_FrozenLake_2" becomes
            // "playground_frozenlake_2"; the original casing is lost, so the reverse needs the
            // table below.
            return iosIdentifier.ToLower();
        }
		
		private string ConvertFromAndroidToIOSIdentifier( string androidIdentifier )
		{
            // Exact, case-sensitive match against the lower-case store ids.
            switch( androidIdentifier )
            {
                case "playground_greenisland_3":    return "Playground_GreenIsland_3";
            	case "playground_greenisland_4":    return "Playground_GreenIsland_4";
            	case "playground_frozenlake_2":     return "Playground_FrozenLake_2";
            	case "playground_frozenlake_3":     return "Playground_FrozenLake_3";
            	case "playground_frozenlake_4":     return "Playground_FrozenLake_4";
            	case "playground_volcano_2":        return "Playground_Volcano_2";
            	case "playground_volcano_3":        return "Playground_Volcano_3";
            	case "playground_volcano_4":        return "Playground_Volcano_4";
            	case "playground_allplayground":    return "Playground_AllPlayground";
            	case "character_dracula":           return "Character_Dracula";
            	case "character_diver":             return "Character_Diver";
            	case "character_lulu":              return "Character_Lulu";
            	case "character_george":            return "Character_George";
            	case "character_wizard":            return "Character_Wizard";
            	case "character_hero":              return "Character_Hero";
            	case "character_ashley":            return "Character_Ashley";
            	case "weapon_axe_0":                return "Weapon_Axe_0";
            	case "weapon_axe_1":                return "Weapon_Axe_1";
            	case "weapon_axe_2":                return "Weapon_Axe_2";
            	case "weapon_axe_3":                return "Weapon_Axe_3";
            	case "weapon_axe_4":                return "Weapon_Axe_4";
            	case "weapon_baseball":             return "Weapon_Baseball";
            	case "weapon_rockettennis":         return "Weapon_RocketTennis";
            	case "weapon_sword_1":              return "Weapon_Sword_1";
            	case "weapon_sword_2":              return "Weapon_Sword_2";
            	case "weapon_sword_3":              return "Weapon_Sword_3";
            }

            // Unknown ids come back as this fixed string, which is then used as a PlayerPrefs
            // suffix and product id like any real one.
            return "ConvertFromAndroidToIOSIdentifier.UNDEFINED";
        }

        ///
        /// 	BILLING NOT SUPPORTED EVENT   & FAILED CALLBACK
        ///
        void BillingNotSupportedEvent( string msg )
        {
            // Clears the busy flag so a later RequestProductData call can retry; no automatic
            // retry is scheduled here.
            _requestProductDataInProgress = false;
            ProductListRequestFailedMsg = msg;
            
            Debug.Log (" ===== Common.AppStoreKit.BillingNotSupportedEvent() - " + msg);
        }



        ///
        ///  Android Query INVENTORY
        ///	
        void QueryInventorySucceededEvent( List<GooglePurchase> purchasesList, List<GoogleSkuInfo> skuInfoList )
        {
            Debug.Log (" ===== Common.AppStoreKit.QueryInventorySucceededEvent()"); 
            _requestProductDataInProgress = false;
            ProductListRequestFailedMsg = string.Empty;


		  	// Owned products get flag 1 before the list is built, so ProductListRecieved later
		  	// finds the key and leaves it at 1.
		  	if ( purchasesList != null )
			{
				for ( int i = 0; i < purchasesList.Count; i++ )
                {
					string productNameIdentifier = IN_APP_PRODUCT + ConvertFromAndroidToIOSIdentifier( purchasesList[i].productId );
					PlayerPrefs.SetInt ( productNameIdentifier, 1 );
					// Saves once per owned product.
					PlayerPrefs.Save ();
                }
            }
		  	else
            {
				Debug.Log ( "=========== GooglePurchase List - NULL"); 
            }

		  	//Fill _products list
		  
            if ( skuInfoList != null )
			{
                List<StoreKitProduct> productList = new List<StoreKitProduct>();
				
				for ( int i = 0; i < skuInfoList.Count; i++ )
                {
                    Debug.Log ("--- productId: " + skuInfoList[i].productId);
                    StoreKitProduct product = new StoreKitProduct();
                    // Stored under the mixed-case id so lookups by game code match.
                    product.productIdentifier = ConvertFromAndroidToIOSIdentifier( skuInfoList[i].productId );
					// Both price fields get the same store price string; title is not set.
					product.formattedPrice    = skuInfoList[i].price;
                    product.price             = skuInfoList[i].price;
                    productList.Add ( product );

                    Debug.Log ("--- skuInfoList - price: " + skuInfoList[i].price + " currency code: " + skuInfoList[i].priceCurrencyCode);
                    Debug.Log ("*" + product.productIdentifier + " " + product.formattedPrice + " " + product.price);
                }
				
				// Goes through the same path as a normal list result, which also clears the retry
				// counter and broadcasts the list, even if the list is empty.
				ProductListRecieved( productList );	//Ako kebyz dostali produkt zoznam!
            }
            else
			{
                Debug.Log ( "=========== GoogleSkuInfo List - NULL"); 
            }
        }
        
        void QueryInventoryFailedEvent( string msg )
        {
            _requestProductDataInProgress = false;
            ProductListRequestFailedMsg = msg;
            
            Debug.Log (" ===== Common.AppStoreKit.QueryInventoryFailedEvent() - " + msg);
        }

        ///
        ///	Android PURCHASE SUCCEDDED
        ///
        void PurchaseSucceededEvent( GooglePurchase purchase )
        {
            Debug.Log (" ===== Common.AppStoreKit.PurchaseSucceededEvent() - " + purchase.productId); 

            // Transakciu poslem dalej do PurchaseSuccessful.
            StoreKitTransaction transaction = new StoreKitTransaction();
            // The purchased id is mapped back to its mixed-case form before the flag is written.
            transaction.productIdentifier = ConvertFromAndroidToIOSIdentifier( purchase.productId );

            PurchaseSuccessful (transaction);
        }

        ///
        ///	Android PURCHASE FAILED
        ///
        void PurchaseFailedEvent( string msg, int code )
        {
            Debug.Log (" ===== Common.AppStoreKit.PurchaseFailedEvent() - " + msg + " CODE:"+code); 


            // 7 znamena uz je zakupene! Tak dostaneme naspet produkt ako po uspesnom platebnom procese a mozme ho aktivovat a uchovat informaciu o kupe.
            if ( code == 7 )
            {
                // The product is taken from _productInPurchaseProgress, not from the callback, so
                // it is unlocked only if PurchaseInAppProduct set it.
                FinishSuccessfulTransaction( _productInPurchaseProgress ); 
            }
            else
            {
                PurchaseFailed( _productInPurchaseProgress );
            }
            _productInPurchaseProgress = string.Empty;
        }

        void CreateAndroidEditorPurchases()
        {
            // Builds a fake inventory with no purchases and every product priced "0.99" in "Kc",
            // and feeds it straight to the success handler without contacting the store.
            List<GooglePurchase> purchasesList = new List<GooglePurchase>();
            List<GoogleSkuInfo>  skuInfoList   = new List<GoogleSkuInfo>();

            for ( int i = 0; i < _productIdentifiers.Length; i++ )
            {
                Dictionary<string, object> hash = new Dictionary<string, object>();
                hash.Add( "productId", ConvertFromIOSToAndroidIdentifier( _productIdentifiers[i] ) );
                hash.Add( "price", "0.99" );
                hash.Add( "price_currency_code", "Kc" );
                GoogleSkuInfo googleSkuInfo = new GoogleSkuInfo( hash );

                skuInfoList.Add( googleSkuInfo );
            }

            QueryInventorySucceededEvent ( purchasesList, skuInfoList );
        }
        
        /// <summary>
        /// Returns null if the list has not loaded or the id is unknown.
        /// </summary>
        private StoreKitProduct GetProduct(string productId)
        {
            if ( _products == null )
                return null;
            
            return _products.Find( x => x.productIdentifier == productId );	//Vrati product podla parametra.
        }

        ///
        /// PRODUCT LIST - Immediately Goes here!
        ///
        void ProductListRecieved( List<StoreKitProduct> list )
        {
            _products = list;
            
            Debug.Log ("========== ProductListRecieved ===========");
            for (int i = 0; i < _products.Count; i++)
            {
                Debug.Log ( "ID:" + _products[i].productIdentifier + " TITLE:" +  _products[i].title + " PRICE:" + _products[i].price );

				//Create PLAYERPREFS for all INAPP_PRODUCTS. (Products with bought state = 0)
				string productNameIdentifier = IN_APP_PRODUCT + _products[i].productIdentifier;
				// Only missing keys are written, so flags already set to 1 by the inventory
				// purchase loop or earlier buys survive.
				if ( ! PlayerPrefs.HasKey ( productNameIdentifier ) )
				{
					PlayerPrefs.SetInt ( productNameIdentifier, 0 );
				}
            }
            // A single save covers all the new keys.
            PlayerPrefs.Save ();

            _requestProductDataInProgress = false;
            // Cancels any pending automatic retry.
            _resendProductRequestCounter  = 0;
            ProductListRequestFailedMsg = string.Empty;
            
            // Sent after PlayerPrefs are saved, so listeners can query purchase state at once.
            MessengerGlobal<List<StoreKitProduct>>.Broadcast( APPSTOREKIT_MESSAGE_PRODUCT_LIST_RECIEVED, _products ); //StoreManager dostane spravu ze vsetko je ready
        }
        
        void ProductListRequestFailed( string msg )
        {
            _requestProductDataInProgress = false;
            // Arms the frame countdown that Update turns into a forced request.
            _resendProductRequestCounter = 1800; //30sec pri 60fps
            ProductListRequestFailedMsg = msg;
        }

        ///
        /// INAPP PURCHASED
        ///
        void PurchaseCancelled( string productName )
        {
            Debug.Log ("========= APPSTOREKIT - purchase canceled:" + productName);
            // Message names here are plain literals; listeners must use the same strings.
            MessengerGlobal<string>.Broadcast("PRODUCT_PURCHASE_CANCELLED", productName);
        }
        
        void PurchaseFailed( string productName )
        {
            Debug.Log ("========= APPSTOREKIT - purchase failed:" + productName);
            MessengerGlobal<string>.Broadcast("PRODUCT_PURCHASE_FAILED", productName);
        }
        
        void PurchaseSuccessful( StoreKitTransaction transaction )
        {
            FinishSuccessfulTransaction ( transaction.productIdentifier );
        }

        void FinishSuccessfulTransaction( string productId )
        {
            //Najdeme z akeho produktu sa jedna - pridame do playerprefs - vytvorime ak este nie je.
            string playerPrefId = IN_APP_PRODUCT + productId;
            // Written before any broadcast, so listeners calling IsInAppProductPurchased already
            // see 1.
            PlayerPrefs.SetInt( playerPrefId, 1 );
            PlayerPrefs.Save ();

            // ! Pre vsetky playgroundy nastavime LICENCIU
            if ( productId == ALL_PLAYGROUNDS_PRODUCT_ID )
            {
                AllPlaygroundsPurchased();
            }

            // Because of the HasKey check, FIRST_PLAYGROUND_PURCHASED is sent at most once per
            // PlayerPrefs store.
            if ( IsPlaygroundProduct( productId ) && ! PlayerPrefs.HasKey( SOME_PLAYGROUND_PURCHASED ) )
            {
                PlayerPrefs.SetInt( SOME_PLAYGROUND_PURCHASED, 1 );
                PlayerPrefs.Save ();
                MessengerGlobal<int>.Broadcast("FIRST_PLAYGROUND_PURCHASED", -1);
            }
            
            // Sent for every finished purchase, including the all-playgrounds one.
            MessengerGlobal<string>.Broadcast("PRODUCT_PURCHASED", productId);
        }
        
        void AllPlaygroundsPurchased()
        {
            Debug.Log (">>>>>>>>>>>>>>>>>> ALL PLAYGROUNDS PURCHASED <<<<<<<<<<<<<<<<<<<<<<<");
            // The all-playgrounds flag itself is set by the caller; this writes the eight
            // single-playground flags and saves once.
            PlayerPrefs.SetInt( IN_APP_PRODUCT + "Playground_GreenIsland_3", 1 );
            PlayerPrefs.SetInt( IN_APP_PRODUCT + "Playground_GreenIsland_4", 1 );
            PlayerPrefs.SetInt( IN_APP_PRODUCT + "Playground_FrozenLake_2" , 1 );
            PlayerPrefs.SetInt( IN_APP_PRODUCT + "Playground_FrozenLake_3" , 1 );
            PlayerPrefs.SetInt( IN_APP_PRODUCT + "Playground_FrozenLake_4" , 1 );
            PlayerPrefs.SetInt( IN_APP_PRODUCT + "Playground_Volcano_2"    , 1 );
            PlayerPrefs.SetInt( IN_APP_PRODUCT + "Playground_Volcano_3"    , 1 );
            PlayerPrefs.SetInt( IN_APP_PRODUCT + "Playground_Volcano_4"    , 1 );
            PlayerPrefs.Save ();
        }

        bool IsPlaygroundProduct(string productId)
        {
            // Substring test: "Playground_Volcano_2" contains "Volcano_" and gives true, while
            // "Weapon_Axe_0" and the UNDEFINED string give false.
            if ( productId.IndexOf ( "GreenIsland_" ) != -1 || productId.IndexOf ( "FrozenLake_" ) != -1 || productId.IndexOf ( "Volcano_" ) != -1 || productId.IndexOf ( ALL_PLAYGROUNDS_PRODUCT_ID ) != -1)
                return true;

            return false;
        }
        
        void RestoreTransactionsFinished()
        {
            Debug.Log ("============ RestoreTransactionsFinished() CALLED ================");
                
            // A separate marker key, distinct from the per-product flags.
            PlayerPrefs.SetInt ("COMPLETED_TRANSACTION_RESTORED", 1);
            PlayerPrefs.Save ();
            
            MessengerGlobal<string, string, int>.Broadcast("SHOW_MESSAGE_PANEL", "RESTORED", "Your purchases have been restored.", 0 );

            RestorePurchasesInProgress = false;
            // The restore-finished message goes out 0.1 s later at end of frame, after the panel
            // broadcast above.
            StartForkCoroutine( RestoreDelayedMessageCoroutine() );
        }

        IEnumerator RestoreDelayedMessageCoroutine()
        {
            yield return new WaitForSeconds(0.1f);
            yield return new WaitForEndOfFrame();
            MessengerGlobal<int>.Broadcast ( APPSTOREKIT_MESSAGE_RESTORE_FINISHED, -1);
        }
        
        void RestoreTransactionsFailed(string str)
        {
            Debug.Log ("============ RestoreTransactionsFailed() CALLED with string:" + str + " ==================");
            // Clears the flag before showing the failure panel; no restore-finished message is
            // sent.
            RestorePurchasesInProgress = false;
            
            MessengerGlobal<string, string, int>.Broadcast("SHOW_MESSAGE_PANEL", "FAILED", "Unable to restore purchases at this time.", 0 );
        }
    }
}
