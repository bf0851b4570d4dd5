/// <summary>
/// A game board that GeneralBoard drives. A null or empty state starts a new game.
/// </summary>
public interface IBoard
{
    void OnMatchStart(string state);
    void LockInput(bool _lock);
    void OnEnginePush(string data);
    void OnPlayerMove(string move);
    void SetFlip(bool flip);
    void OnPlayerTurn(InGameUserMiniProfile player);
}
