/// <summary>
/// Data built into the client rather than loaded from the server.
/// </summary>
public static class HardCodedJson
{
	/// <summary>
	/// Words the chat, names and messages may not contain (a JSON array for Censor).
	/// </summary>
	public static string censoredWords = "[\"fuck\",\"fucker\",\"fucking\",\"motherfucker\",\"shit\",\"bullshit\",\"bitch\",\"bastard\",\"asshole\",\"ass\",\"cunt\",\"dick\",\"dickhead\",\"cock\",\"pussy\",\"whore\",\"slut\",\"wanker\",\"twat\",\"nigger\",\"faggot\",\"retard\",\"son of a bitch\"]";
}
