/// <summary>
/// Where an online match stands, as Fox reports it to the lobby and the handshake.
/// </summary>
public enum RoomStatus
{
    None,
    FindGame,
    Connecting,
    Active,
    Refuse
}
