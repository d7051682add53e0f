using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store;
using EvneDor.Store.Client;
using EvneDor.Store.Core;
using EvneDor.Store.RewardCode;
using EvneDor.Store.FlashSales;
using EvneDor.UserAccount.Common;
using EvneDor.UserAccount;


namespace EvneDor.Store.Client { 

[EvneDorDataStructure]
public class ClientStoreContainer : SelnoRelObject {
    public Dictionary<string,System.Object> Items /* { Basic map of Key <> Value pairs. */; 
    public EvneDorSerialisable[] Prices /* { Market prices for items. */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        // base.SerialiseMembers runs first, so this assignment replaces any "$classname" the base
        // wrote, and the most derived class decides the stored name. The literal does not follow a
        // class rename and has to be updated with it.
        json["$classname"] = "EvneDor.Store.Client.ClientStoreContainer";
        json["Items"] = Items;
        json["Prices"] = Prices;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        // Deserialise reads this class's keys and then calls base.Deserialise, the reverse of
        // SerialiseMembers, which calls the base first.
        this.Items = EvneDorTools.ConvertDictionary(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.Dictionary<string, System.Object>>(json, "Items"));
        // Each price is deserialised against EvneDorSerialisable, the declared element type of
        // Prices.
        object[] nested_Prices = SelnoRelFullSerialiserBridge.Deserialise(typeof(EvneDorSerialisable), SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<System.Object>>(json, "Prices"));
        this.Prices = EvneDorTools.ConvertArray<EvneDorSerialisable>(nested_Prices);
        base.Deserialise(json);
    }
}

} // end namespace

namespace EvneDor.Store.Core { 

[EvneDorDataStructure]
public class InAppPurchaseCost : StoreCostPackage {
    public string iOS /* { Placement key for Apple products */; 
    public string GooglePlay /* { Placement key for Google products */; 
    public string Amazon /* { Placement key for Amazon products */; 
    public bool IsNonConsumable /* { Indicator if IAP is for non consumable, i.e. Remove Ads */; 
    /// <summary>
    /// pKey is left out of serialisation and stays null until Encrypt runs, so before then the
    /// decrypted accessors pass a null key.
    /// </summary>
    [System.NonSerializedAttribute]
    private string pKey = null;

    /// <summary>
    /// After Encrypt, these fields hold encoded text and pKey is never written. A map produced
    /// after Encrypt therefore carries encoded placement keys without the key that decodes them.
    /// </summary>
    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.Core.InAppPurchaseCost";
        json["iOS"] = iOS;
        json["GooglePlay"] = GooglePlay;
        json["Amazon"] = Amazon;
        json["IsNonConsumable"] = IsNonConsumable;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        this.iOS = SafeDeserialisation.GetValueOrDefault<System.String>(json, "iOS");
        this.GooglePlay = SafeDeserialisation.GetValueOrDefault<System.String>(json, "GooglePlay");
        this.Amazon = SafeDeserialisation.GetValueOrDefault<System.String>(json, "Amazon");
        this.IsNonConsumable = SafeDeserialisation.GetValueOrDefault<System.Boolean>(json, "IsNonConsumable");
        base.Deserialise(json);
    }

    /// <summary>
    /// Replaces the three placement keys with text encoded under a new random key for this
    /// instance. Call it once per instance. A second call makes a new key and encodes fields that
    /// are already encoded, so the decrypted getters then return the first call's encoded text
    /// instead of the plain value.
    /// </summary>
    public override void Encrypt() {
        // The key has to be set before the setters below run, because each setter encodes with
        // pKey. Each right-hand side still reads the plain field, and the setter writes the
        // encoded text back into that same field.
        pKey = StoreDataEncrypter.RandomKey_String(16);
        decryptediOS = iOS;
        decryptedGooglePlay = GooglePlay;
        decryptedAmazon = Amazon;
    }
    /// <summary>
    /// The getter returns the plain value only while iOS was last assigned through this setter or
    /// Encrypt under the current pKey. A value assigned straight to iOS is passed to Decrypt as it
    /// stands.
    /// </summary>
    public string decryptediOS {
        get {
            return StoreDataEncrypter.Decrypt(this.iOS, this.pKey);
        }
        set {
            this.iOS = StoreDataEncrypter.Encrypt(value, this.pKey);
        }
    }
    public string decryptedGooglePlay {
        get {
            return StoreDataEncrypter.Decrypt(this.GooglePlay, this.pKey);
        }
        set {
            this.GooglePlay = StoreDataEncrypter.Encrypt(value, this.pKey);
        }
    }
    public string decryptedAmazon {
        get {
            return StoreDataEncrypter.Decrypt(this.Amazon, this.pKey);
        }
        set {
            this.Amazon = StoreDataEncrypter.Encrypt(value, this.pKey);
        }
    }
}

} // end namespace

