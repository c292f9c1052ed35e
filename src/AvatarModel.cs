/*
 * Keeps the list of avatars, which ones are unlocked, the current pick and a count of newly
 * unlocked ones. Rows of the "AvatarInfo" info doc are parsed once in Awake. Each local load
 * rebuilds the unlocked state from those rows and then applies the saved flags. Server data can
 * unlock extra avatars and set the current avatar. Stage changes unlock avatars whose stage
 * requirement is met. Listeners hear about changes, unlocks, loads and "seen" resets through the
 * public delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class AvatarModel : Singleton<AvatarModel>, ISavable<ISavableGlobal>, IServerSave
{
    /// <summary>
    /// Default pick, also used by the load paths when no valid avatar is available.
    /// </summary>
    private AvatarID _currentAvatar = AvatarID.Avatar1;

    // This should only be set through the setter, so do not change unless you
    // have to. If you do change this, make sure to change the setter as well.
    public System.Action<AvatarID> AvatarChangedDelegate;

    public System.Action<AvatarID> AvatarUnlockedDelegate;
    public System.Action AvatarModelLoadedDelegate;
    public System.Action<int> AvatarsSeenDelegate;

    /// <summary>
    /// The setter fires AvatarChangedDelegate on every assignment, even when the value is
    /// unchanged.
    /// </summary>
    public AvatarID currentAvatar
    {
        get
        {
            return _currentAvatar;
        }
        set
        {
            _currentAvatar = value;
            if (AvatarChangedDelegate != null)
            {
                AvatarChangedDelegate(_currentAvatar);
            }
        }
    }

    /// <summary>
    /// Raised by UnlockAvatar, cleared by MarkAvatarsAsSeen and InitModel, and restored from the
    /// local save.
    /// </summary>
    public int numberOfNewAvatars
    {
        get;
        private set;
    }

    /// <summary>
    /// Filled from the doc in Awake and never changed after that; allAvatarInfos is rebuilt from it
    /// on each InitModel.
    /// </summary>
    private Dictionary<AvatarID, ParsedAvatarInfo> allParsedAvatarInfos = new Dictionary<AvatarID, ParsedAvatarInfo>(GHComparers.AvatarIDComparer);
    private Dictionary<AvatarID, AvatarInfo> allAvatarInfos = new Dictionary<AvatarID, AvatarInfo>(GHComparers.AvatarIDComparer);

    protected void Awake()
    {
        StageLogicController.instance.StageChangedDelegate += StageChangedHandler;
        // Parsing here means the doc rows exist before any load calls InitModel.
        ParseAvatarInfoDoc();
    }

    protected void OnDestroy()
    {
        StageLogicController.instance.StageChangedDelegate -= StageChangedHandler;
    }

    private void ParseAvatarInfoDoc()
    {
        InfoDoc avatarInfoDoc = InfoDocs.GetInfoDoc("AvatarInfo");
        for (int i = 0; i < avatarInfoDoc.GetRowCount(); i++)
        {
            AvatarID avatarID;
            /* Not requiring all columns */

            if (!avatarInfoDoc.TryGetCell(i, "AvatarID", out avatarID, false))
            {
                // If this row does not define a valid AvatarID, then skip to the next
                // row.
                continue;
            }

            // A row whose AvatarID repeats an earlier one replaces it in the dictionary.
            ParsedAvatarInfo parsedAvatarInfo = new ParsedAvatarInfo();

            parsedAvatarInfo.avatarID = avatarID;
            
            if (!avatarInfoDoc.TryGetCell(i, "AvatarUnlockType", out parsedAvatarInfo.avatarUnlockType, true))
            {
                // A missing or unreadable unlock type becomes None, which
                // GetAvatarUnlockedByString maps to an empty string.
                parsedAvatarInfo.avatarUnlockType = AvatarUnlockType.None;
            }
            // If the cell is missing, unlockStage keeps the int default of 0.
            avatarInfoDoc.TryGetCell(i, "UnlockStage", out parsedAvatarInfo.unlockStage, false);
            
            this.allParsedAvatarInfos[avatarID] = parsedAvatarInfo;
        }
    }

    private void InitModel()
    {
        foreach (ParsedAvatarInfo pai in allParsedAvatarInfos.Values)
        {
            // New AvatarInfo objects are created, so any earlier unlock flags are discarded and
            // only Auto avatars start unlocked.
            allAvatarInfos[pai.avatarID] = new AvatarInfo(pai);
        }

        numberOfNewAvatars = 0;
    }

    // -- Save and Load --
    // Used for local saving; you typically wouldn't override the functions below.
    #region ISavable implementation

    public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
    {
        saveDict.Add("currentAvatar", currentAvatar);

        // Unlock state is stored as a map from avatar ID to flag rather than as the info objects
        // themselves.
        Dictionary<AvatarID, bool> allAvatarIsUnlocked =
            new Dictionary<AvatarID, bool>(GHComparers.AvatarIDComparer);
        foreach (AvatarInfo ai in allAvatarInfos.Values)
        {
            allAvatarIsUnlocked[ai.avatarID] = ai.isUnlocked;
        }
        saveDict["allAvatarIsUnlocked"] = allAvatarIsUnlocked;
        saveDict.Add("numberOfNewAvatars", this.numberOfNewAvatars);
    }

    public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
    {
        // Must come first: the saved flags below are written onto the freshly built objects.
        InitModel();

        // Goes through the property, so AvatarChangedDelegate fires during loading.
        currentAvatar = saveDict.GetValueOrDefault<AvatarID>("currentAvatar", AvatarID.Avatar1);
        
        if(saveDict.ContainsKey("allAvatarIsUnlocked"))
        {
            Dictionary<AvatarID, bool> allAvatarIsUnlocked = saveDict.GetValueOrDefault<Dictionary<AvatarID, bool>>("allAvatarIsUnlocked");
            foreach (AvatarID avatarID in allAvatarIsUnlocked.Keys)
            {
                // Saved IDs that the doc no longer defines are ignored.
                if (allAvatarInfos.ContainsKey(avatarID))
                {
                    allAvatarInfos[avatarID].isUnlocked = allAvatarIsUnlocked[avatarID];
                }
            }
        }
        this.numberOfNewAvatars = saveDict.GetValueOrDefault<int>("numberOfNewAvatars", 0);

        if (AvatarModelLoadedDelegate != null)
        {
            AvatarModelLoadedDelegate();
        }
    }

    #endregion

    #region IServerSave implementation

    public void SaveToServer(Dictionary<string, object> saveDict)
    {
    }

    /// <summary>
    /// Extra avatars and stage-based unlocks are applied before the server's current avatar is
    /// checked. A server avatar that is still locked then falls back to Avatar1.
    /// </summary>
    public void LoadFromServer(Dictionary<string, object> saveDict)
    {
        AddExtraPlayerAvatars(saveDict);

        if (saveDict.ContainsKey("current_avatar"))
        {
            AvatarID serverCurrentAvatar = GHTool.GetValueOrDefault<AvatarID>("current_avatar", saveDict, AvatarID.None);
            if (serverCurrentAvatar != AvatarID.None)
            {
                // Runs the stage check directly so that stage-unlocked avatars count when the
                // server's pick is validated.
                StageChangedHandler(StageType.Main);
                // An ID that is not in the doc falls back to the default avatar, as a locked one does.
                if (allAvatarInfos.ContainsKey(serverCurrentAvatar) && allAvatarInfos[serverCurrentAvatar].isUnlocked)
                {
                    currentAvatar = serverCurrentAvatar;
                }
                else
                {
                    // Set the default avatar
                    currentAvatar = AvatarID.Avatar1;
                }
            }
        }
    }

    /// <summary>
    /// After adding extra avatars, sends the local current avatar to the server when the server
    /// reports a different one; an unreadable server value reads as None, which also differs.
    /// </summary>
    public void SyncToServer(Dictionary<string, object> saveDict)
    {
        AddExtraPlayerAvatars(saveDict);
        
        if (saveDict.ContainsKey("current_avatar"))
        {
            AvatarID serverCurrentAvatar = GHTool.GetValueOrDefault<AvatarID>("current_avatar", saveDict, AvatarID.None);
            if (currentAvatar != AvatarID.None && serverCurrentAvatar != currentAvatar)
            {
                // Tell the server to set avatar
                AvatarController.instance.ChangeAvatar(currentAvatar, (ServerResponse response) => {});
            }
        }
    }

    /// <summary>
    /// Entries that are not strings, parse to None, are missing from the doc or are already
    /// unlocked are skipped. Each remaining entry is unlocked and raises numberOfNewAvatars.
    /// </summary>
    private void AddExtraPlayerAvatars(Dictionary<string, object> saveDict)
    {
        // Check the extra player avatars key and unlock any avatar IDs we are not aware of
        if (saveDict.ContainsKey("extra_player_avatars"))
        {
            List<object> extraPlayerAvatarsList = GHTool.GetValueOrEmpty<List<object>>("extra_player_avatars", saveDict);
            for (int i = 0; i < extraPlayerAvatarsList.Count; i++)
            {
                string extraPlayerAvatarString = extraPlayerAvatarsList[i] as string;
                if (extraPlayerAvatarString != null)
                {
                    AvatarID extraPlayerAvatar = extraPlayerAvatarString.GetEnum<AvatarID>();
                    if (extraPlayerAvatar != AvatarID.None && allAvatarInfos.ContainsKey(extraPlayerAvatar) && !allAvatarInfos[extraPlayerAvatar].isUnlocked)
                    {
                        UnlockAvatar(extraPlayerAvatar);
                    }
                }
            }
        }
    }

    #endregion
    

    public IEnumerable<AvatarID> GetAllAvatarIDs()
    {
        // Returns a live view of the dictionary keys; the List variant below takes a snapshot.
        return allAvatarInfos.Keys;
    }

    public List<AvatarID> GetAllAvatarsIDsList()
    {
        return GetAllAvatarIDs().ToList();
    }

    public IEnumerable<AvatarInfo> GetAllUnlockedAvatarInfos()
    {
        // The Where is lazy, so unlock state is read each time the result is enumerated.
        return allAvatarInfos.Values.Where((avatarInfo) => avatarInfo.isUnlocked);
    }

    public List<AvatarID> GetAllUnlockedAvatarIDsList()
    {
        return GetAllUnlockedAvatarInfos().Select((avatarInfo) => avatarInfo.avatarID).ToList();
    }

    public List<AvatarInfo> GetAllUnlockedAvatarInfosList()
    {
        return GetAllUnlockedAvatarInfos().ToList();
    }

    /// <summary>
    /// Unknown IDs log an error and return null, which the callers below check for.
    /// </summary>
    public AvatarInfo GetAvatarInfo(AvatarID avatarID)
    {
        if (allAvatarInfos.ContainsKey(avatarID))
        {
            return allAvatarInfos[avatarID];
        }
        else
        {
            GHDebug.LogError("Trying to get a non-existing avatar info for avatar ID " + avatarID);
            return null;
        }
    }

    /// <summary>
    /// Passes the count from before the reset to listeners: with 3 new avatars, the delegate gets 3
    /// and the count becomes 0.
    /// </summary>
    public void MarkAvatarsAsSeen()
    {
        int numSeen = numberOfNewAvatars;
        numberOfNewAvatars = 0;

        if(AvatarsSeenDelegate != null)
        {
            AvatarsSeenDelegate(numSeen);
        }
    }

    public bool HasNewAvatars()
    {
        return numberOfNewAvatars > 0;
    }

    public bool IsCurrentAvatar(AvatarID avatarID)
    {
        return avatarID == this.currentAvatar;
    }

    public bool IsUnlocked(AvatarID avatarID)
    {
        AvatarInfo avatarInfo = GetAvatarInfo(avatarID);
        if (avatarInfo != null)
        {
            return avatarInfo.isUnlocked;
        }
        else
        {
            GHDebug.LogError("Trying to get IsUnlocked from a non-existing avatar info for avatar ID " + avatarID);
            return false;
        }
    }

    public string GetAvatarUnlockedByString(AvatarID avatarID)
    {
        return GetAvatarUnlockedByString(GetAvatarInfo(avatarID));
    }

    public string GetAvatarUnlockedByString(AvatarInfo avatarInfo)
    {
        if (avatarInfo == null)
        {
            GHDebug.LogError("AvatarInfo for GetAvatarUnlockedByString is null");
            return string.Empty;
        }
        
        string resultString = string.Empty;
        // Auto, TT1 and Beta use the key "AVATAR_UNLOCKED_" plus the type's enum string. Stage
        // formats its text with unlockStage. None and any other type return an empty string.
        switch (avatarInfo.avatarUnlockType)
        {
            case AvatarUnlockType.Auto:
            case AvatarUnlockType.TT1:
            case AvatarUnlockType.Beta:
                resultString = LocalizationModel.GetLocalizedString("AVATAR_UNLOCKED_" + avatarInfo.avatarUnlockType.GetEnumString());
                break;
            case AvatarUnlockType.Stage:
                resultString = GHTool.Format(LocalizationModel.GetLocalizedString("AVATAR_UNLOCKED_Stage"), new object[] { avatarInfo.unlockStage });
                break;
        }

        return resultString;
    }

    public string GetCurrentAvatarSpriteString()
    {
        return GetAvatarSpriteString(currentAvatar);
    }

    /// <summary>
    /// The enum string is both the sprite name and the value AvatarController sends to the server.
    /// </summary>
    public static string GetAvatarSpriteString(AvatarID avatarID)
    {
        return avatarID.GetEnumString();
    }

    protected void UnlockAvatar(AvatarID avatarID)
    {
        this.UnlockAvatar(this.GetAvatarInfo(avatarID));
    }

    protected void UnlockAvatar(AvatarInfo avatarInfo)
    {
        if (avatarInfo == null)
        {
            GHDebug.LogError("Tried to unlock null AvatarInfo");
            return;
        }

        // Unlocking an avatar that is already unlocked only logs, so numberOfNewAvatars and
        // listeners are not touched.
        if (avatarInfo.isUnlocked == false)
        {
            avatarInfo.isUnlocked = true;
            this.numberOfNewAvatars++;
            if (AvatarUnlockedDelegate != null)
            {
                AvatarUnlockedDelegate(avatarInfo.avatarID);
            }
        }
        else
        {
            GHDebug.Log("Tried unlocking an avatar thats already been unlocked");
        }
    }

    /// <summary>
    /// Ignores stageType and compares ReachStage achievement progress to each Stage-type avatar:
    /// with progress 50, an unlockStage of 40 unlocks and 60 stays locked.
    /// </summary>
    private void StageChangedHandler(StageType stageType)
    {
        CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble stagesCompleted = AchievementModel.instance.GetAchievmentInfo(AchievementType.ReachStage).progress;

        foreach (AvatarInfo avatarInfo in allAvatarInfos.Values)
        {
            switch (avatarInfo.avatarUnlockType)
            {
                case AvatarUnlockType.Stage:
                    if (!avatarInfo.isUnlocked && stagesCompleted >= avatarInfo.unlockStage)
                    {
                        UnlockAvatar(avatarInfo);
                    }
                    break;
            }
        }
    }
}

