/*
 * Checks that NetworkManager's LZF packing gives back the string it was given, and that a Censor
 * built from a JSON word list finds and masks only whole listed words, in any case.
 */
using Xunit;

[Collection("Engine")]
public class GameHelpersTests
{
	[Fact]
	public void NetworkStringsComeBackFromLzfPackingAsSent()
	{
		string json = "{\"units\":[\"SCALLYWAG\",\"SCALLYWAG\",\"SCALLYWAG\",\"SCALLYWAG\"]}";
		Assert.Equal(json, NetworkManager.LZFDecompress(NetworkManager.LZFCompress(json)));
	}

	[Fact]
	public void CensorCatchesWholeListedWordsInAnyCaseOnly()
	{
		Censor censor = new Censor("[\"ass\", \"son of a bitch\"]");
		string rude = "What an ASS, you son  of a bitch";
		string fine = "Assemble the class";

		Assert.True(censor.HasBadWords(ref rude));
		Assert.False(censor.HasBadWords(ref fine));

		string masked = censor.CensorText(ref rude);
		// Each letter of a matched word becomes an asterisk and its spaces stay, so the double
		// space in the phrase is kept. The ass inside Assemble and class is not a whole word, so
		// that text is left as it was.
		Assert.Equal("What an ***, you ***  ** * *****", masked);
		Assert.Equal(masked, rude);
		Assert.Equal("Assemble the class", censor.CensorText(ref fine));
	}
}