namespace EvneDor.Store.Core { 

[EvneDorDataStructure]
public class ItemReferenceReward : StoreRewardPackage {
    /// <summary>
    /// Key reference for the store item e.g UPGRADE_RAPIDFIRE_LVL1.
    /// </summary>
    public string ItemRef /* { Key reference for a StoreItem object (rather than the item ID). This allows you to remove the set Item ID when there may be multiple Store Items that match the same criteria. i.e. If you updated a store item with a new Item Id, the referenced key will remain the same. If this field is not blank, the system will use it preferentially over the Store Item ID field. */; 
    public string StoreRef /* { Key reference for a Store (if required) e.g TestStore */; 
    [System.NonSerializedAttribute]
    private string pKey = null;

    /// <summary>
    /// Once Encrypt has run, ItemRef and StoreRef are written here in their encoded form, and the
    /// key is not written.
    /// </summary>
    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.Core.ItemReferenceReward";
        json["ItemRef"] = ItemRef;
        json["StoreRef"] = StoreRef;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        this.ItemRef = SafeDeserialisation.GetValueOrDefault<System.String>(json, "ItemRef");
        this.StoreRef = SafeDeserialisation.GetValueOrDefault<System.String>(json, "StoreRef");
        base.Deserialise(json);
    }

    /// <summary>
    /// Uses the same scheme as InAppPurchaseCost.Encrypt: the key is set first, then each setter
    /// encodes the plain value into its own field. Repeated calls encode the fields again under a
    /// new key.
    /// </summary>
    public override void Encrypt() {
        pKey = StoreDataEncrypter.RandomKey_String(16);
        decryptedItemRef = ItemRef;
        decryptedStoreRef = StoreRef;
    }
    public string decryptedItemRef {
        get {
            return StoreDataEncrypter.Decrypt(this.ItemRef, this.pKey);
        }
        set {
            this.ItemRef = StoreDataEncrypter.Encrypt(value, this.pKey);
        }
    }
    public string decryptedStoreRef {
        get {
            return StoreDataEncrypter.Decrypt(this.StoreRef, this.pKey);
        }
        set {
            this.StoreRef = StoreDataEncrypter.Encrypt(value, this.pKey);
        }
    }
}

} // end namespace

namespace EvneDor.Store.Core { 

[EvneDorDataStructure]
public class ObjectTagRewardPackage : StoreRewardPackage {
    /// <summary>
    /// A tag that references an object within the objectdata system on the Front End e.g. if this reward is for spawning a watchtower, you could have an object data named "Watchtower", then enter this value as "Watchtower". You can also add meta data to this object and access it with the Data field.
    /// </summary>
    public string Tag /* { A tag that references an object within the objectdata system on the Front End e.g. if this reward is for spawning a watchtower, you could have an object data named "Watchtower", then enter this value as "Watchtower". You can also add meta data to this object and access it with the Data field. */; 
    [System.NonSerializedAttribute]
    private string pKey = null;

    /// <summary>
    /// After Encrypt, Tag is written here in its encoded form, and the key is not written.
    /// </summary>
    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.Core.ObjectTagRewardPackage";
        json["Tag"] = Tag;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        this.Tag = SafeDeserialisation.GetValueOrDefault<System.String>(json, "Tag");
        base.Deserialise(json);
    }

    /// <summary>
    /// The key is set before the setter runs for the same reason as in InAppPurchaseCost.Encrypt,
    /// and a second call encodes Tag twice.
    /// </summary>
    public override void Encrypt() {
        pKey = StoreDataEncrypter.RandomKey_String(16);
        decryptedTag = Tag;
    }
    public string decryptedTag {
        get {
            return StoreDataEncrypter.Decrypt(this.Tag, this.pKey);
        }
        set {
            this.Tag = StoreDataEncrypter.Encrypt(value, this.pKey);
        }
    }
}

} // end namespace

namespace EvneDor.Store.Core { 

[EvneDorDataStructure]
public class ClientStoreItem : EvneDorSerialisable {
    public System.Int32 ItemId /* { An incremental Id of this StoreItem. This will be dynamically set unless there is a reason it needs to be a certain value */; 
    /// <summary>
    /// The "friendly name" of this item.
    /// </summary>
    public string Name /* { The "friendly name" of this item. */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.Core.ClientStoreItem";
        json["ItemId"] = ItemId;
        json["Name"] = Name;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        // The value arrives as Int64. In the default unchecked context the cast keeps only the low
        // 32 bits, so 4294967297 becomes 1 and 2147483648 becomes -2147483648.
        this.ItemId = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "ItemId");
        this.Name = SafeDeserialisation.GetValueOrDefault<System.String>(json, "Name");
        base.Deserialise(json);
    }
}

} // end namespace

