/*
 * Asset that holds a list of avatars under a single category.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerAvatarList : ScriptableObject
{
    public PlayerAvatar.Category category;
    public List<PlayerAvatar> avatarList;
}
