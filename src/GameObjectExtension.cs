using UnityEngine;
using System;

/// <summary>
/// Sits on each udder: follows the finger that owns it, stretches the udder and raises the milk level
/// while it is pulled down, and plays the fill when the finger lifts after a pull.
/// </summary>
public class GameObjectExtension : MonoBehaviour {

	public int fingerId = -1; // -1: no finger owns the udder
	public Vector3 clickedPosition; // The finger's world point last frame; y exactly 0 means none
	public bool beingDragged = false;
	public float dragRatio = 0;

	// A move up is no pull
	public void fixLessThanZero() {
		if(dragRatio < 0) {
			dragRatio = 0;
		}
	}

	// Called each frame with the owning finger's touch
	public void workForTouch(Touch touch) {
		UdderController udderController = FindObjectOfType<UdderController>();

		if(touch.phase == TouchPhase.Ended) {
			if(beingDragged) {
				udderController.playFill();

				if(MainMenuController.isMultiplayer) {
					GameObject[] udders = { udderController.udder1, udderController.udder2, udderController.udder3, udderController.udder4 };
					MainMenuController.sendPacket("Udder" + (Array.IndexOf(udders, gameObject) + 1));
				}
			}

			// Free the udder
			fingerId = -1;
			clickedPosition = new Vector3();
			beingDragged = false;
			transform.localScale = new Vector3(1, 1, 1);
			return;
		}

		// Same rule as UdderController.checkUdderDrags
		Vector3 touchPosition = Camera.main.ScreenToWorldPoint(touch.position);
		if(clickedPosition.y != 0f && clickedPosition != touchPosition) {
			dragRatio = clickedPosition.y - touchPosition.y;
		}
		else {
			dragRatio = 0;
		}

		fixLessThanZero();
		clickedPosition = touchPosition;

		// Pulled down: stretch the udder and raise the milk
		if(dragRatio > 0) {
			beingDragged = true;
			transform.localScale = new Vector3(1, 1.5f, 1);
			Vector3 level = udderController.milkLevel.transform.localPosition;
			udderController.milkLevel.transform.localPosition = new Vector3(level.x, level.y + dragRatio * 0.1f, level.z);
		}
	}
}
