/*
 * Holds amounts of four currencies as signed 64-bit counts and provides arithmetic, affordability
 * checks, serialization and display text for them. Purchases go through CanBuy and TryBuy, which
 * compare and subtract every currency together, while HowManyCanBuy divides each currency
 * separately. JSON and XML use the same key names, and the binary form writes a presence byte
 * followed by the non-zero amounts only. Display text comes from ToStringPretty, which scales an
 * amount into a thousands tier with a letter suffix. ToReducedInt and FromReducedInt pack an
 * amount into one int in a similar tiered way.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.IO;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// As a struct it is copied on assignment, so Set and TryBuy change only the variable they are
/// called on. Calling them on a value returned by a property or read from a readonly field acts on
/// a temporary copy.
/// </summary>
[Serializable]
public struct FarmMoney : IComparable<FarmMoney>
{
    /// <summary>
    /// These names are the JSON property keys and also the XML attribute names read by FromXml, so
    /// changing one affects both saved formats.
    /// </summary>
    public const string JSON_COINS = "Coins";
    public const string JSON_BILLS = "Bills";
    public const string JSON_MEDALS = "Medals";
    public const string JSON_TICKETS = "Tickets";

    [SerializeField] private long coins;
    [SerializeField] private long bills;
    [SerializeField] private long medals;
    [SerializeField] private long tickets;

    public FarmMoney(long coins = 0, long bills = 0, long medals = 0, long tickets = 0)
    {
        this.coins = coins;
        this.bills = bills;
        this.medals = medals;
        this.tickets = tickets;
    }

    public FarmMoney(uint coins, uint bills = 0, uint medals = 0, uint tickets = 0)
    {
        this.coins = coins;
        this.bills = bills;
        this.medals = medals;
        this.tickets = tickets;
    }

    /// <summary>
    /// Initialize the FarmMoney with a value for a specific MoneyType.
    /// </summary>
    /// <param name="type">The MoneyType</param>
    /// <param name="value">The value</param>
    public FarmMoney(MoneyTypes type, long value)
    {
        // A struct constructor must assign every field before it may call an instance method such
        // as Set, which is why all four are zeroed first.
        this.coins = this.bills = this.medals = this.tickets = 0;
        Set(type, value);
    }

    /// <summary>
    /// Because this is a readonly struct field, mutating calls made on it work on a defensive copy,
    /// and it stays at zero.
    /// </summary>
    public static readonly FarmMoney zero = new FarmMoney(0, 0, 0);

    public long Coins => coins;
    public long Bills => bills;
    public long Medals => medals;
    public long Tickets => tickets;

    /// <summary>
    /// Set one of the moneys to the provided value of that type.
    /// </summary>
    /// <param name="type">The MoneyType</param>
    /// <param name="value">The value</param>
    public void Set(MoneyTypes type, long value)
    {
        // An unrecognised MoneyTypes value matches no case and leaves every amount unchanged. Get
        // likewise returns 0 for such a value.
        switch (type)
        {
            case MoneyTypes.Coins: this.coins = value; break;
            case MoneyTypes.Bills: this.bills = value; break;
            case MoneyTypes.Medals: this.medals = value; break;
            case MoneyTypes.Tickets: this.tickets = value; break;
        }
    }

    /// <summary>
    /// Get a specific MoneyType FarmMoney amount
    /// </summary>
    /// <param name="type">The MoneyType</param>
    public long Get(MoneyTypes type)
    {
        switch (type)
        {
            case MoneyTypes.Bills: return this.bills;
            case MoneyTypes.Medals: return this.medals;
            case MoneyTypes.Coins: return this.coins;
            case MoneyTypes.Tickets: return this.tickets;
            default:
                return 0;
        }
    }

    /// <summary>
    /// True only when each balance is at least the matching price. Example: 150 coins and 0 bills
    /// can pay 100 coins, but not 100 coins plus 1 bill.
    /// </summary>
    public bool CanBuy(FarmMoney money)
    {
        return this.coins >= money.coins && this.bills >= money.bills && this.medals >= money.medals && this.tickets >= money.tickets;
    }

    /// <summary>
    /// Divides each balance by its price, skipping currencies priced at 0 or less, and keeps the
    /// smallest quotient, so the scarcest currency limits the count. Example: with 250 coins and 3
    /// bills, a price of 100 coins and 1 bill gives min(250/100, 3/1) = min(2, 3) = 2.
    /// </summary>
    public long HowManyCanBuy(FarmMoney money)
    {
        long min = long.MaxValue;
        if (money.coins > 0)
            min = Math.Min(min, this.coins / money.coins);
        if (money.bills > 0)
            min = Math.Min(min, this.bills / money.bills);
        if (money.medals > 0)
            min = Math.Min(min, this.medals / money.medals);
        if (money.tickets > 0)
            min = Math.Min(min, this.tickets / money.tickets);

        // If min is still long.MaxValue, no currency had a positive price, so the method returns 0
        // instead of an unbounded count.
        if (min == long.MaxValue)
            return 0;
        else
            return min;
    }

    /// <summary>
    /// CanBuy runs first, so a call either deducts all four prices or changes nothing.
    /// </summary>
    public bool TryBuy(FarmMoney money)
    {
        if (!CanBuy(money))
            return false;

        this.coins -= money.coins;
        this.bills -= money.bills;
        this.medals -= money.medals;
        this.tickets -= money.tickets;
        return true;
    }

    /// <summary>
    /// Zero amounts are left out, so empty money becomes an empty object. FromJson defaults missing
    /// keys to 0 and so restores the same value.
    /// </summary>
    public JObject ToJson()
    {
        JObject json = new JObject();
        if (this.coins != 0)
            json.Add(JSON_COINS, this.coins);
        if (this.bills != 0)
            json.Add(JSON_BILLS, this.bills);
        if (this.medals != 0)
            json.Add(JSON_MEDALS, this.medals);
        if (this.tickets != 0)
            json.Add(JSON_TICKETS, this.tickets);
        return json;
    }

    /// <summary>
    /// Writes a named nested object, so the writer must already be inside an open JSON object. Like
    /// the JObject form, it skips zero amounts.
    /// </summary>
    public void ToJson(JsonTextWriter writer, string propertyName)
    {
        writer.WritePropertyName(propertyName);

        writer.WriteStartObject();

        if (this.coins != 0)
            writer.AddProperty(JSON_COINS, this.coins);
        if (this.bills != 0)
            writer.AddProperty(JSON_BILLS, this.bills);
        if (this.medals != 0)
            writer.AddProperty(JSON_MEDALS, this.medals);
        if (this.tickets != 0)
            writer.AddProperty(JSON_TICKETS, this.tickets);

        writer.WriteEndObject();
    }

    public void ToBinary(BinaryWriter writer)
    {
        // Bit 0 marks coins, bit 1 bills, bit 2 medals and bit 3 tickets. Example: 5 coins and 2
        // medals give flags 1 | 4 = 5, followed by two 8-byte values, 17 bytes in all. Zero money
        // is the single byte alone.
        byte hasFlags = (byte)((this.coins != 0 ? 1 : 0) | (this.bills != 0 ? 1 << 1 : 0) | (this.medals != 0 ? 1 << 2 : 0) | (this.tickets != 0 ? 1 << 3 : 0));
        writer.Write(hasFlags);

        if (this.coins != 0)
            writer.Write(this.coins);
        if (this.bills != 0)
            writer.Write(this.bills);
        if (this.medals != 0)
            writer.Write(this.medals);
        if (this.tickets != 0)
            writer.Write(this.tickets);
    }

    public static FarmMoney FromJson(JObject json)
    {
        return new FarmMoney()
        {
            coins = json.ParseLongAttribute(FarmMoney.JSON_COINS, 0),
            bills = json.ParseLongAttribute(FarmMoney.JSON_BILLS, 0),
            medals = json.ParseLongAttribute(FarmMoney.JSON_MEDALS, 0),
            tickets = json.ParseLongAttribute(FarmMoney.JSON_TICKETS, 0)
        };
    }
    /// <summary>
    /// Reads the flag byte written by ToBinary, then one 8-byte value for each set bit, in the same
    /// currency order. A cleared bit leaves that currency at 0.
    /// </summary>
    public static FarmMoney FromBinary(BinaryReader reader)
    {
        FarmMoney money = new FarmMoney();
        byte hasFlags = reader.ReadByte();
        if ((hasFlags & 1) != 0)
            money.coins = reader.ReadInt64();
        if ((hasFlags & 1 << 1) != 0)
            money.bills = reader.ReadInt64();
        if ((hasFlags & 1 << 2) != 0)
            money.medals = reader.ReadInt64();
        if ((hasFlags & 1 << 3) != 0)
            money.tickets = reader.ReadInt64();

        return money;
    }

    public static FarmMoney FromXml(XElement xe)
    {
        return new FarmMoney()
        {
            coins = xe.ParseLongAttribute(FarmMoney.JSON_COINS),
            bills = xe.ParseLongAttribute(FarmMoney.JSON_BILLS),
            medals = xe.ParseLongAttribute(FarmMoney.JSON_MEDALS),
            tickets = xe.ParseLongAttribute(FarmMoney.JSON_TICKETS)
        };
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        ToString(sb);
        return sb.ToString();
    }

    /// <summary>
    /// Packs the chosen currency with the private overload below. FromReducedInt restores it
    /// exactly below 1,000,000 and truncated to whole thousands groups above that.
    /// </summary>
    public int ToReducedInt(MoneyTypes moneyType)
    {
        return ToReducedInt(Get(moneyType));
    }

    /// <summary>
    /// The low 24 bits hold a signed mantissa and the top 8 bits the number of thousands groups
    /// dropped. Shifting left and then right by 8 sign-extends bit 23, so negative mantissas come
    /// back negative, and subtracting nr leaves only the top byte. Example: 1234 + (1 &lt;&lt; 24)
    /// gives nr = 1234 and amountOf1000 = 1, and returns 1,234,000.
    /// </summary>
    public static long FromReducedInt(int value)
    {
        int nr = (value << 8) >> 8;
        byte amountOf1000 = (byte)((value - nr) >> 24);
        long helper = (long)Math.Round(Math.Pow(10, 3 * amountOf1000));
        long originalValue = nr * helper;
        return originalValue;
    }

    /// <summary>
    /// Drops whole thousands groups until the magnitude is below 1,000,000, which fits the signed
    /// 24-bit field, and stores the count in the top byte. Example: 1,234,567 leaves the loop at 2,
    /// is decremented to 1, is divided by 1000 to 1234, and returns 1234 + (1 &lt;&lt; 24).
    /// </summary>
    private int ToReducedInt(long number)
    {
        bool negative = false;
        if (number < 0)
        {
            negative = true;
            number = -number;
        }

        int amountOf1000 = 0;

        long helper = 1;
        // Capped at six passes, so after the decrement below the group count is at most 5 and the
        // divisor at most 10^15.
        for (; amountOf1000 < 6; amountOf1000++)
        {
            helper *= 1000;
            if (number < helper)
                break;
        }

        if (amountOf1000 > 0)
            amountOf1000--;

        helper = 1;
        for (int i = 0; i < amountOf1000; i++)
            helper *= 1000;

        int retVal = (int)(number / helper);
        if (negative)
            retVal *= -1;

        // Adding a negative mantissa borrows from the top byte. FromReducedInt undoes this by
        // sign-extending the low 24 bits.
        return retVal + ((byte)amountOf1000 << 24);
    }

    public static string ToStringPretty(long number, bool showPlusIcon = false)
    {
        StringBuilder sb = new StringBuilder();
        ToStringPretty(number, sb, showPlusIcon);
        return sb.ToString();
    }

    /// <summary>
    /// Writes the sign, then the magnitude scaled by 10^(3n) with suffix K, M, B, T or Q for tiers
    /// 1 to 5. Tier 0, under 1000, prints whole numbers. Higher tiers print 1 decimal when the
    /// scaled value is 100 or more and 2 otherwise. Example: 1,500 gives 1500 + 500 &lt; 1,000,000
    /// at n = 1, so it becomes 1.5 with 2 decimals and a K. Zero never gets a plus sign.
    /// </summary>
    public static void ToStringPretty(long number, StringBuilder sb, bool showPlusIcon)
    {
        if (number < 0)
        {
            sb.Append('-');
            number = -number;
        }
        else if (number > 0 && showPlusIcon)
        {
            sb.Append('+');
        }

        int nrOfCharacters = 0;
        // Adding half the lower power pushes values that would round up to 1000 into the next tier. For
        // example, 999,500 would become "999.5K" alone but moves up to show "1.00M".
        for (; nrOfCharacters < 6; nrOfCharacters++)
        {
            long targetValue = (long)Math.Round((float)Math.Pow(10, 3 * (nrOfCharacters + 1)));
            long minTargetValue = (long)Math.Round((float)Math.Pow(10, 3 * nrOfCharacters));
            if (number + minTargetValue / 2 < targetValue)
                break;
        }

        char? addSuffix = null;
        long divideBy = (long)Math.Round((float)Math.Pow(10, 3 * nrOfCharacters));
        switch (nrOfCharacters)
        {
            case 0: break;
            case 1: addSuffix = 'K'; break;
            case 2: addSuffix = 'M'; break;
            case 3: addSuffix = 'B'; break;
            case 4: addSuffix = 'T'; break;
            case 5: addSuffix = 'Q'; break;
            // The loop ends at 6 at most, so this branch only ever yields 'a'.
            default: addSuffix = (char)('a' + nrOfCharacters - 6); break;
        }
        float devidedValue = (float) number / divideBy;

        int decimals;
        if (nrOfCharacters == 0) { decimals = 0; }
        else if (devidedValue >= 100) { decimals = 1; }
        else if (devidedValue >= 10) { decimals = 2; }
        else { decimals = 2; }

        if (nrOfCharacters > 0) // every character besides no character at all, must round the final value
        {
            // The value is non-negative here, so away-from-zero rounding sends halves upward.
            devidedValue = (float)Math.Round(devidedValue, decimals, MidpointRounding.AwayFromZero);
        }
        sb.AppendNumber(devidedValue, decimals);

        if (nrOfCharacters > 0)
            sb.Append(addSuffix.Value);
    }

    public void ToStringPretty(MoneyTypes type, StringBuilder sb, bool showPlusIcon = false)
    {
        ToStringPretty(Get(type), sb, showPlusIcon);
    }

    /// <summary>
    /// Lists each non-zero currency in the order coins, bills, medals, tickets, each pretty-printed
    /// and followed by its localized snippet, with single spaces between entries. When all four are
    /// 0 it writes 0 with the coins snippet, so the text is never empty.
    /// </summary>
    public void ToString(StringBuilder sb, bool showPlusIcon = false)
    {
        bool startedAppending = false;
        if (this.coins != 0)
        {
            ToStringPretty(this.coins, sb, showPlusIcon);
            sb.Append(Localization.GetSnippet("{Coins}"));
            startedAppending = true;
        }
        if (this.bills != 0)
        {
            if (startedAppending)
                sb.Append(' ');
            ToStringPretty(this.bills, sb, showPlusIcon);
            sb.Append(Localization.GetSnippet("{Bills}"));
            startedAppending = true;
        }
        if (this.medals != 0)
        {
            if (startedAppending)
                sb.Append(' ');
            ToStringPretty(this.medals, sb, showPlusIcon);
            sb.Append(Localization.GetSnippet("{Medals}"));
            startedAppending = true;
        }
        if (this.tickets != 0)
        {
            if (startedAppending)
                sb.Append(' ');
            ToStringPretty(this.tickets, sb, showPlusIcon);
            sb.Append(Localization.GetSnippet("{Tickets}"));
            startedAppending = true;
        }

        if (this.medals == 0 && this.bills == 0 && this.coins == 0 && this.tickets == 0)
        {
            sb.AppendNumber(0);
            sb.Append(Localization.GetSnippet("{Coins}"));
        }
    }

    /// <summary>
    /// Addition and subtraction work per currency with no bounds, so results may be negative.
    /// </summary>
    public static FarmMoney operator +(FarmMoney money1, FarmMoney money2)
    {
        return new FarmMoney(money1.coins + money2.coins, money1.bills + money2.bills, money1.medals + money2.medals, money1.tickets + money2.tickets);
    }

    public static FarmMoney operator -(FarmMoney money1, FarmMoney money2)
    {
        return new FarmMoney(money1.coins - money2.coins, money1.bills - money2.bills, money1.medals - money2.medals, money1.tickets - money2.tickets);
    }

    /// <summary>
    /// long times float is computed as float, and Math.Round uses its default round-half-to-even
    /// rule. Example: 5 coins times 0.5f is 2.5, which rounds to 2.
    /// </summary>
    public static FarmMoney operator *(FarmMoney money1, float value)
    {
        return new FarmMoney(
            (long)Math.Round(money1.coins * value),
            (long)Math.Round(money1.bills * value),
            (long)Math.Round(money1.medals * value),
            (long)Math.Round(money1.tickets * value));
    }

    /// <summary>
    /// Each currency is rounded up, so a split never comes out lower. Example: 10 coins / 3f is
    /// 3.33, which gives 4.
    /// </summary>
    public static FarmMoney operator /(FarmMoney money1, float value)
    {
        return new FarmMoney(
            (long)Math.Ceiling(money1.coins / value),
            (long)Math.Ceiling(money1.bills / value),
            (long)Math.Ceiling(money1.medals / value),
            (long)Math.Ceiling(money1.tickets / value));
    }

    public static FarmMoney operator -(FarmMoney money)
    {
        return new FarmMoney(
            -money.coins,
            -money.bills,
            -money.medals,
            -money.tickets);
    }

    public static bool operator ==(FarmMoney money1, FarmMoney money2)
    {
        return money1.coins == money2.coins && money1.bills == money2.bills
            && money1.medals == money2.medals && money1.tickets == money2.tickets;
    }


    public static bool operator !=(FarmMoney money1, FarmMoney money2)
    {
        return money1.coins != money2.coins || money1.bills != money2.bills
            || money1.medals != money2.medals || money1.tickets != money2.tickets;
    }

    /// <summary>
    /// Orders by tickets, then medals, bills and coins, looking at each only when all the earlier
    /// ones are equal. Example: 1 ticket and 0 coins sorts above 0 tickets and 1,000,000 coins.
    /// </summary>
    public int CompareTo(FarmMoney m1)
    {
        if (tickets != m1.tickets)
            return tickets.CompareTo(m1.tickets);

        if (medals != m1.medals)
            return medals.CompareTo(m1.medals);

        if (bills != m1.bills)
            return bills.CompareTo(m1.bills);

        if (coins != m1.coins)
            return coins.CompareTo(m1.coins);

        return 0;
    }
}
