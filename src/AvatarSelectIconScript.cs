/*
 * One slot in the avatar picker. Awake hides the slot and disables its button. Init shows the icon
 * only for an unlocked avatar that is not None, and shows the border if it is the current pick. A
 * click assigns AvatarModel.currentAvatar, whose change delegate makes every slot update its own
 * border.
 */
using UnityEngine;

public class AvatarSelectIconScript : MonoBehaviour
{
    public tk2dSprite avatarIcon;
    public tk2dSlicedSprite border;
    public tk2dUIItem selectAvatarButton;
    private AvatarID avatarID;

    // Use this for initialization
    void Awake()
    {
        AvatarModel.instance.AvatarChangedDelegate += AvatarChangedHandler;
        selectAvatarButton.OnClick += SelectAvatarButtonHandler;
        // Stays disabled for empty or locked slots, because only Init turns it back on.
        selectAvatarButton.enabled = false;
        avatarIcon.gameObject.SetActive(false);
        border.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        AvatarModel.instance.AvatarChangedDelegate -= AvatarChangedHandler;
        selectAvatarButton.OnClick -= SelectAvatarButtonHandler;
    }

    public void Init(AvatarID iAvatarID)
    {
        avatarID = iAvatarID;
        if (avatarID != AvatarID.None && AvatarModel.instance.IsUnlocked(avatarID))
        {
            selectAvatarButton.enabled = true;
            this.avatarIcon.gameObject.SetActive(true);
            this.avatarIcon.SetSprite(AvatarModel.GetAvatarSpriteString(avatarID));

            if (AvatarModel.instance.IsCurrentAvatar(avatarID))
            {
                this.border.gameObject.SetActive(true);
            }
        }
    }

    public void SelectAvatarButtonHandler()
    {
        AudioController.instance.PlaySound(SoundEnum.TapButton1);
        // Assigning through the property fires AvatarChangedDelegate, which also reaches this
        // slot's AvatarChangedHandler.
        AvatarModel.instance.currentAvatar = avatarID;
    }

    private void AvatarChangedHandler(AvatarID newCurrentAvatarID)
    {
        // Every slot hears each change, so exactly the matching slot shows its border.
        if (avatarID == newCurrentAvatarID)
        {
            this.border.gameObject.SetActive(true);
        }
        else
        {
            this.border.gameObject.SetActive(false);
        }
    }
}
