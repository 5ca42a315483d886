/*
 * Tracks one resource type's current amount against a cap, with methods that raise or lower either
 * value. Raising the amount is clamped to the cap, and lowering either value is floored at 0. The
 * three values are read and written as JSON or binary.
 */
using System;
using System.IO;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class FarmResourceStorage
{
    public const string JSON_RESOURCE = "Resource";
    public const string JSON_AMOUNT = "Amount";
    public const string JSON_MAX = "Max";

    private FarmResourceType resource;
    private long amount;
    private long maxValue;

    public FarmResourceStorage(FarmResourceType resource, long amount, long maxValue)
    {
        this.resource = resource;
        this.amount = amount;
        this.maxValue = maxValue;
    }


    /// <summary>
    /// Used by FromBinary and FromJson, which fill the fields directly.
    /// </summary>
    private FarmResourceStorage()
    {
    }

    public FarmResourceType Resource => resource;

    public long Amount => amount;

    public long MaxValue => maxValue;

    /// <summary>
    /// The filled fraction of the cap. Example: 30 of 120 gives 0.25.
    /// </summary>
    public float Progress => (float)amount / (float)maxValue;
    public bool IsMaxedOut => amount >= maxValue;

    /// <summary>
    /// Raises only the cap; the stored amount stays the same.
    /// </summary>
    public void IncreaseMaxValue(long amount)
    {
        maxValue += amount;
    }

    /// <summary>
    /// Floors the cap at 0, then clamps the amount to the new cap. Example: cap 100 and amount 80,
    /// lowered by 50, gives cap 50 and amount 50.
    /// </summary>
    public void DecreaseMaxValue(long amount)
    {
        if (maxValue < amount)
            maxValue = 0;
        else
            maxValue -= amount;

        this.amount = Math.Min(this.amount, this.maxValue);
    }

    public void IncreaseAmount(long amount)
    {
        // Adds and then clamps to the cap. Example: amount 80 with cap 100, plus 50, becomes 100
        // and the extra 30 is lost.
        this.amount = Math.Min(this.amount + amount, maxValue);
    }

    public void DecreaseAmount(long amount)
    {
        // Removing more than is stored leaves 0 rather than a negative amount.
        if (this.amount < amount)
            this.amount = 0;
        else
            this.amount -= amount;
    }

    public JObject ToJson()
    {
        JObject json = new JObject();
        
        json.Add(JSON_RESOURCE, (int)resource);
        json.Add(JSON_AMOUNT, amount);
        json.Add(JSON_MAX, maxValue);

        return json;
    }

    public void ToJson(JsonTextWriter writer)
    {
        writer.WriteStartObject();

        writer.AddProperty(JSON_RESOURCE, (int)resource);
        writer.AddProperty(JSON_AMOUNT, amount);
        writer.AddProperty(JSON_MAX, maxValue);

        writer.WriteEndObject();
    }

    public void ToBinary(BinaryWriter writer)
    {
        // Writes the type as one byte, then the amount and the cap as 8-byte values; FromBinary
        // reads them in the same order.
        writer.Write((byte)resource);
        writer.Write(amount);
        writer.Write(maxValue);
    }

    public static FarmResourceStorage FromBinary(BinaryReader reader)
    {
        FarmResourceStorage storage = new FarmResourceStorage();
        storage.resource = (FarmResourceType)reader.ReadByte();
        storage.amount = reader.ReadInt64();
        storage.maxValue = reader.ReadInt64();

        return storage;
    }

    public static FarmResourceStorage FromJson(JObject json)
    {
        FarmResourceStorage resource = new FarmResourceStorage();

        resource.resource = (FarmResourceType)json.ParseIntAttribute(JSON_RESOURCE, 0);
        resource.amount = json.ParseLongAttribute(JSON_AMOUNT, 0);
        resource.maxValue = json.ParseLongAttribute(JSON_MAX, 0);

        return resource;
    }

    /// <summary>
    /// Lets a storage stand in for its amount; converting a null reference throws.
    /// </summary>
    public static implicit operator long(FarmResourceStorage value)
    {
        return value.Amount;
    }
}
