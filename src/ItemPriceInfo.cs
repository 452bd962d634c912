using System.Collections.Generic;
using System;

[Serializable]
public class ItemPriceInfo
{
    public string name;

    public int timesSold;

    public int soldThisRun;

    //popularity in shop
    public enum Popularity { None, Low, Neutral, Popular };
    public Popularity popularity;
    //store the price user chose for an item for a shopper valoration 
    public int[] lastPricePerOpinion;
    //shows the colors under the item in window
    public int lastSetPrice;

    //bad popularity last one item this runs
    public int cyclesToReset;
    //if the item is sold fast we store one ok sell 
    public int cyclesToUpgradePopularity;

    public ItemPriceInfo(string name)
    {
        this.name = name;
        timesSold = 0;
        soldThisRun = 0;
        lastSetPrice = 0;
        popularity = Popularity.None;
        lastPricePerOpinion = new int[Enum.GetNames(typeof(ItemPriceValoration)).Length];
    }
}

[Serializable]
public class ItemPriceManagerInfo
{
    public int runsToEndCycle;
    public List<ItemPriceInfo> itemPrizeInfos;

    public ItemPriceManagerInfo(int cyclesToResetPopularity)
    {
        runsToEndCycle = cyclesToResetPopularity;
        itemPrizeInfos = new List<ItemPriceInfo>();
    }
    public ItemPriceManagerInfo()
    {
        runsToEndCycle = 0;
        itemPrizeInfos = new List<ItemPriceInfo>();
    }
}
