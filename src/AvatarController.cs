using UnityEngine;

public class AvatarController : Singleton<AvatarController>
{
    void Awake()
    {
        // Once the saved game is in, each pick of the player is sent to the server.
        GameController.instance.GameLoadedDelegate += () => AvatarModel.instance.AvatarChangedDelegate += (avatarID) => ChangeAvatar(avatarID, null);
    }

    // Server Calls
    public void ChangeAvatar(AvatarID avatarID, RequestFinishedDelegate changeAvatarCompletionCallback)
    {
        // The server receives the avatar's sprite name, which is its enum string.
        ServerAPI.ChangeAvatar(AvatarModel.GetAvatarSpriteString(avatarID), changeAvatarCompletionCallback);
    }
}
