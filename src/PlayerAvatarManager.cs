/*
 * Tracks which avatars the player owns and which one is worn, and persists both through
 * SaveManager. The owned list is saved as avatar IDs, each followed by a pipe. Loading rebuilds it
 * from the catalog in playerAvatarList and pushes the current avatar onto GameManager's player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class PlayerAvatarManager : MonoBehaviour
{
	public PlayerAvatarList playerAvatarList;
	public List<PlayerAvatar> inventoryPlayerAvatar;
	public PlayerAvatar currentAvatar;

	private static PlayerAvatarManager instance;

	public static PlayerAvatarManager Instance { 
		get {
			if (instance == null)
			{
				instance = FindObjectOfType<PlayerAvatarManager>();
			}
			return instance;
		}
	}

	void Awake()
	{
		instance = this;
	}

	public static int[] tierPricesInCoins = new int[9]{ 20, 30, 35, 40, 50, 50, 50, 50, 50 };
	public static int[] tierPricesInGems = new int[9]{ 10, 20, 30, 40, 50, 50, 50, 50, 50 };

	public void AddAvatar(PlayerAvatar avatar)
	{
		// Matches by id, so adding an avatar already owned, even as a different object, does
		// nothing.
		if (inventoryPlayerAvatar.Find(x => x.id == avatar.id) == null)
		{
			inventoryPlayerAvatar.Add(avatar);
		}
	}

	public void AddAvatar(int id)
	{
		if (inventoryPlayerAvatar.Find(x => x.id == id) == null)
		{
			inventoryPlayerAvatar.Add(playerAvatarList.avatarList.Find(x => x.id == id));
		}
	}

	public bool IsAvatarOwned(PlayerAvatar avatar)
	{
		// Uses the list's equality check on the object, unlike the int overload, which matches by
		// id.
		return inventoryPlayerAvatar.Contains(avatar);
	}

	public bool IsAvatarOwned(int avatarId)
	{
		return inventoryPlayerAvatar.Find(x => x.id == avatarId) != null;
	}

	public bool IsAvatarCollectionOwned(int avatarCollectionId)
	{
		return inventoryPlayerAvatar.Find(x => x.collectionId == avatarCollectionId) != null;
	}

	public void SetAvatar(PlayerAvatar avatar)
	{
		if (avatar == null)
		{
			return;
		}
		currentAvatar = avatar;
		GameManager.Instance.player.SetAvatar(avatar);
	}

	public PlayerAvatar GetAvatarById(int avatarId)
	{
		PlayerAvatar avatar = playerAvatarList.avatarList.Find(it => it.id == avatarId);
		// An unknown id falls back to the first catalog entry, so a stale saved id loads as that
		// avatar instead of failing; this requires a non-empty catalog.
		return avatar != null ? avatar : playerAvatarList.avatarList[0];
	}

	public void SaveAvatars()
	{
		SaveManager.Instance.CurrentAvatar = currentAvatar.id;
		var inventoryIds = new System.Text.StringBuilder();
		foreach (var itemAvatar in inventoryPlayerAvatar)
		{
			inventoryIds.Append(itemAvatar.id).Append("|");
		}
		SaveManager.Instance.AvatarInventory = inventoryIds.ToString();
	}

	public void LoadAvatars()
	{
		int currentAvatarId = SaveManager.Instance.CurrentAvatar;
		currentAvatar = GetAvatarById(currentAvatarId);
		GameManager.Instance.player.SetAvatar(currentAvatar);
		string inventoryIds = SaveManager.Instance.AvatarInventory;
		inventoryPlayerAvatar.Clear();
		// For example, 3|7| splits into 3, 7 and a trailing empty string; the loop stops at the
		// first empty piece.
		var ids = inventoryIds.Split('|');
		foreach (var idStr in ids)
		{
			if (string.IsNullOrEmpty(idStr))
			{
				break;
			}
			else
			{
				inventoryPlayerAvatar.Add(GetAvatarById(int.Parse(idStr)));
			}
		}
	}
}
