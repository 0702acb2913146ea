/// <summary>
/// Background tunes, in the order of Global's clips.
/// </summary>
public enum BGM {
	Title,
	Main,
	Hunt,
	Expe,
	Battle,
	Win,
	Lose,
}