namespace EvneDor.Store.Core { 

[EvneDorDataStructure]
public class StoreItem : ClientStoreItem {
    public System.Boolean ItemEnabled /* { If true, it is available and can be bought from the store */; 
    public System.Boolean Consumable /* { If false, a user may only purchase this once */; 
    public StoreCostPackage[] Costs /* { The cost for purchasing the item, if multiple Cost objects are in the array, the player must select one to use. */; 
    public StoreCostPackage[] CostsAlt /* { Reserved for the Flash Sale system to use */; 
    public StoreRewardPackage[] Rewards /* { A collection of rewards for this item. */; 
    public System.String MetaTag /* { A generic field to store any additional information about this item rather than serialising your own object. */; 
    public System.Boolean IsDiscounted /* { If true it indicates this item is discounted. */; 
    public System.Single DiscountValue /* { The value of the discount (not a percentage). */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.Core.StoreItem";
        json["ItemEnabled"] = ItemEnabled;
        json["Consumable"] = Consumable;
        json["Costs"] = Costs;
        json["CostsAlt"] = CostsAlt;
        json["Rewards"] = Rewards;
        json["MetaTag"] = MetaTag;
        json["IsDiscounted"] = IsDiscounted;
        json["DiscountValue"] = DiscountValue;
        // From : ClientStoreItem
        json["ItemId"] = ItemId;
        json["Name"] = Name;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        this.ItemEnabled = SafeDeserialisation.GetValueOrDefault<System.Boolean>(json, "ItemEnabled");
        this.Consumable = SafeDeserialisation.GetValueOrDefault<System.Boolean>(json, "Consumable");
        // Costs and CostsAlt are both deserialised against StoreCostPackage, and Rewards against
        // StoreRewardPackage.
        object[] nested_Costs = SelnoRelFullSerialiserBridge.Deserialise(typeof(StoreCostPackage), SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<System.Object>>(json, "Costs"));
        this.Costs = EvneDorTools.ConvertArray<StoreCostPackage>(nested_Costs);
        object[] nested_CostsAlt = SelnoRelFullSerialiserBridge.Deserialise(typeof(StoreCostPackage), SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<System.Object>>(json, "CostsAlt"));
        this.CostsAlt = EvneDorTools.ConvertArray<StoreCostPackage>(nested_CostsAlt);
        object[] nested_Rewards = SelnoRelFullSerialiserBridge.Deserialise(typeof(StoreRewardPackage), SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<System.Object>>(json, "Rewards"));
        this.Rewards = EvneDorTools.ConvertArray<StoreRewardPackage>(nested_Rewards);
        this.MetaTag = SafeDeserialisation.GetValueOrDefault<System.String>(json, "MetaTag");
        this.IsDiscounted = SafeDeserialisation.GetValueOrDefault<System.Boolean>(json, "IsDiscounted");
        this.DiscountValue = SafeDeserialisation.GetValueOrDefault<System.Single>(json, "DiscountValue");
        // From : ClientStoreItem
        this.ItemId = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "ItemId");
        this.Name = SafeDeserialisation.GetValueOrDefault<System.String>(json, "Name");
        base.Deserialise(json);
    }
    /// <summary>
    /// Runs when the editor adds an entry. Taking the id from the provider keeps new items from all
    /// starting at the default ItemId of 0.
    /// </summary>
    public static StoreItem OnInstanceAddedToSelnoRelEditor() {
        StoreItem storeItem = new StoreItem();
        storeItem.ItemId = SelnoRelStaticDataEditor.SelnoRelUniqueIdProvider.GetUniqueId();
        return storeItem;
    }
    /// <summary>
    /// Returns null for a null item, and a null Name concatenates as empty text. Name "Sword" with
    /// ItemId 12 gives StoreItem 'Sword' (#12), and a null Name gives StoreItem '' (#12).
    /// </summary>
    public static string GetHeaderTextForCollapsedItem(StoreItem storeItem) {
        if(storeItem == null) {
            return null;
        }
        return "StoreItem '" +
        storeItem.Name +
        "' (#" +
        storeItem.ItemId +
        ")";
    }
    /// <summary>
    /// Cascades to every cost, alternate cost and reward package, skipping null arrays and null
    /// entries. The package Encrypt methods encode again on every call, so run this once per item.
    /// </summary>
    public void Encrypt() {
        if (this.Costs != null && this.Costs.Length > 0) {
            foreach (var price in this.Costs) {
                if (price != null) {
                    price.Encrypt();
                }
            }
        }

        if (this.CostsAlt != null && this.CostsAlt.Length > 0) {
            foreach (var price in this.CostsAlt) {
                if (price != null) {
                    price.Encrypt();
                }
            }
        }

        if (this.Rewards != null && this.Rewards.Length > 0) {
            foreach (var reward in this.Rewards) {
                if (reward != null) {
                    reward.Encrypt();
                }
            }
        }
    }
}

} // end namespace

