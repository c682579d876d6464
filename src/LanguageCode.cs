/// <summary>
/// Languages the client can show. NONE is 0, the value of an unset or unparsed code.
/// </summary>
public enum LanguageCode
{
	NONE = 0,
	ENGLISH
}
