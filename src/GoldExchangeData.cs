/// <summary>
/// One row of the gold exchange: gold nuggets traded for a money type or for a farm resource.
/// </summary>
public class GoldExchangeData
{
    public enum ExchangeTypes
    {
        Money,
        Resource
    }

    private readonly ExchangeTypes exchangeType;
    private readonly MoneyTypes moneyType;
    private readonly FarmResourceType resourceType;

    public GoldExchangeData(MoneyTypes moneyType)
    {
        exchangeType = ExchangeTypes.Money;
        this.moneyType = moneyType;
    }

    public GoldExchangeData(FarmResourceType resourceType)
    {
        exchangeType = ExchangeTypes.Resource;
        this.resourceType = resourceType;
    }

    public ExchangeTypes ExchangeType => exchangeType;

    public MoneyTypes MoneyType => moneyType;

    public FarmResourceType ResourceType => resourceType;

    /// <summary>
    /// With isTheExchangeRateForGold the rate is the nuggets paid for one item; otherwise it is
    /// the items given for one nugget.
    /// </summary>
    public int GetExchangeRate(out bool isTheExchangeRateForGold)
    {
        if (exchangeType == ExchangeTypes.Money)
        {
            return GameGlobals.GetGoldNuggetExchangeRate(moneyType, out isTheExchangeRateForGold);
        }
        isTheExchangeRateForGold = false;
        return GameGlobals.GetGoldNuggetExchangeRate(resourceType);
    }

    public string GetSnippet()
    {
        if (exchangeType == ExchangeTypes.Money)
        {
            return Localization.GetSnippet("{" + moneyType + "}");
        }
        return FarmHelper.GetSnippet(resourceType);
    }

    /// <summary>
    /// The exchange type goes in the high byte and the money or resource type in the low byte.
    /// </summary>
    public short EncodeToShort()
    {
        int type = exchangeType == ExchangeTypes.Money ? (int)moneyType : (int)resourceType;
        return (short)(((int)exchangeType << 8) | (type & 0xFF));
    }

    public static GoldExchangeData DecodeFromShort(short value)
    {
        int type = value & 0xFF;
        if ((ExchangeTypes)(value >> 8) == ExchangeTypes.Money)
        {
            return new GoldExchangeData((MoneyTypes)type);
        }
        return new GoldExchangeData((FarmResourceType)type);
    }
}
