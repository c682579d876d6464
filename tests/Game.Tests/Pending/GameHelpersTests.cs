using System;
using System.Text;
using Xunit;

public class GameHelpersTests
{
	[Fact]
	public void LzfRoundTripGivesBackTheInputAndShrinksRepeats()
	{
		byte[] repeated = Encoding.ASCII.GetBytes(new string('x', 4000) + "{\"a\":1,\"a\":1,\"a\":1}");
		byte[] noise = new byte[3000];
		new Random(7).NextBytes(noise);

		byte[] packed = CLZF2.Compress(repeated);
		Assert.True(packed.Length < repeated.Length / 10);
		Assert.Equal(repeated, CLZF2.Decompress(packed));
		Assert.Equal(noise, CLZF2.Decompress(CLZF2.Compress(noise)));
		Assert.Empty(CLZF2.Decompress(CLZF2.Compress(new byte[0])));
	}

	[Fact]
	public void LzfReadsTheStandardFormat()
	{
		// Literal run "ab" (control 1), then a 4-byte back reference one byte behind the end.
		byte[] stream = { 0x01, (byte)'a', (byte)'b', 0x40, 0x01 };
		Assert.Equal("ababab", Encoding.ASCII.GetString(CLZF2.Decompress(stream)));
		Assert.Throws<ArgumentException>(() => CLZF2.Decompress(new byte[] { 0x40, 0x05 }));
	}

	[Fact]
	public void NetworkLzfStringsSurviveTheTrip()
	{
		string json = "{\"units\":[\"SCALLYWAG\",\"SCALLYWAG\",\"SCALLYWAG\",\"SCALLYWAG\"]}";
		string packed = NetworkManager.LZFCompress(json);
		Assert.NotEqual(json, packed);
		Assert.Equal(json, NetworkManager.LZFDecompress(packed));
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
	public void Md5SumIsLowerCaseHex()
	{
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", ToolKit.Md5Sum("abc"));
	}

	[Fact]
	public void TimesShowTheirLargestUnits()
	{
		TimeSpan t = new TimeSpan(1, 4, 12, 5);
		Assert.Equal("1d 4h", ToolKit.GetTimeAsString(t));
		Assert.Equal("12m 5s", ToolKit.GetTimeAsString(new TimeSpan(0, 12, 5)));
		Assert.Equal("0s", ToolKit.GetTimeAsString(TimeSpan.FromSeconds(-3)));
		Assert.Equal("01:04:12:05", ToolKit.GetTimeAsStringDDHHMMSS(t));
		Assert.Equal("28h 12m", ToolKit.GetTimeAsStringHoursMinutesOnly(t));
	}

	[Fact]
	public void StringChecksAndNumberAppending()
	{
		Assert.True("aGVsbG8=".IsBase64String());
		Assert.False("hello".IsBase64String());
		Assert.True(StringExtensions.IsNumber("1234567890"));
		Assert.False(StringExtensions.IsNumber("12a"));

		StringBuilder sb = new StringBuilder("x");
		sb.AppendNumber(305).Append('/').AppendNumber(-7, false).Append('/').AppendNumber(-7);
		Assert.Equal("x305/-7/[ff0000]-7[-]", sb.ToString());
	}

	[Fact]
	public void LanguageCodesAndMissingTexts()
	{
		Assert.Equal(LanguageCode.ENGLISH, LocalizationSettings.GetLanguageEnum("en"));
		Assert.Equal(LanguageCode.NONE, LocalizationSettings.GetLanguageEnum("xx"));
		Assert.Equal("EN", LocalizationSettings.GetLanguageString(LanguageCode.ENGLISH));

		var texts = Language.ParseTexts("{\"Text\":{\"UI_LVL\":\"Level {X}\"},\"Units\":{}}");
		Assert.Equal("Level {X}", texts["Text"]["UI_LVL"]);
		Assert.Equal("NO_SUCH_KEY_ANYWHERE", Language.Get("NO_SUCH_KEY_ANYWHERE", "Text"));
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

	[Fact]
	public void SplinePassesThroughItsPoints()
	{
		UnityEngine.Vector3[] points = { new UnityEngine.Vector3(0, 0, 0), new UnityEngine.Vector3(10, 0, 0), new UnityEngine.Vector3(10, 0, 10) };
		Assert.Equal(points[0], Spline.Interp(points, 0f, EasingType.Linear));
		Assert.Equal(points[1], Spline.Interp(points, 0.5f, EasingType.Linear));
		Assert.Equal(points[2], Spline.Interp(points, 1f, EasingType.Linear));
		Assert.Equal(points[2], Spline.Interp(points, 1f, EasingType.CubicEaseIn, true, true));
	}

	[Fact]
	public void IntervalStartsAtMinAndEasesBetweenBounds()
	{
		Interval speed = new Interval();
		speed.min = 2f;
		speed.max = 10f;

		Assert.Equal(2f, speed.Value);
		Assert.Equal(6f, speed.Lerp(0.5f, 1f, 1));
		Assert.Equal(10f, speed.Lerp(1f, 5f, 1));
		Assert.Equal(6f, speed.Lerp(0.5f, 1f, -1));
	}

	[Fact]
	public void VectorsCompareWithinToleranceAndNormalizeOnTheGround()
	{
		UnityEngine.Vector3 a = new UnityEngine.Vector3(1f, 2f, 3f);
		Assert.True(a.Compare(new UnityEngine.Vector3(1.00001f, 2f, 3f)));
		Assert.False(a.Compare(new UnityEngine.Vector3(1.01f, 2f, 3f)));

		float length = 0f;
		UnityEngine.Vector3 dir = new UnityEngine.Vector3(3f, 7f, 4f).NormalizeXZ(ref length);
		Assert.Equal(5f, length);
		Assert.Equal(new UnityEngine.Vector3(0.6f, 0f, 0.8f), dir);
		Assert.Equal(UnityEngine.Vector3.zero, UnityEngine.Vector3.up.NormalizeXZ());
	}

	[Fact]
	public void TimeLeftAppendsToWhatTheBuilderHolds()
	{
		StringBuilder sb = new StringBuilder("Ready in ");
		new TimeSpan(0, 4, 12, 0).TimeLeftToString(ref sb);
		Assert.Equal("Ready in 4h 12m", sb.ToString());
	}
}
