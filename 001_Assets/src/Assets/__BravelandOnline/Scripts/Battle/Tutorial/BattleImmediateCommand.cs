/*
 * Describes a one-shot battle command that has a type and an integer payload, and tracks
 * completion through Complete. It is stored in JSON as "t" for the type and "i" for the amount.
 * BuyMana is the only type the JSON methods handle. ReadJson returns null for any other type, and
 * WriteJson writes only "t" for it.
 */
using BravelandOnline.Core;

using LitJson;

using UnityEngine;

public class BattleImmediateCommand : ICompletable
{
    public bool IsCompleted { get; private set; }
    public bool IsSuccessful { get; private set; }

    public BattleImmediateCommandType type;
    public int intValue;

    /// <summary>
    /// Can be called more than once; the success value from the last call is the one kept.
    /// </summary>
    public void Complete(bool success)
    {
        IsSuccessful = success;
        IsCompleted = true;
    }

    public static BattleImmediateCommand BuyMana(int amount)
    {
        return new BattleImmediateCommand()
        {
            type = BattleImmediateCommandType.BuyMana,
            intValue = amount
        };
    }

    public static BattleImmediateCommand ReadJson(JObject json)
    {
        var cmd = (BattleImmediateCommandType)json.Int("t");

        switch (cmd)
        {
            case BattleImmediateCommandType.BuyMana:
                return BuyMana(json.Int("i"));
        }

        return null;
    }

    public void WriteJson(JObject json)
    {
        json["t"] = (int)type;

        var cmd = this.type;

        switch (cmd)
        {
            case BattleImmediateCommandType.BuyMana:
                json["i"] = intValue;
                break;
        }
    }
}
