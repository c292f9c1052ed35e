/*
 * Holds one clan's details and its member table, built either empty or from a server response
 * whose keys fill each property. AddMember, ModifyMember, RemoveMember and SetMembers edit the
 * private dictionary and then notify the shared ClanModel. Reads go through clanMembers, which
 * returns a copy. MemberCount prefers the real member table and falls back to the count the server
 * reports. The class also ranks members by score and merges each member's equipment over a set of
 * defaults.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// This class allows you to instantiate clan objects in the game.
/// </summary>
public class Clan : IComparer<Clan>
{
    /// <summary>
    /// You can set the default values yourself or you can pass in server data.
    /// </summary>
    public Clan()
    {
    }

    /// <summary>
    /// Keys that are missing fall back to empty strings, zero or ClanIcon1. The member table is
    /// replaced only when the response has a "clanMembers" key; otherwise the empty dictionary from
    /// the field initializer stays.
    /// </summary>
    public Clan(ServerResponse clanData)
    {
        this.clanID = clanData.GetString("clan_code", string.Empty);
        this.name = clanData.GetString("name", string.Empty);
        this.description = clanData.GetString("description", string.Empty);
        this.SetScore(clanData.GetValueOrDefault<float>("score", 0));
        this.rank = clanData.GetValueOrDefault<int>("rank", 0);
        this.countryCode = clanData.GetString("country_code", string.Empty);
        this.isPrivateClan = clanData.GetValueOrEmpty<bool>("private");
        this.passCode = clanData.GetString("clan_password", string.Empty);
        this.stageRequirement = clanData.GetValueOrEmpty<int>("min_stage");
        this.MemberCount = clanData.GetValueOrEmpty<int>("members_count");
        this.leaderName = clanData.GetString("leader_name", string.Empty);
        this.clanIconID = clanData.GetValueOrDefault<ClanIconID>("clan_icon", ClanIconID.ClanIcon1);

        if(clanData.ContainsKey("clanMembers"))
        {
            _clanMembers = new Dictionary<string, ClanMember>();
            var serverResponseList = clanData.GetServerResponseList("clanMembers");
            foreach (var serverResponse in serverResponseList)
            {
                var clanMember = new ClanMember(serverResponse);
                // Dictionary.Add throws on a repeated playerID, so the response must list each
                // member once.
                _clanMembers.Add(clanMember.playerID, clanMember);
            }
        }
    }

    public string clanID { get; set; }

    public ClanIconID clanIconID { get; set; }

    public string name { get; set; }

    public string description { get; set; }

    public float score { get; private set; }

    public int rank { get; set; }

    private int _memberCount = 0;
    /// <summary>
    /// Example: a clan loaded with members_count 12 and no member list reports 12. Once three
    /// members are in the table it reports 3. An empty table falls back to the stored count.
    /// </summary>
    public int MemberCount
    {
        get
        {
            if(clanMembers != null && clanMembers.Count > 0)
                return clanMembers.Count;
            
            return _memberCount;
        }
        set
        {
            _memberCount = value;
        }
    }

    public string leaderName { get; set; }

    public string countryCode { get; set; }

    public bool isGlobalClan
    {
        get
        {
            // A null or empty country code counts as a global clan.
            return string.IsNullOrEmpty(countryCode);
        }
    }

    public bool isPrivateClan { get; set; }

    public string passCode { get; set; }

    public int stageRequirement { get; set; }

    /// <summary>
    /// Starts as an empty dictionary, so the member methods work on a clan made with the
    /// parameterless constructor. SetMembers refuses null.
    /// </summary>
    private Dictionary<string, ClanMember> _clanMembers = new Dictionary<string, ClanMember>();
    /// <summary>
    /// Returns a new dictionary on each read, so callers adding or removing keys leave the clan
    /// unchanged. Code that reads it repeatedly, such as GetTopTen and ModifyEquipment, copies the
    /// table each time.
    /// </summary>
    public Dictionary<string, ClanMember> clanMembers
    {
        get
        {
            if (_clanMembers == null)
                return null;

            return new Dictionary<string, ClanMember>(_clanMembers);
        }
    }

    public int dungeonTotalContributions { get; set; }

	public int dungeonRequiredAmount { get; set; }

	public float dungeonNextBonus { get; set; }

	public float dungeonBonus { get; set; }

    #region Setters and Getters

    public void SetScore(float _score)
    {
        this.score = _score;
    }

    public DateTime lastInfoUpdatedTimestamp { get; set; }

    public DateTime lastMemberListUpdatedTimestamp { get; set; }

    #endregion

    #region Member List Functions/Events

    /// <summary>
    /// A repeated playerID is ignored, but ClanModel is still told the member count changed.
    /// </summary>
    public void AddMember(ClanMember member)
    {
        if(_clanMembers != null)
        {
            if (!_clanMembers.ContainsKey(member.playerID))
                _clanMembers.Add(member.playerID, member);

            Singleton<ClanModel>.instance.NumberOfClanMembersChanged(this);
        }
        else
        {
            Debug.LogError("Clan Members should never be null");
        }
    }

    public void ModifyMember(ClanMember member)
    {
        if(_clanMembers != null)
        {
            if (_clanMembers.ContainsKey(member.playerID))
                _clanMembers[member.playerID] = member;

            Singleton<ClanModel>.instance.NumberOfClanMembersChanged(this);
        }
        else
        {
            Debug.LogError("Clan Members should never be null");
        }
    }

    /// <summary>
    /// Unlike Add and Modify, removal also raises ClanChangedDelegate, after the count
    /// notification.
    /// </summary>
    public void RemoveMember(ClanMember member)
    {
        if(_clanMembers != null)
        {
            if (_clanMembers.ContainsKey(member.playerID))
                _clanMembers.Remove(member.playerID);

            Singleton<ClanModel>.instance.NumberOfClanMembersChanged(this);
            if (Singleton<ClanModel>.instance.ClanChangedDelegate != null)
                Singleton<ClanModel>.instance.ClanChangedDelegate(this);
        }
        else
        {
            Debug.LogError("Clan Members should never be null");
        }
    }

    /// <summary>
    /// Stores the caller's dictionary itself, not a copy, so later edits the caller makes to it
    /// show through this clan.
    /// </summary>
    public void SetMembers(Dictionary<string, ClanMember> newMembers)
    {
        if(newMembers == null)
        {
            Debug.LogError("Trying to set members to be null!");
            return;
        }

        _clanMembers = newMembers;
        Singleton<ClanModel>.instance.NumberOfClanMembersChanged(this);
        if (Singleton<ClanModel>.instance.ClanChangedDelegate != null)
            Singleton<ClanModel>.instance.ClanChangedDelegate(this);
    }

    /// <summary>
    /// Compare between two clan. Return the result base on score
    /// </summary>
    /// <param name="left"></param>
    /// <param name="right"></param>
    /// <returns></returns>
    public int Compare(Clan left, Clan right)
    {
        // Scores are truncated to int before subtracting, so 10.9 and 10.2 compare equal. The
        // result orders clans by ascending score.
        return (int)left.score - (int)right.score;
    }

    /// <summary>
    /// Gets the top ten list of clan id's.
    /// </summary>
    /// <returns>The top ten.</returns>
    public List<string> GetTopTen()
    {
        List<string> sortedClanKeys = new List<string>();
        int total = clanMembers.Count >= 10 ? 10 : clanMembers.Count;
        string lastTop = string.Empty;
        float currentTopScore = -1;

        // Each of up to ten passes scans the whole table and picks the highest-scoring member not
        // already chosen. Ties keep the first member met in dictionary order. The result holds
        // member keys, highest score first.
        for (int stepsCounter = 0; stepsCounter < total; stepsCounter++)
        {
            currentTopScore = -1;
            foreach (KeyValuePair<string, ClanMember> curMemberPairsList in clanMembers)
            {
                ClanMember curMember = curMemberPairsList.Value;
                float curScore = curMember.score;
                string curGuid = curMemberPairsList.Key;

                if(!sortedClanKeys.Contains(curGuid) && curScore > currentTopScore)
                {
                    lastTop = curGuid;
                    currentTopScore = curScore;
                }
            }

            sortedClanKeys.Add(lastTop);
        }

        return sortedClanKeys;
    }

    public ClanMember GetMember(string iPlayerID)
    {
        if (clanMembers.ContainsKey(iPlayerID))
        {
            return clanMembers[iPlayerID];
        }

        return null;
    }

    #endregion

    #region hats and cosmetics

    /// <summary>
    /// Does nothing for an unknown player or for a member whose equipment table is null. Otherwise
    /// it replaces or adds the look for that category.
    /// </summary>
    public void ModifyEquipment(string iPlayerCode, EquipmentCategory iCategory, EquipmentID iLook)
    {
        if(_clanMembers != null)
        {
            if (clanMembers.ContainsKey(iPlayerCode))
            {
                if (clanMembers[iPlayerCode].equipment != null)
                {
                    if (clanMembers[iPlayerCode].equipment.ContainsKey(iCategory))
                    {
                        clanMembers[iPlayerCode].equipment[iCategory] = iLook;
                    }
                    else
                    {
                        clanMembers[iPlayerCode].equipment.Add(iCategory, iLook);
                    }
                }
            }
        }
        else
        {
            Debug.LogError("Clan Members should never be null");
        }
    }

    /// <summary>
    /// Returns a refreshed list of player's equipment
    /// </summary>
    /// <param name="iPlayerCode"></param>
    public Dictionary<EquipmentCategory, EquipmentID> GetEquipment(string iPlayerCode)
    {
        // Starts from the five default looks and overlays the member's stored entries. An unknown
        // player gets all defaults, and stored categories outside these five are added too.
        Dictionary<EquipmentCategory, EquipmentID> equipment = new Dictionary<EquipmentCategory, EquipmentID>();
        equipment.Add(EquipmentCategory.Aura, EquipmentID.AuraDefault);
        equipment.Add(EquipmentCategory.Hat, EquipmentID.HatDefault);
        equipment.Add(EquipmentCategory.Slash, EquipmentID.SlashDefault);
        equipment.Add(EquipmentCategory.Suit, EquipmentID.SuitDefault);
        equipment.Add(EquipmentCategory.Weapon, EquipmentID.WeaponDefault);

        if (clanMembers.ContainsKey(iPlayerCode))
        {

            if (clanMembers[iPlayerCode].equipment != null)
            {
                foreach (var kvp in clanMembers[iPlayerCode].equipment)
                {
                    equipment[kvp.Key] = kvp.Value;
                }
            }
        }

        return equipment;
    }

    #endregion
}
