using UnityEngine;

/// <summary>
/// The main menu's script; the race uses only its multiplayer state and the room: packets are sent
/// to the opponent, and each one received goes to the race's RemoteUdderController.
/// </summary>
public class MainMenuController : MonoBehaviour {

	public static bool isMultiplayer = false;

	// The signed-in player's alias
	public static string myAlias = RealTimeRoom.alias;

	static MainMenuController() {
		RealTimeRoom.join(onRealTimeMessageReceived);
	}

	public static void sendPacket(string data) {
		RealTimeRoom.send(data);
	}

	// Packets wait in the room while no online race is loaded
	static bool onRealTimeMessageReceived(string data) {
		RemoteUdderController remote = FindObjectOfType<RemoteUdderController>();
		if(!isMultiplayer || remote == null) {
			return false;
		}

		remote.recieveSomeData(data);
		return true;
	}
}
