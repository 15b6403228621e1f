using System;

/// <summary>
/// Reads the game states that room properties hold as names (Preloading when unset).
/// </summary>
public static class GameState
{
    public static GameStateEnum Parse(object value)
    {
        return value == null ? GameStateEnum.Preloading : (GameStateEnum)Enum.Parse(typeof(GameStateEnum), value.ToString());
    }
}
