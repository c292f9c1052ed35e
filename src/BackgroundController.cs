/*
 * Creates the stage background prefab, tracks the script on it and unlocks platforms on it.
 * Platform unlock flags live in BackgroundModel.platformUnlockedDict. A prestige resets every
 * flag, and SetPlatformAvailable raises a platform and marks it, cascading to the platforms below
 * it. Loading a new background first retheme the clan ship and destroys the old background.
 */
using System;


using UnityEngine;

public class BackgroundController : Singleton<BackgroundController>
{
    // Info about current background, so we can manage its platforms, etc
    private BackgroundScript currentBackgroundScript;
    public ParticleSystem platformRisePS;

    void Awake()
    {
        PrestigeModel.instance.prestigeDelegate += PrestigeHandler;
    }

    //-- Message Handlers --
    private void PrestigeHandler()
    {
        // Resets every PlatformPosition value, None included, to locked.
        string[] allplatformPositionString = Enum.GetNames(typeof(PlatformPosition));

        for (int i = 0; i < allplatformPositionString.Length; i++)
        {
            BackgroundModel.instance.platformUnlockedDict[allplatformPositionString[i].GetEnum<PlatformPosition>()] = false;
        }
    }

    public void LoadClanDungeonBackground()
    {
    }

    public BackgroundScript LoadCreateBackgroundByStageLevel(int stageLevel)
    {
        // The theme is always looked up for CharacterType.SwordMaster.
        BackgroundType bgTheme = BackgroundModel.instance.GetBackgroundThemeByLevel(stageLevel, CharacterType.SwordMaster);

        return LoadAndCreateBackground(bgTheme);
    }

    public BackgroundScript LoadAndCreateBackground(BackgroundType bgTheme)
    {
        // first change ship, then bg
        ClanShipController.instance.ChangeClanShipTheme(bgTheme);

        if (currentBackgroundScript != null)
        {
            GameObject.Destroy(currentBackgroundScript.gameObject);
        }

        // The path is built from the theme name, for example "Prefabs/BackgroundPrefabs/" + theme
        // + "BGPrefab".
        GameObject bgGO = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/BackgroundPrefabs/" + bgTheme + "BGPrefab"));
        bgGO.transform.localPosition = BackgroundModel.instance.GetBackgroundPos();

        currentBackgroundScript = bgGO.GetComponent<BackgroundScript>();
        if (currentBackgroundScript != null)
        {
            return currentBackgroundScript;
        }
        else
        {
            // The new object stays in the scene, but the method returns null and
            // currentBackgroundScript is left null.
            GHDebug.LogError(bgTheme + " prefab does not have a background script!");
        }

        return null;
    }

    public void DestroyCurrentBackground()
    {
        if (currentBackgroundScript != null)
        {
            GameObject.Destroy(currentBackgroundScript.gameObject);
        }
    }

    public void SetPlatformAvailable(PlatformPosition platformPosition)
    {
        if (platformPosition == PlatformPosition.None)
        {
            return;
        }

        // The rise effect plays only the first time a platform is unlocked; later calls just run
        // the cascade below.
        if (!BackgroundModel.instance.platformUnlockedDict[platformPosition])
        {
            currentBackgroundScript.SetPlatformAvailable(platformPosition, platformRisePS);
            BackgroundModel.instance.platformUnlockedDict[platformPosition] = true;
        }

        // Unlocking a higher platform also unlocks the ones below it on the same side. For
        // TopRight, that is BottomRight, MiddleBottomRight and MiddleTopRight. The nested calls
        // end because the bottom positions cascade no further.
        switch (platformPosition)
        {
            case PlatformPosition.TopLeft:
                SetPlatformAvailable(PlatformPosition.BottomLeft);
                break;
            case PlatformPosition.MiddleBottomRight:
                SetPlatformAvailable(PlatformPosition.BottomRight);
                break;
            case PlatformPosition.MiddleTopRight:
                SetPlatformAvailable(PlatformPosition.BottomRight);
                SetPlatformAvailable(PlatformPosition.MiddleBottomRight);
                break;
            case PlatformPosition.TopRight:
                SetPlatformAvailable(PlatformPosition.BottomRight);
                SetPlatformAvailable(PlatformPosition.MiddleBottomRight);
                SetPlatformAvailable(PlatformPosition.MiddleTopRight);
                break;
        }
    }
}
