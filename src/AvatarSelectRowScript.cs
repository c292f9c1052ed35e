/*
 * Builds one row of NUMBER_OF_ITEMS avatar slots under container, fills them in order from the
 * given list and leaves the remaining slots empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class AvatarSelectRowScript : MonoBehaviour
{
    public static readonly int NUMBER_OF_ITEMS = 10;
    private static readonly float SPACE_BETWEEN_ITEMS = 1.05f;

    public Transform container;
    public GameObject avatarSelectIconPrefab;

    public void Init(List<AvatarID> avatarIDList)
    {
        // Ten slots are always created: IDs past the tenth are ignored, and a short or null list
        // yields hidden None slots.
        for (int i = 0; i < NUMBER_OF_ITEMS; i++)
        {
            GameObject avatarSelectIconGameObject = GameObject.Instantiate(this.avatarSelectIconPrefab);
            avatarSelectIconGameObject.transform.SetParent(container);
            // x runs from -4.7 for i = 0 to -4.7 + 9 × 1.05 = 4.75 for i = 9.
            avatarSelectIconGameObject.transform.localPosition = new Vector3(-4.7f + i * SPACE_BETWEEN_ITEMS, 0, 0);
            avatarSelectIconGameObject.transform.localScale = Vector3.one;

            AvatarSelectIconScript avatarSelectIconScript = avatarSelectIconGameObject.GetComponent<AvatarSelectIconScript>();
            if (avatarIDList != null && i < avatarIDList.Count)
            {
                avatarSelectIconScript.Init(avatarIDList[i]);
            }
            else
            {
                avatarSelectIconScript.Init(AvatarID.None);
            }
        }
    }
}