public class AvatarInfo : ParsedAvatarInfo
{
    public bool isUnlocked
    {
        get;
        set;
    }
    
    public AvatarInfo()
    {
    }

    /// <summary>
    /// Copies the parsed row; only Auto-type avatars start unlocked.
    /// </summary>
    public AvatarInfo(ParsedAvatarInfo parsedAvatarInfo)
    {
        this.avatarID = parsedAvatarInfo.avatarID;
        this.avatarUnlockType = parsedAvatarInfo.avatarUnlockType;
        this.unlockStage = parsedAvatarInfo.unlockStage;
        
        if(this.avatarUnlockType == AvatarUnlockType.Auto)
        {
            this.isUnlocked = true;
        }
        else
        {
            this.isUnlocked = false;
        }
    }

    public override string ToString()
    {
        string s = string.Empty;
        s += base.ToString();
        s += " IsUnlocked: " + isUnlocked;
        return s;
    }
}

/// <summary>
/// Fields read from one row of the avatar info doc, before any unlock state exists.
/// </summary>
public class ParsedAvatarInfo
{
    public AvatarID avatarID;
    public AvatarUnlockType avatarUnlockType;
    public int unlockStage;

    public override string ToString()
    {
        string s = string.Empty;
        s += " AvatarID: " + avatarID;
        s += " AvatarUnlockType: " + avatarUnlockType;
        s += " UnlockStage: " + unlockStage;
        return s;
    }
}
