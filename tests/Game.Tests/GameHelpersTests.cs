using System;
using System.Text;
using Xunit;

[Collection("Engine")]
public class GameHelpersTests
{
	[Fact]
	public void LzfReadsTheStandardFormatAndGivesBackWhatItPacked()
	{
		// Literal run "ab" (control 1), then a 4-byte back reference one byte behind the end.
		byte[] stream = { 0x01, (byte)'a', (byte)'b', 0x40, 0x01 };
		Assert.Equal("ababab", Encoding.ASCII.GetString(CLZF2.Decompress(stream)));
		Assert.Throws<ArgumentException>(() => CLZF2.Decompress(new byte[] { 0x40, 0x05 }));

		byte[] repeated = Encoding.ASCII.GetBytes(new string('x', 4000) + "{\"a\":1,\"a\":1,\"a\":1}");
		byte[] noise = new byte[3000];
		new Random(7).NextBytes(noise);
		byte[] packed = CLZF2.Compress(repeated);
		Assert.True(packed.Length < repeated.Length / 10);
		Assert.Equal(repeated, CLZF2.Decompress(packed));
		Assert.Equal(noise, CLZF2.Decompress(CLZF2.Compress(noise)));

		// The network strings the game sends and receives go through the same format.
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
		Assert.Equal("What an ***, you ***  ** * *****", masked);
		Assert.Equal(masked, rude);
		Assert.Equal("Assemble the class", censor.CensorText(ref fine));
	}

	[Fact]
	public void LocalGameReadsParametersAsObjectOrList()
	{
		LocalGame.SetAppParameters(new JALROTIA_JSONObject("{\"reqmax\": 7, \"chat\": false, \"store_url\": \"market://x\"}"));
		LocalGame.SetGameParameters(new JALROTIA_JSONObject("[{\"key\":\"LEADER_RESET_MAX\",\"value\":40},{\"key\":\"BUILDING_SKULL_FINISH\",\"value\":true}]"), null);

		Assert.True(LocalGame.HasAppParameter("reqmax"));
		Assert.Equal(7, (int)LocalGame.GetAppParameterValue("reqmax").n);
		Assert.False(LocalGame.GetAppParameterValue("chat").b);
		Assert.Equal("market://x", LocalGame.GetAppParameterValue("store_url").str);
		Assert.False(LocalGame.HasAppParameter("reqto"));

		Assert.Equal(40, (int)LocalGame.GetGameParameterValue("LEADER_RESET_MAX").n);
		Assert.True(LocalGame.GetGameParameterValue("BUILDING_SKULL_FINISH").b);
		Assert.True(LocalGame.GameParameters.HasField("LEADER_RESET_MAX"));
	}

	[Fact]
	public void EnumParsingTakesOnlyMemberNames()
	{
		LanguageCode kept = LanguageCode.ENGLISH;
		Assert.False(ToolKit.TryParseEnum(ref kept, "KLINGON"));
		Assert.Equal(LanguageCode.ENGLISH, kept);

		LanguageCode parsed = LanguageCode.ENGLISH;
		Assert.False(ToolKit.TryParseEnum(ref parsed, "42"));
		Assert.True(ToolKit.TryParseEnum(ref parsed, "NONE"));
		Assert.Equal(LanguageCode.NONE, parsed);

		eBuildingType type;
		Assert.False(ToolKit.TryParseEnum(out type, "castle"));
		Assert.Equal(eBuildingType.NONE, type);
		Assert.True(ToolKit.TryParseEnum(out type, "TAVERN"));
		Assert.Equal(eBuildingType.TAVERN, type);
	}

	[Fact]
	public void CacheAnswersUntilRemovedOrExpired()
	{
		Cache.Add("cache_a", "{}", 60);
		Assert.True(Cache.Has("cache_a"));
		Assert.Equal("{}", Cache.Get("cache_a"));
		Cache.Remove("cache_a");
		Assert.False(Cache.Has("cache_a"));

		Cache.Add("cache_b", "{}", 0);
		Assert.False(Cache.Has("cache_b"));
		Assert.Null(Cache.Get("cache_b"));
	}

}
