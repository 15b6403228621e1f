/// <summary>
/// Load phases of the game, with explicit values 0, 1 and 2.
/// </summary>
public enum GameStateEnum 
{
	Preloading = 0,
	Loaded     = 1,
	Playing    = 2
}
