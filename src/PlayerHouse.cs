using UnityEngine;

/// <summary>
/// A house (the player's or a visited friend's), one prefab a size: its rooms and the room the
/// player is in. HouseEditorManager instantiates it, then calls LoadRooms and SetCurrentRoom.
/// </summary>
public class PlayerHouse : MonoBehaviour
{
	public PlayerHouseRoom[] rooms;
	private int currentRoomIndex;

	public PlayerHouseRoom CurrentRoom
	{
		get { return rooms[currentRoomIndex]; }
	}

	/// <summary>
	/// Puts the house under HouseEditorManager.houseParent (which the editor pans), in place of
	/// the one it replaces, and reads every room's tilemaps.
	/// </summary>
	public void LoadRooms()
	{
		HouseEditorManager editor = HouseEditorManager.Instance;
		foreach (PlayerHouse house in editor.houseParent.GetComponentsInChildren<PlayerHouse>(true))
		{
			if (house != this && house != editor.currentHouse && house != editor.loadedFriendHouse)
				Destroy(house.gameObject);
		}
		transform.SetParent(editor.houseParent, false);

		for (int i = 0; i < rooms.Length; i++)
			rooms[i].Load();
	}

	/// <summary>
	/// The room becomes the location the grid lookups read.
	/// </summary>
	public void SetCurrentRoom(int index)
	{
		currentRoomIndex = index;
		LocationManager.Instance.currentLocation = CurrentRoom;
	}

	/// <summary>
	/// In edit mode the rooms other than the current one are dimmed.
	/// </summary>
	public void SetEditMode(bool enabled)
	{
		for (int i = 0; i < rooms.Length; i++)
			rooms[i].SetActiveEditRoom(!enabled || i == currentRoomIndex);
	}
}
