using UnityEngine;

public class AvatarController : Singleton<AvatarController>
{
    // Server Calls
    public void ChangeAvatar(AvatarID avatarID, RequestFinishedDelegate changeAvatarCompletionCallback)
    {
        // The server receives the avatar's sprite name, which is its enum string.
        ServerAPI.ChangeAvatar(AvatarModel.GetAvatarSpriteString(avatarID), changeAvatarCompletionCallback);
    }
}
