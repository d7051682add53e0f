/*
 * Tests the store model and the JSON layer. Store fronts go through Serialise, Json.Deserialize
 * and EvneDorTools.ConvertObject and come back as the same package types. StoreDataEncrypter and
 * the Encrypt methods round-trip values. Serialise writes nested values under any culture and
 * rejects objects without a classname. BasicSelnoRelter.HandleResponses pairs the entries of a
 * reply's "r" array with a batch of requests by index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EvneDor;
using EvneDor.Elrotra.StoreItems;
using EvneDor.MiniJSON;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using EvneDor.Store.RewardCode;
using Xunit;

public class SerialisationTests
{
    /// <summary>
    /// One item with two costs and five different rewards, so each concrete package type is
    /// covered; later tests index the lists by these positions.
    /// </summary>
    private static StoreFront SampleFront()
    {
        return new StoreFront
        {
            StoreFrontId = 3,
            Name = "Main",
            Items = new[]
            {
                new StoreItem
                {
                    ItemId = 12, Name = "Sword", ItemEnabled = true, DiscountValue = 0.5f,
                    Costs = new StoreCostPackage[] { new CoinPackage { Coins = 100 }, new InAppPurchaseCost { iOS = "com.sword", GooglePlay = "sword", Amazon = "sword.a" } },
                    Rewards = new StoreRewardPackage[]
                    {
                        new MagnetUpgrade { Level = 2 },
                        new ThemeRewardPackage { Theme = "Forest" },
                        new CraftableRewardPackage { Parts = new[] { new CraftablePossibility { RewardCount = 2, Rarity = "Rare", MaxCap = 5 } } },
                        new CraftableSpecificRewardPackage { Parts = new[] { new CraftableSpecific { CraftableName = "Hilt", Count = 1 } } },
                        new EvneDor.Store.Core.ItemReferenceReward { ItemRef = "UPGRADE_1", StoreRef = "Main" },
                    },
                },
            },
        };
    }

    [Fact]
    public void StoreFrontKeepsItsPackagesThroughSerialiseAndBack()
    {
        // Serialise writes $classname entries, and the assertions below expect every package back
        // as its own concrete type at its original index.
        var back = (StoreFront)EvneDorTools.ConvertObject((Dictionary<string, object>)Json.Deserialize(SampleFront().Serialise()));

        Assert.Equal("StoreFront 'Main' (#3)", StoreFront.GetHeaderTextForCollapsedItem(back));
        StoreItem item = back.Items.Single();
        Assert.Equal("StoreItem 'Sword' (#12)", StoreItem.GetHeaderTextForCollapsedItem(item));
        Assert.Equal(0.5f, item.DiscountValue);
        Assert.Equal(100, Assert.IsType<CoinPackage>(item.Costs[0]).Coins);
        Assert.Equal("sword.a", Assert.IsType<InAppPurchaseCost>(item.Costs[1]).Amazon);
        Assert.Equal(2, Assert.IsType<MagnetUpgrade>(item.Rewards[0]).Level);
        Assert.Equal("Forest", Assert.IsType<ThemeRewardPackage>(item.Rewards[1]).Theme);
        Assert.Equal("Rare", Assert.IsType<CraftableRewardPackage>(item.Rewards[2]).Parts.Single().Rarity);
        Assert.Equal("Hilt", Assert.IsType<CraftableSpecificRewardPackage>(item.Rewards[3]).Parts.Single().CraftableName);
        Assert.Equal("UPGRADE_1", Assert.IsType<EvneDor.Store.Core.ItemReferenceReward>(item.Rewards[4]).ItemRef);
        Assert.Null(StoreFront.GetHeaderTextForCollapsedItem(null));
        // The test expects an item and a front made for the editor not to get the same id.
        Assert.NotEqual(StoreItem.OnInstanceAddedToSelnoRelEditor().ItemId, StoreFront.OnInstanceAddedToSelnoRelEditor().StoreFrontId);
    }

    [Fact]
    public void ValuesRoundTripThroughStoreDataEncrypterAndEncrypt()
    {
        Assert.Equal("secret", StoreDataEncrypter.Decrypt(StoreDataEncrypter.Encrypt("secret", "key"), "key"));
        // Encrypt must change the text, so the round trip above is not just passing the value
        // through.
        Assert.NotEqual("secret", StoreDataEncrypter.Encrypt("secret", "key"));
        Assert.Equal(1234, StoreDataEncrypter.Decrypt(StoreDataEncrypter.Encrypt(1234, 77), 77));

        StoreFront front = SampleFront();
        // Encrypt works on the front in place; afterwards the decrypted fields are expected to
        // hold the original values while public fields such as iOS hold the encrypted form.
        front.Encrypt();
        StoreItem item = front.Items[0];
        var coins = (CoinPackage)item.Costs[0];
        var purchase = (InAppPurchaseCost)item.Costs[1];
        var reference = (EvneDor.Store.Core.ItemReferenceReward)item.Rewards[4];
        Assert.Equal(100, coins.decryptedCoins);
        Assert.Equal("com.sword", purchase.decryptediOS);
        Assert.NotEqual("com.sword", purchase.iOS);
        Assert.Equal("Main", reference.decryptedStoreRef);
        Assert.Equal(2, ((MagnetUpgrade)item.Rewards[0]).decryptedLevel);
    }

    /// <summary>
    /// Writes its own $classname and one untyped Value, so the test controls exactly what Serialise
    /// must nest.
    /// </summary>
    private class Nested : SelnoRelObject
    {
        public object Value;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            json["$classname"] = "Nested";
            json["Value"] = Value;
        }
    }

    /// <summary>
    /// Sets no $classname, which Serialise is expected to reject with an exception.
    /// </summary>
    private class Nameless : SelnoRelObject
    {
    }

    [Fact]
    public void SerialiseWritesNestedValuesAndNeedsAClassname()
    {
        // The array mixes quotes, backslashes, control characters, a float, a bool, null, a
        // dictionary, a list inside another Nested and a double.
        var value = new Nested
        {
            Value = new object[] { "q\"b\\n\n\t", 1.5f, true, null, new Dictionary<string, object> { { "k", 7L } }, new Nested { Value = new List<object> { 2 } }, 2.25 },
        };
        // A device locale with a decimal comma leaves the JSON's numbers as they are.
        CultureInfo locale = CultureInfo.CurrentCulture;
        // German culture formats 1.5 as "1,5"; the culture is switched only around Serialise and
        // put back before Json.Deserialize runs.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        string json = value.Serialise();
        CultureInfo.CurrentCulture = locale;

        var parsed = (List<object>)((Dictionary<string, object>)Json.Deserialize(json))["Value"];
        Assert.Equal("q\"b\\n\n\t", parsed[0]);
        // Json.Deserialize gives fractional numbers back as double and whole numbers as long, so
        // 1.5f reads as 1.5 and the int 2 as 2L.
        Assert.Equal(1.5, parsed[1]);
        Assert.Equal(true, parsed[2]);
        Assert.Null(parsed[3]);
        Assert.Equal(7L, ((Dictionary<string, object>)parsed[4])["k"]);
        Assert.Equal(new List<object> { 2L }, ((Dictionary<string, object>)parsed[5])["Value"]);
        Assert.Equal(2.25, parsed[6]);
        // Assert.Throws checks the exact type, so Serialise must throw a plain Exception, not a
        // subclass.
        Assert.Throws<Exception>(() => new Nameless().Serialise());
    }

    [Fact]
    public void RepliesAreMatchedToRequestsByPosition()
    {
        var netter = new BasicSelnoRelter(new List<string> { "127.0.0.1:9" });
        var requests = new SelnoRelRequest[] { new RedeemRewardCode(), new RedeemRewardCode(), new RedeemRewardCode() };

        netter.HandleResponses("{\"r\":[{\"$classname\":\"EvneDor.Store.RewardCode.RedeemRewardCodeResponse\",\"RewardItems\":[{\"$classname\":\"EvneDor.Store.Core.StoreItem\",\"Name\":\"Gems\"}]},"
            + "{\"$classname\":\"No.Such.Reply\"},{\"$classname\":\"EvneDor.Store.RewardCode.NoSuchRewardCode\",\"message\":\"bad code\"}]}", requests, netter.defaultOptions);

        Assert.Equal("Gems", Assert.IsType<RedeemRewardCodeResponse>(requests[0].selnorelResponse).RewardItems.Single().Name);
        // An entry whose classname matches no type leaves its request with neither a response nor
        // an error.
        Assert.Null(requests[1].selnorelResponse);
        Assert.Null(requests[1].selnorelError);
        // A known error class in the reply goes to selnorelError instead of selnorelResponse.
        Assert.Equal("bad code", Assert.IsType<NoSuchRewardCode>(requests[2].selnorelError).message);
    }

    /// <summary>
    /// Text that is not JSON and JSON without an "r" array are both expected to fail every request
    /// in the batch with a message starting "Fatal Error".
    /// </summary>
    [Theory]
    [InlineData("not json")]
    [InlineData("{\"x\":[]}")]
    public void AReplyWithoutResultsGivesEveryRequestAnError(string reply)
    {
        var netter = new BasicSelnoRelter(new List<string> { "127.0.0.1:9" });
        var requests = new SelnoRelRequest[] { new RedeemRewardCode(), new RedeemRewardCode() };

        netter.HandleResponses(reply, requests, netter.defaultOptions);

        Assert.All(requests, request => Assert.StartsWith("Fatal Error", request.selnorelError.message));
    }
}