namespace EvneDor.Store.Core { 

[EvneDorDataStructure]
public class StoreFront : SelnoRelObject {
    public System.Int32 StoreFrontId /* { An incremental Id of this StoreFront. This will be dynamically set unless there is a reason it needs to be a certain value */; 
    /// <summary>
    /// Name of the StoreFront.
    /// </summary>
    public string Name /* { Name of the StoreFront. */; 
    public StoreItem[] Items /* { StoreItems in this Store. */; 
    public System.String MetaTag /* { A generic field to store any additional information about this item rather than serialising your own object. */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.Core.StoreFront";
        json["StoreFrontId"] = StoreFrontId;
        json["Name"] = Name;
        json["Items"] = Items;
        json["MetaTag"] = MetaTag;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        // This is the same Int64-to-Int32 narrowing as ClientStoreItem.ItemId, so ids outside the
        // Int32 range wrap around.
        this.StoreFrontId = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "StoreFrontId");
        this.Name = SafeDeserialisation.GetValueOrDefault<System.String>(json, "Name");
        object[] nested_Items = SelnoRelFullSerialiserBridge.Deserialise(typeof(StoreItem), SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<System.Object>>(json, "Items"));
        this.Items = EvneDorTools.ConvertArray<StoreItem>(nested_Items);
        this.MetaTag = SafeDeserialisation.GetValueOrDefault<System.String>(json, "MetaTag");
        base.Deserialise(json);
    }
    /// <summary>
    /// Takes the id from the provider so that new fronts do not all start at the default
    /// StoreFrontId of 0.
    /// </summary>
    public static StoreFront OnInstanceAddedToSelnoRelEditor() {
        StoreFront storeFront = new StoreFront();
        storeFront.StoreFrontId = SelnoRelStaticDataEditor.SelnoRelUniqueIdProvider.GetUniqueId();
        return storeFront;
    }
    /// <summary>
    /// Returns null for a null front. Name "Main" with StoreFrontId 3 gives StoreFront 'Main' (#3).
    /// </summary>
    public static string GetHeaderTextForCollapsedItem(StoreFront storeFront) {
        if(storeFront == null) {
            return null;
        }
        return "StoreFront '" +
        storeFront.Name +
        "' (#" +
        storeFront.StoreFrontId +
        ")";
    }
    /// <summary>
    /// Cascades to each item and from there to every nested cost and reward. Calling it on a front
    /// whose items were already encrypted encodes their packages twice.
    /// </summary>
    public void Encrypt() {
        if (this.Items != null && this.Items.Length > 0) {
            foreach (var item in this.Items) {
                if (item != null) {
                    item.Encrypt();
                }
            }
        }
    }
}

} // end namespace

namespace EvneDor.Store.Core { 

[EvneDorDataStructure]
public class GetStoreFronts : SelnoRelRequest {
    public System.Boolean ExcludeDoNotMigrate /* { Whether to exclude StoreFronts which have the DoNotMigrate flag enabled. }*/; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.Core.GetStoreFronts";
        json["ExcludeDoNotMigrate"] = ExcludeDoNotMigrate;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        this.ExcludeDoNotMigrate = SafeDeserialisation.GetValueOrDefault<System.Boolean>(json, "ExcludeDoNotMigrate");
        base.Deserialise(json);
    }
}

} // end namespace

namespace EvneDor.Store.Core { 

[EvneDorDataStructure]
public class GetStoreFrontsResponse : SelnoRelResponse {
    public StoreFront[] StoreFronts /* { A collection of StoreFront objects } */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.Core.GetStoreFrontsResponse";
        json["StoreFronts"] = StoreFronts;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        // Unlike StoreItem.Costs, the entries are not passed through SelnoRelFullSerialiserBridge
        // with a target type. Turning each raw entry into a StoreFront is left entirely to
        // ConvertArray.
        object[] nested_StoreFronts = SafeDeserialisation.SafelyToArray<System.Object>(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<System.Object>>(json, "StoreFronts"));
        this.StoreFronts = EvneDorTools.ConvertArray<StoreFront>(nested_StoreFronts);
        base.Deserialise(json);
    }
}

} // end namespace

namespace EvneDor.Store.Core { 

[EvneDorDataStructure]
public class PurchaseStoreItem : SelnoRelRequest {
    public string StoreFrontName /* { The store that the rewards must be delivered to } */; 
    public string ItemName /* { The item that the player is trying to purchase } */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.Core.PurchaseStoreItem";
        json["StoreFrontName"] = StoreFrontName;
        json["ItemName"] = ItemName;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        this.StoreFrontName = SafeDeserialisation.GetValueOrDefault<System.String>(json, "StoreFrontName");
        this.ItemName = SafeDeserialisation.GetValueOrDefault<System.String>(json, "ItemName");
        base.Deserialise(json);
    }
}

} // end namespace

