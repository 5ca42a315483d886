/// <summary>
/// Currencies Coins, Bills, Medals and Tickets, numbered 0 to 3; Count is 4.
/// </summary>
public enum MoneyTypes { Coins, Bills, Medals, Tickets, Count }
