// Stand-in for the game server's player commands: skill points for the stages reached, and the skill tree's talent upgrades and reset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public partial class ServerState
{
	public Dictionary<string, int> talentLevels = new Dictionary<string, int>();
}

public static partial class GameServer
{
	// A skill point at stage skillPointsStageMin and every skillPointsStageDelta stages after it.
	public static int skillPointsStageMin = 10;
	public static int skillPointsStageDelta = 5;

	class ServerTalent
	{
		public string requirement;
		public List<int> costs = new List<int>();
	}

	static Dictionary<string, ServerTalent> talents;

	/// <summary>The talents' costs per level (-1 at the top) and requirements, from the game's TalentInfo doc.</summary>
	static Dictionary<string, ServerTalent> Talents
	{
		get
		{
			if (talents != null) return talents;
			talents = new Dictionary<string, ServerTalent>();
			string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "InfoDocs", "TalentInfo.csv"));
			List<string> header = lines[0].Split(',').Select(s => s.Trim()).ToList();
			foreach (string line in lines.Skip(1).Where(l => l.Trim().Length > 0))
			{
				string[] cells = line.Split(',');
				string id = cells[header.IndexOf("TalentID")].Trim();
				ServerTalent talent;
				if (!talents.TryGetValue(id, out talent))
				{
					talent = new ServerTalent { requirement = cells[header.IndexOf("Requirement")].Trim() };
					talents.Add(id, talent);
				}
				talent.costs.Add(int.Parse(cells[header.IndexOf("UnlockCost")]));
			}
			return talents;
		}
	}

	static int TalentLevel(string id)
	{
		int level;
		state.talentLevels.TryGetValue(id, out level);
		return level;
	}

	static int SkillPointStagesUpTo(int stage)
	{
		return stage < skillPointsStageMin ? 0 : (stage - skillPointsStageMin) / skillPointsStageDelta + 1;
	}

	static Dictionary<string, object> SkillData()
	{
		return new Dictionary<string, object> {
			{ "skills", Talents.Keys.Select(id => (object)new Dictionary<string, object> { { "skill_id", id }, { "level", TalentLevel(id) } }).ToList() },
			{ "skill_points_received", state.player.skillPointsReceived },
			{ "skill_points_spent", state.player.skillPointsSpent },
			{ "max_skill_point_stage", state.player.maxSkillPointStage } };
	}

	static void SyncDataSkillTree(ServerPlayer player, Dictionary<string, object> data)
	{
		data["skills"] = SkillData()["skills"];
	}

	/// <summary>Credits a point for each collection stage past the last collected one, up to the stage reached.</summary>
	static Dictionary<string, object> CollectSkillPoint(Dictionary<string, object> args)
	{
		int stage = Get(args, "stage", 0);
		ServerPlayer p = state.player;
		if (stage > p.maxSkillPointStage)
		{
			p.skillPointsReceived += SkillPointStagesUpTo(stage) - SkillPointStagesUpTo(p.maxSkillPointStage);
			p.maxSkillPointStage = stage;
		}
		return SkillData();
	}

	/// <summary>
	/// Buys the levels asked for ("skills": talent id to number of levels) all or nothing: 404 for an unknown talent,
	/// 406 past the top level, with a locked requirement or with too few skill points.
	/// </summary>
	static Dictionary<string, object> UpdateSkillTree(Dictionary<string, object> args)
	{
		Dictionary<string, object> counts = Get<Dictionary<string, object>>(args, "skills", null) ?? new Dictionary<string, object>();
		Dictionary<string, int> levels = new Dictionary<string, int>(state.talentLevels);
		int cost = 0;
		foreach (KeyValuePair<string, object> kvp in counts)
		{
			ServerTalent talent;
			if (!Talents.TryGetValue(kvp.Key, out talent)) return Error("404", "Unknown talent " + kvp.Key);
			int level;
			levels.TryGetValue(kvp.Key, out level);
			for (int i = Get(counts, kvp.Key, 0); i > 0; i--, level++)
			{
				if (level >= talent.costs.Count || talent.costs[level] < 0) return Error("406", kvp.Key + " is at its top level");
				cost += talent.costs[level];
			}
			levels[kvp.Key] = level;
		}
		foreach (KeyValuePair<string, int> kvp in levels)
		{
			string requirement = Talents.ContainsKey(kvp.Key) ? Talents[kvp.Key].requirement : "None";
			int requiredLevel;
			if (kvp.Value > 0 && requirement != "None" && (!levels.TryGetValue(requirement, out requiredLevel) || requiredLevel <= 0))
				return Error("406", kvp.Key + " needs " + requirement);
		}
		ServerPlayer p = state.player;
		if (cost > p.skillPointsReceived - p.skillPointsSpent) return Error("406", "Not enough skill points");
		p.skillPointsSpent += cost;
		state.talentLevels = levels;
		return SkillData();
	}

	/// <summary>Sets every talent back to 0 and gives back the skill points they cost.</summary>
	static Dictionary<string, object> ResetSkillTree(Dictionary<string, object> args)
	{
		int refund = 0;
		foreach (KeyValuePair<string, int> kvp in state.talentLevels)
		{
			ServerTalent talent;
			if (Talents.TryGetValue(kvp.Key, out talent)) refund += talent.costs.Take(kvp.Value).Sum();
		}
		state.player.skillPointsSpent = Math.Max(0, state.player.skillPointsSpent - refund);
		state.talentLevels.Clear();
		return SkillData();
	}
}