namespace EvneDor.Store.Core { 

[EvneDorDataStructure]
public class PurchaseFailed : SelnoRelError {

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.Core.PurchaseFailed";
        // From : SelnoRelError
        json["message"] = message;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        this.message = SafeDeserialisation.GetValueOrDefault<System.String>(json, "message");
        base.Deserialise(json);
    }
}

} // end namespace

namespace EvneDor.Store.FlashSales { 

[EvneDorDataStructure]
public class GetFlashSales : SelnoRelRequest {
    /// <summary>
    /// The initialiser gives a new request an empty map that can be filled before sending.
    /// Deserialise replaces the map with whatever ConvertDictionary returns for "ClientUserInfo".
    /// </summary>
    public System.Collections.Generic.Dictionary<string,System.Object> ClientUserInfo  = new System.Collections.Generic.Dictionary<System.String, System.Object>() /* { A map of keys and values to be used to justify the result of the response }*/; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.FlashSales.GetFlashSales";
        json["ClientUserInfo"] = ClientUserInfo;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        this.ClientUserInfo = EvneDorTools.ConvertDictionary(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.Dictionary<string, System.Object>>(json, "ClientUserInfo"));
        base.Deserialise(json);
    }
}

} // end namespace

namespace EvneDor.Store.FlashSales { 

[EvneDorDataStructure]
public class PurchaseFlashSale : SelnoRelRequest {
    public System.Int32 FlashSaleGroupId /* { Id of the FlashSaleGroup to which the FlashSale being purchased belongs. } */; 
    public System.Int32 FlashSaleId /* { Id of the FlashSale which you wish to purchase } */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.FlashSales.PurchaseFlashSale";
        json["FlashSaleGroupId"] = FlashSaleGroupId;
        json["FlashSaleId"] = FlashSaleId;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        // Both ids are narrowed from Int64 to Int32, and values outside the Int32 range wrap
        // around.
        this.FlashSaleGroupId = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "FlashSaleGroupId");
        this.FlashSaleId = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "FlashSaleId");
        base.Deserialise(json);
    }
    /// <summary>
    /// Declaring this constructor removes the implicit parameterless one, so this request can be
    /// created only by supplying both ids.
    /// </summary>
    public PurchaseFlashSale(System.Int32 FlashSaleGroupId, System.Int32 FlashSaleId) {
        this.FlashSaleGroupId = FlashSaleGroupId;
        this.FlashSaleId = FlashSaleId;
    }
}

} // end namespace

namespace EvneDor.Store.FlashSales { 

[EvneDorDataStructure]
public class WitnessFlashSale : SelnoRelRequest {
    public System.Int32 FlashSaleGroupId /* { Id of the FlashSaleGroup to which the FlashSale being witnessed belongs. } */; 
    public System.Int32 FlashSaleId /* { Id of the FlashSale which was witnessed by the user } */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.FlashSales.WitnessFlashSale";
        json["FlashSaleGroupId"] = FlashSaleGroupId;
        json["FlashSaleId"] = FlashSaleId;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        // Both ids are narrowed from Int64 to Int32, and values outside the Int32 range wrap
        // around.
        this.FlashSaleGroupId = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "FlashSaleGroupId");
        this.FlashSaleId = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "FlashSaleId");
        base.Deserialise(json);
    }
    /// <summary>
    /// Declaring this constructor removes the implicit parameterless one, so both ids must be given
    /// at construction.
    /// </summary>
    public WitnessFlashSale(System.Int32 FlashSaleGroupId, System.Int32 FlashSaleId) {
        this.FlashSaleGroupId = FlashSaleGroupId;
        this.FlashSaleId = FlashSaleId;
    }
}

} // end namespace

namespace EvneDor.Store.FlashSales { 

[EvneDorDataStructure]
public class GetFlashSalesResponse : SelnoRelResponse {
    public FlashSaleGroup[] FlashSaleGroups /* { An array of FlashSaleGroup containing the eligible FlashSale(s). } */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.FlashSales.GetFlashSalesResponse";
        json["FlashSaleGroups"] = FlashSaleGroups;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        // The raw entries go straight to ConvertArray, with no typed pass through
        // SelnoRelFullSerialiserBridge.
        object[] nested_FlashSaleGroups = SafeDeserialisation.SafelyToArray<System.Object>(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<System.Object>>(json, "FlashSaleGroups"));
        this.FlashSaleGroups = EvneDorTools.ConvertArray<FlashSaleGroup>(nested_FlashSaleGroups);
        base.Deserialise(json);
    }
}

} // end namespace

