using System;

/// <summary>
/// What the HUD and menus keep of the player's own gang: name, emblem colours and symbol, and
/// the player's role in it. A struct, so a player without a gang reads the defaults.
/// </summary>
public struct TribeBasicInfo
{
	public string name;
	public BaseTribePanel.EmblemColor primaryColor;
	public BaseTribePanel.EmblemColor secondaryColor;
	public int emblem;
	public BaseTribePanel.TribeRole role;

	public TribeBasicInfo()
	{
		name = string.Empty;
		primaryColor = BaseTribePanel.EmblemColor.Silver;
		secondaryColor = BaseTribePanel.EmblemColor.Silver;
		emblem = 1;
		role = BaseTribePanel.TribeRole.UNKNOWN;
	}

	/// <summary>
	/// Reads a gang as the tribe info answers it: "name", "primary_color", "secondary_color",
	/// "symbol", and the player's own "role" from the "members" list ({"id","role"}).
	/// </summary>
	public TribeBasicInfo(JALROTIA_JSONObject json) : this()
	{
		if (!json)
		{
			return;
		}
		if (json.HasField("name") && json["name"].IsString)
		{
			name = json["name"].str;
		}
		if (json.HasField("primary_color"))
		{
			ToolKit.TryParseEnum(ref primaryColor, json["primary_color"].str);
		}
		if (json.HasField("secondary_color"))
		{
			ToolKit.TryParseEnum(ref secondaryColor, json["secondary_color"].str);
		}
		if (json.HasField("symbol") && json["symbol"].IsNumber)
		{
			emblem = (int)json["symbol"].n;
		}
		JALROTIA_JSONObject members = json.GetField("members");
		if (members && members.list != null && GameManager.Instance != null)
		{
			foreach (JALROTIA_JSONObject member in members.list)
			{
				if (member.HasField("id") && member["id"].str == GameManager.Instance.PlayerId && member.HasField("role"))
				{
					ToolKit.TryParseEnum(ref role, member["role"].str);
					break;
				}
			}
		}
	}
}
