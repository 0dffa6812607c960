/// <summary>
/// The command an item stands for; read only as a sort key (Item.cs).
/// </summary>
public enum CommandType
{
}