namespace EvneDor.Store.FlashSales { 

[EvneDorDataStructure]
public class FlashSaleGroup : SelnoRelObject {
    public System.Int32 FlashSaleGroupId /* { An incremental Id of this Group. This will be dynamically set unless there is a reason it needs to be a certain value }*/; 
    public System.Int32 Priority /* { The priority value of this group - groups with higher priority will be evaluated first.} */; 
    public System.String Name /* { The name of the FlashSaleGroup. This name is visible to the SelnoRel administrator only. } */; 
    public FlashSale[] Sales /* { FlashSale(s) that belongs to the current group.  } */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.FlashSales.FlashSaleGroup";
        json["FlashSaleGroupId"] = FlashSaleGroupId;
        json["Priority"] = Priority;
        json["Name"] = Name;
        json["Sales"] = Sales;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        // The id and the priority are narrowed from Int64 to Int32. A wrapped priority can change
        // which group is evaluated first.
        this.FlashSaleGroupId = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "FlashSaleGroupId");
        this.Priority = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "Priority");
        this.Name = SafeDeserialisation.GetValueOrDefault<System.String>(json, "Name");
        // The sales are converted by ConvertArray alone, whereas Costs and Rewards inside each
        // FlashSale use the typed bridge.
        object[] nested_Sales = SafeDeserialisation.SafelyToArray<System.Object>(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<System.Object>>(json, "Sales"));
        this.Sales = EvneDorTools.ConvertArray<FlashSale>(nested_Sales);
        base.Deserialise(json);
    }
}

} // end namespace

namespace EvneDor.Store.FlashSales { 

/// <summary>
/// Has no fields of its own, so in the map only "$classname" identifies it.
/// </summary>
[EvneDorDataStructure]
public class FlashSalesRestriction : SelnoRelObject {
    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.FlashSales.FlashSalesRestriction";
    }

    public override void Deserialise(Dictionary<string, object> json) {
        base.Deserialise(json);
    }
    /// <summary>
    /// Whether the requirement of this restriction is met. Derived classes override it; the base always returns true.
    /// </summary>
    public virtual System.Boolean IsRestrictionRequirementMet{
        get {
            return true;
        }
    }
}

} // end namespace

