/*
 * Holds one clan member as read from a server response, with defaults for any missing key.
 * Equipment arrives as a list of looks, each with a category and a look id, and is stored as one
 * look per category.
 */
using System.Collections.Generic;

/// <summary>
/// A clan member: id (the player's support code), name, role, contribution score and the looks the member wears.
/// </summary>
public class ClanMember
{
	public string playerID;
	public string playerName;
	public ClanRole clanRole;
	public float score;
	public AvatarID avatarID;
	/// <summary>
	/// Keyed by equipment category through the shared comparer from GHComparers.
	/// </summary>
	public Dictionary<EquipmentCategory, EquipmentID> equipment = new Dictionary<EquipmentCategory, EquipmentID>(GHComparers.EquipmentCategoryComparer);

	public ClanMember()
	{
	}

	public ClanMember(ServerResponse memberData)
	{
		playerID = memberData.GetString("player_code", string.Empty);
		playerName = memberData.GetString("name", string.Empty);
		clanRole = memberData.GetValueOrDefault<ClanRole>("role", ClanRole.Member);
		score = memberData.GetValueOrDefault<float>("score", 0);
		avatarID = memberData.GetValueOrDefault<AvatarID>("current_avatar", AvatarID.Avatar1);
		List<ServerResponse> looks = memberData.GetServerResponseList("equipment");
		// A member with no equipment list keeps an empty dictionary.
		if (looks != null)
		{
			foreach (ServerResponse look in looks)
			{
				EquipmentCategory category = look.GetValueOrDefault<EquipmentCategory>("EquipmentCategory", EquipmentCategory.None);
				// Looks with no category are skipped, and a later look in the same category
				// replaces an earlier one.
				if (category != EquipmentCategory.None)
					equipment[category] = look.GetValueOrDefault<EquipmentID>("LookID", EquipmentID.None);
			}
		}
	}
}