namespace EvneDor.Store.FlashSales { 

[EvneDorDataStructure]
public class FlashSale : SelnoRelObject {
    public System.Int32 FlashSaleId /* { An incremental Id of this FlashSale. This will be dynamically set unless there is a reason it needs to be a certain value } */; 
    public System.Boolean SaleEnabled /* { If true, it is available and can be bought from the store } */; 
    /// <summary>
    /// The "friendly name" of this item.
    /// </summary>
    public string Name /* { The "friendly name" of this item. } */; 
    public System.Int32 OriginalItemId /* { The ItemId of the item when it was originally created. } */; 
    public System.String OriginalItemDisplayName /* { When a flash sale is created, you can set a new name for the sale item } */; 
    public System.Int32 Priority /* { The priority value - flash sales with higher priority will be evaluated first. } */; 
    public FlashSalesRestriction[] Restrictions /* { FlashSalesRestriction(s) that are to be met to show the current FlashSale. If there are multiple restrictions, they must all be met. } */; 
    public EvneDor.Store.Core.StoreCostPackage[] Costs /* { The cost for purchasing the item, if multiple costs are in the array, the player must select one to use. } */; 
    public EvneDor.Store.Core.StoreRewardPackage[] Rewards /* { The rewards for this flash sale } */; 
    public System.Int64 StartTime /* { The start time of this flash sale } */; 
    public System.Int64 EndTime /* { The end time. } */; 
    public System.Int32 GraceTime /* { Number of seconds that a player may claim the reward of a Flash Sale. Either as nothing or already earned by completing the end condition. For example:  If a flash sale has an end time of 10 minutes, but a 60 second grace period, the user will have an extra minute to complete the required criteria, i.e. before the sale ends, they only have 10 minutes to earn the total kills they need, but then another minute afterwards to claim their prize. } */; 
    public System.Int32 RecurrenceTime /* { The cool off time in seconds before the flash sale repeats } */; 
    public System.Int32 RecurrenceTotal /* { How many times a flash sale can be recurrent before showing \'Missed\' notifications } */; 
    public System.Int32 PurchaseTotal /* { How many instances that one flash sale could be purchased } */; 
    public System.Boolean MissedNotification /* { Notification of missed state will appear, if true. } */; 
    public System.Int32 DisplayNotificationDialogMaxTimes /* { Max number that a \'missed state\' notification could appear} */; 
    public System.Int32 ClientDelay /* { Client delay } */; 
    public NotificationInformation DialogInfo /* { Information about this Flash Sale's lapsed dialog } */; 
    public BannerInformation BannerInfo /* { Information about this Flash Sale's Banner } */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.FlashSales.FlashSale";
        json["FlashSaleId"] = FlashSaleId;
        json["SaleEnabled"] = SaleEnabled;
        json["Name"] = Name;
        json["OriginalItemId"] = OriginalItemId;
        json["OriginalItemDisplayName"] = OriginalItemDisplayName;
        json["Priority"] = Priority;
        json["Restrictions"] = Restrictions;
        json["Costs"] = Costs;
        json["Rewards"] = Rewards;
        json["StartTime"] = StartTime;
        json["EndTime"] = EndTime;
        json["GraceTime"] = GraceTime;
        json["RecurrenceTime"] = RecurrenceTime;
        json["RecurrenceTotal"] = RecurrenceTotal;
        json["PurchaseTotal"] = PurchaseTotal;
        json["MissedNotification"] = MissedNotification;
        json["DisplayNotificationDialogMaxTimes"] = DisplayNotificationDialogMaxTimes;
        json["ClientDelay"] = ClientDelay;
        json["DialogInfo"] = DialogInfo;
        json["BannerInfo"] = BannerInfo;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        // The id fields read in this method are narrowed from Int64 to Int32 and wrap around
        // outside that range.
        this.FlashSaleId = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "FlashSaleId");
        this.SaleEnabled = SafeDeserialisation.GetValueOrDefault<System.Boolean>(json, "SaleEnabled");
        this.Name = SafeDeserialisation.GetValueOrDefault<System.String>(json, "Name");
        this.OriginalItemId = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "OriginalItemId");
        this.OriginalItemDisplayName = SafeDeserialisation.GetValueOrDefault<System.String>(json, "OriginalItemDisplayName");
        this.Priority = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "Priority");
        // Restrictions take the untyped path, while Costs and Rewards below are deserialised
        // against their declared package types.
        object[] nested_Restrictions = SafeDeserialisation.SafelyToArray<System.Object>(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<System.Object>>(json, "Restrictions"));
        this.Restrictions = EvneDorTools.ConvertArray<FlashSalesRestriction>(nested_Restrictions);
        object[] nested_Costs = SelnoRelFullSerialiserBridge.Deserialise(typeof(EvneDor.Store.Core.StoreCostPackage), SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<System.Object>>(json, "Costs"));
        this.Costs = EvneDorTools.ConvertArray<EvneDor.Store.Core.StoreCostPackage>(nested_Costs);
        object[] nested_Rewards = SelnoRelFullSerialiserBridge.Deserialise(typeof(EvneDor.Store.Core.StoreRewardPackage), SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<System.Object>>(json, "Rewards"));
        this.Rewards = EvneDorTools.ConvertArray<EvneDor.Store.Core.StoreRewardPackage>(nested_Rewards);
        // StartTime and EndTime are read as Int64 with no cast, so they keep the full range that
        // the Int32 fields lose.
        this.StartTime = SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "StartTime");
        this.EndTime = SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "EndTime");
        // The time and count fields are narrowed to Int32, so a GraceTime of 2147483648 seconds
        // would read back as -2147483648.
        this.GraceTime = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "GraceTime");
        this.RecurrenceTime = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "RecurrenceTime");
        this.RecurrenceTotal = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "RecurrenceTotal");
        this.PurchaseTotal = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "PurchaseTotal");
        this.MissedNotification = SafeDeserialisation.GetValueOrDefault<System.Boolean>(json, "MissedNotification");
        this.DisplayNotificationDialogMaxTimes = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "DisplayNotificationDialogMaxTimes");
        this.ClientDelay = (System.Int32) SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "ClientDelay");
        // The explicit cast throws InvalidCastException if ConvertObject returns any other type. A
        // null result passes through and leaves DialogInfo null.
        this.DialogInfo = (NotificationInformation)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.Dictionary<System.String, System.Object>>(json, "DialogInfo"));
        // The cast behaves as it does for DialogInfo: another type throws, and null leaves
        // BannerInfo null.
        this.BannerInfo = (BannerInformation)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.Dictionary<System.String, System.Object>>(json, "BannerInfo"));
        base.Deserialise(json);
    }

}

} // end namespace

namespace EvneDor.Store.FlashSales { 

[EvneDorDataStructure]
public class NotificationInformation : SelnoRelObject {
    public System.String Title /* { The title of the Notification. } */; 
    public System.String Message /* { Notification message } */; 
    public System.String MediaURL /* { An url to be used to set up an image into the Notification } */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.FlashSales.NotificationInformation";
        json["Title"] = Title;
        json["Message"] = Message;
        json["MediaURL"] = MediaURL;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        this.Title = SafeDeserialisation.GetValueOrDefault<System.String>(json, "Title");
        this.Message = SafeDeserialisation.GetValueOrDefault<System.String>(json, "Message");
        this.MediaURL = SafeDeserialisation.GetValueOrDefault<System.String>(json, "MediaURL");
        base.Deserialise(json);
    }
}

} // end namespace

namespace EvneDor.Store.FlashSales { 

[EvneDorDataStructure]
public class BannerInformation : SelnoRelObject {
    public System.String Message /* { Banner message } */; 
    public System.String MediaURL /* { An url to be used to set up an image into the Banner } */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.FlashSales.BannerInformation";
        json["Message"] = Message;
        json["MediaURL"] = MediaURL;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        this.Message = SafeDeserialisation.GetValueOrDefault<System.String>(json, "Message");
        this.MediaURL = SafeDeserialisation.GetValueOrDefault<System.String>(json, "MediaURL");
        base.Deserialise(json);
    }
}

} // end namespace

namespace EvneDor.Store.RewardCode { 

[EvneDorDataStructure]
public class RedeemRewardCode : SelnoRelRequest {
    /// <summary>
    /// A RewardCode is a special mathematical string which is used to track the original
    /// source of metric data for purchases. Check SelnoRel documentation for more information
    /// about RewardCodes.
    /// </summary>
    public string RewardCode /* { A RewardCode is a special mathematical string which is used to track the original source of metric data for purchases. Check SelnoRel documentation for more information about RewardCodes.} */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.RewardCode.RedeemRewardCode";
        json["RewardCode"] = this.RewardCode;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        this.RewardCode = SafeDeserialisation.GetValueOrDefault<System.String>(json, "RewardCode");
        base.Deserialise(json);
    }
}

} // end namespace

namespace EvneDor.Store.RewardCode { 

[EvneDorDataStructure]
public class RedeemRewardCodeResponse : SelnoRelResponse {
    /// <summary>
    /// Items or metadata delivered to the purchasing user.
    /// </summary>
    public Core.StoreItem[] RewardItems /* { Items or metdata delivered to the purchasing user. } */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.RewardCode.RedeemRewardCodeResponse";
        json["RewardItems"] = RewardItems;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        var temp_RewardItems = SelnoRelFullSerialiserBridge.Deserialise(typeof(EvneDor.Store.Core.StoreItem), SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<System.Object>>(json, "RewardItems"));
        this.RewardItems = EvneDorTools.ConvertArray<EvneDor.Store.Core.StoreItem>(temp_RewardItems);
        base.Deserialise(json);
    }
}

} // end namespace

namespace EvneDor.Store.RewardCode { 

[EvneDorDataStructure]
public class NoSuchRewardCode : SelnoRelError {

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.Store.RewardCode.NoSuchRewardCode";
        // From : SelnoRelError
        json["message"] = message;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        // message is read here and then handed to base.Deserialise with the same map.
        this.message = SafeDeserialisation.GetValueOrDefault<System.String>(json, "message");
        base.Deserialise(json);
    }
}

} // end namespace

namespace EvneDor.UserAccount.Common { 

[EvneDorDataStructure]
public class BasicSocialUserInformation : SelnoRelObject {
    /// <summary>
    /// Unique Id for this user.
    /// </summary>
    public string Identifier /* { Unique Id for this user} */; 
    /// <summary>
    /// The public display name.
    /// </summary>
    public string DisplayName /* { The public display name for this user } */; 
    /// <summary>
    /// The User's provided profile image url.
    /// </summary>
    public string ImageUrl /* { The User's provided profile image url } */; 
    /// <summary>
    /// Id of the user within the network (e.g Facebook AppUserId)
    /// </summary>
    public string NetworkUserId /* { Id of the user within the network (e.g Facebook AppUserId) } */; 
    /// <summary>
    /// The network platform name.
    /// </summary>
    public string Network /* { The network platform name. } */; 
    /// <summary>
    /// Image is neither written nor read by the map methods, so it does not survive a round trip.
    /// On a new instance it stays null after Deserialise until something else sets it.
    /// </summary>
    public UnityEngine.Texture2D Image /* { A image of the user profile } */; 

    protected override void SerialiseMembers(Dictionary<string, object> json) {
        base.SerialiseMembers(json);
        json["$classname"] = "EvneDor.UserAccount.Common.BasicSocialUserInformation";
        json["Identifier"] = Identifier;
        json["DisplayName"] = DisplayName;
        json["ImageUrl"] = ImageUrl;
        json["NetworkUserId"] = NetworkUserId;
        json["Network"] = Network;
    }

    public override void Deserialise(Dictionary<string, object> json) {
        this.Identifier = SafeDeserialisation.GetValueOrDefault<System.String>(json, "Identifier");
        this.DisplayName = SafeDeserialisation.GetValueOrDefault<System.String>(json, "DisplayName");
        this.ImageUrl = SafeDeserialisation.GetValueOrDefault<System.String>(json, "ImageUrl");
        this.NetworkUserId = SafeDeserialisation.GetValueOrDefault<System.String>(json, "NetworkUserId");
        this.Network = SafeDeserialisation.GetValueOrDefault<System.String>(json, "Network");
        base.Deserialise(json);
    }
}

} // end namespace
