/*
 * Runs the local player's round: it routes touches to the four udders, counts the timer, and ends
 * the game when the milk level's local y passes -1.99. In multiplayer the round stays paused until
 * RemoteUdderController reports both players ready. Until then, the alias is broadcast every
 * fourth frame until acknowledged. On finishing, "OpponentFinished" is sent. Whoever finishes
 * before the opponent's packet arrives wins, and matching time strings show a draw. Static flags
 * shared with RemoteUdderController carry state across scene loads, so Start resets the ones that
 * must not persist. Pause, rematch, restart, leaderboard, Facebook login and an interstitial ad
 * shown after every second finished game round it out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Telrolin.Plugins.ExternalServices;
using Telrolin.Plugins.Ads;
using Facebook.Unity;
using UnityEngine.SceneManagement;
using Telrolin.Plugins.GameServices;

#region struct
/// <summary>
/// Compile-time string constants for leaderboard and achievement identifiers, grouped in one static
/// class.
/// </summary>
public static class GPSConstants {

	public const string leaderboard_comtelrolinomilkthecowfreeleaderboard = "LEADERBOARD_ID_PLACEHOLDER";

	public const string achievement_a1 = "ACHIEVEMENT_A1_ID_PLACEHOLDER";

	public const string achievement_a2 = "ACHIEVEMENT_A2_ID_PLACEHOLDER";

	public const string achievement_a3 = "ACHIEVEMENT_A3_ID_PLACEHOLDER";

	public const string achievement_a4 = "ACHIEVEMENT_A4_ID_PLACEHOLDER";

	public const string achievement_a5 = "ACHIEVEMENT_A5_ID_PLACEHOLDER";

	public const string leaderboard_leaderboard = "LEADERBOARD_LEADERBOARD_ID_PLACEHOLDER";

}


#endregion

public class UdderController : MonoBehaviour {

	// Milk Level
	public GameObject milkLevel;

	// Milk fill sounds
	public AudioClip[] fillSounds;
	public AudioClip[] halfFilledSounds;
	public AudioClip cowSound;

	// Timer
	public Text minutes;
	public Text secs;
	public Text milliSecs;
	/// <summary>
	/// Seconds accumulated by countTime. gameOver submits it as whole milliseconds.
	/// </summary>
	private double timer;

	// Usefull for pausing and game over
	List<GameObject> allUdders = new List<GameObject>(); 
	/// <summary>
	/// Stops the timer and the win check. In multiplayer Update also forces it on until both
	/// players are ready.
	/// </summary>
	public bool isPaused = false;
	public GameObject panel;
	public GameObject gameOverPanel;
	public GameObject multiGameOver;
	public GameObject restartButton;
	public GameObject pauseButtonHover;

	// Waiting panel in case of multiplayer game
	public GameObject waitingPanel;

	// Connect with facebook button
	public GameObject connectWithFbButton;

	// Second player
	public GameObject secondPlayer;
	/// <summary>
	/// Starts true so Update hides the waiting panel and cancels its text animation exactly once.
	/// </summary>
	private bool waitingPanelShown = true;

	// Background for the second player image
	public GameObject secondPlayerBackground;

	// ONLY used for raycasting
	public GameObject udder1;
	public GameObject udder2;
	public GameObject udder3;
	public GameObject udder4;
	public bool isIPad = false;

	// Pause Button
	public GameObject pauseButton;

	// Bool to know if good thing happened or not
	// Also used to stop time alongside isPaused variable
	private bool workForTouch = true;
	private bool hasFinished = false;

	// Final Time
	public Text yourTime;

	/// <summary>
	/// Static, so Start resets it. It is true only when the local player finished before the
	/// opponent's "OpponentFinished" arrived.
	/// </summary>
	public static bool iWin = false;
	public static bool myAliasSent = false;
	bool myTimeSent = false;
	/// <summary>
	/// Once set, the current time is sent every fourth frame for the rest of the scene.
	/// </summary>
	private bool shouldSendCounterText = false;
	public Text waitingText;

	// Draw objects
	public GameObject draw;
	public GameObject RematchHover; // Buttons to hide in case of draw
	/// <summary>
	/// True until the draw screen has been shown, making the draw handling one-shot.
	/// </summary>
	private bool isDraw = true; 

	// Background
	public GameObject background;

	public Sprite ipadSprite;

	/// <summary>
	/// Last formatted time as "mm:ss:cc", written by countTime and used for the final screens, the
	/// "Time:" packet and friend invites.
	/// </summary>
	private string counterText;

	public Text singleYourTime;


	// Use this for initialization
	void Start () {
		// Statics outlive scene loads, so leftovers from the previous match are cleared here.
		RemoteUdderController.isRematchRequesed = false;

		iWin = false;

		if(!MainMenuController.isMultiplayer) {
			secondPlayer.SetActive(false);
			waitingPanel.SetActive(false);
		}
		else {
			PlayerPrefs.SetInt("MCO", 1);
			// Start waitingText animation
			InvokeRepeating("animateText" ,0f , 0.35f);

			if(FB.IsLoggedIn) {
				MainMenuController.sendPacket("FacebookLoggedIn");
			}

			// Restart button is hidden in multiplayer games
			restartButton.SetActive(false);
		}

		// Add udders to the list so that we can pause it and stop it
		allUdders.Add(udder1);
		allUdders.Add(udder2);
		allUdders.Add(udder3);
		allUdders.Add(udder4);

		// Fixing second player's position so that it shows properly
		Vector2 spriteSize = new Vector2();
		spriteSize.x = secondPlayerBackground.GetComponent<SpriteRenderer>().sprite.bounds.size.x;
		spriteSize.y = secondPlayerBackground.GetComponent<SpriteRenderer>().sprite.bounds.size.y;

		// Screen point (0, Screen.height) is the top-left corner. z is then fixed at -7 before
		// placing the second player there.
		Vector3 topLeftOfScreen = Camera.main.ScreenToWorldPoint(new Vector2(0, Screen.height));
		topLeftOfScreen.z = -7;
		secondPlayer.transform.position = topLeftOfScreen;

	}

	/// <summary>
	/// A nonzero stored y means an earlier sample exists. If the pointer moved, dragRatio becomes
	/// the old world y minus the new one, so a stored 2.0 and a current 1.4 give 0.6. The current
	/// world position is stored at the end for the next call.
	/// </summary>
	void checkUdderDrags(GameObject udder) {
		Vector3 tempMousePosition = Input.mousePosition;

		if(udder.GetComponent<GameObjectExtension>().clickedPosition.y > 0f || udder.GetComponent<GameObjectExtension>().clickedPosition.y < 0f) {
			if(udder.GetComponent<GameObjectExtension>().clickedPosition != tempMousePosition) {
				udder.GetComponent<GameObjectExtension>().beingDragged = true;
				udder.GetComponent<GameObjectExtension>().dragRatio = udder.GetComponent<GameObjectExtension>().clickedPosition.y - Camera.main.ScreenToWorldPoint(tempMousePosition).y;
			}
			else {
				udder.GetComponent<GameObjectExtension>().dragRatio = 0;
			}
		}
		else {
			udder.GetComponent<GameObjectExtension>().dragRatio = 0;
		}	

		udder.GetComponent<GameObjectExtension>().fixLessThanZero();
		udder.GetComponent<GameObjectExtension>().clickedPosition = Camera.main.ScreenToWorldPoint(tempMousePosition);
	}

	public void inviteFriends() {
		// Passes the last formatted time string to the invite.
		ExternalServiceController.Instance.InviteFriends(counterText);
	}

	// Animating waiting in waiting panel
	void animateText() {
		// Advances through four texts; any other text, including the initial one, resets to
		// "Waiting".
		if(waitingText.text.Equals("Waiting")) {
			waitingText.text = "Waiting.";
		}
		else if(waitingText.text.Equals("Waiting.")) {
			waitingText.text = "Waiting..";
		}
		else if(waitingText.text.Equals("Waiting..")) {
			waitingText.text = "Waiting...";
		}
		else {
			waitingText.text = "Waiting";
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Checking who won
		if(!isPaused && !hasFinished) { // Important so that the opposite doesn't trigger the event too
			// A local y above -1.99 means the milk is full, which ends the round. hasFinished
			// keeps gameOver from running again.
			if(milkLevel.transform.localPosition.y > -1.99f) {
				gameOver();
			}
		}


		if(MainMenuController.isMultiplayer == true) { // In case of multiplayer game
			// In multiplayer the game stays paused until the handshake completes, but once
			// finished it is left unpaused by this check; a pause the player asked for stays.
			if(secondPlayer.GetComponent<RemoteUdderController>().bothPlayersReady == false && !hasFinished == true) {
				// will pause at first till both players are ready
				isPaused = true;
			}
			else if(!panel.activeSelf) {
				// Unpauses only while the pause panel is hidden, so a pause the player opened
				// stays in effect.
				isPaused = false;
			}

			if(myAliasSent == false) {
				// Resent every fourth frame until RemoteUdderController sees "AliasReceived".
				if(Time.frameCount % 4 == 0) {
					MainMenuController.sendPacket("Name:"+MainMenuController.myAlias);
				}
			}

			if(hasFinished == false) {
				if(secondPlayer.GetComponent<RemoteUdderController>().bothPlayersReady == true) { // will not start till both are ready
					countTime();
				}
			}

			// Waiting panel
			if(waitingPanelShown) {
				if(secondPlayer.GetComponent<RemoteUdderController>().bothPlayersReady) {
					waitingPanel.SetActive(false);
					waitingPanelShown = false;
					CancelInvoke();
				}
			}

			// Drawing calculations
			if(hasFinished && RemoteUdderController.OpponentFinished && counterText.Equals(secondPlayer.GetComponent<RemoteUdderController>().remoteScoreString) && isDraw) {
				secondPlayer.GetComponent<RemoteUdderController>().youWin.SetActive(false);
				secondPlayer.GetComponent<RemoteUdderController>().youLose.SetActive(false);
				
				draw.SetActive(true);
				isDraw = false;
			}	

			if(hasFinished && RemoteUdderController.OpponentFinished) {
				RematchHover.SetActive(false);
			}
			
		}
		else { // In case of single player
			if(!isPaused == true) {
				countTime();
			}
		}

		// Handling escape button to go to menu directly
		if(Input.GetKeyDown(KeyCode.Escape)) {
			// The first Escape press pauses; a press while paused goes to the main menu.
			if(!isPaused == true) {
				pauseGame();
			}
			else {
				goToMainMenu();
			}
		}

		// To work for touch solely
		if(workForTouch) {
			// Handling click and raycasting to distinguish drags
			if(Input.touchCount > 0){
				// Each touch is raycast so a finger landing on an udder can claim it.
				for(int i = 0; i < Input.touchCount; ++i){
					Ray rayTouch = Camera.main.ScreenPointToRay(Input.touches[i].position);
					rayTouchOrMouse(rayTouch, i);
				}
			}
			
			// Each udder then receives only the touch whose fingerId it claimed.
			foreach(GameObject tempUdder in allUdders){
				foreach(Touch tempTouch in Input.touches) {
					if(tempUdder.GetComponent<GameObjectExtension>().fingerId == tempTouch.fingerId){
						tempUdder.GetComponent<GameObjectExtension>().workForTouch(tempTouch);
					}
				}
			}
		}
		
		if(shouldSendCounterText) {
			if(Time.frameCount % 4 == 0) { 
				MainMenuController.sendPacket("Time:"+counterText);
			}
			
		}
		
	}

	private void rayTouchOrMouse(Ray rayTouch, int id) {
		// GetRayIntersection returns the first 2D collider along the ray. An udder is claimed only
		// while its fingerId is -1, so a finger already assigned keeps it.
		RaycastHit2D rayTouchHit = Physics2D.GetRayIntersection (rayTouch);

		if(rayTouchHit.collider != null) {
			if(rayTouchHit.collider.transform.gameObject == udder1) {

				if(udder1.GetComponent<GameObjectExtension>().fingerId == -1) { 
					udder1.GetComponent<GameObjectExtension>().fingerId = Input.touches[id].fingerId;

				}

			}
			else if(rayTouchHit.collider.transform.gameObject == udder2) {

				if(udder2.GetComponent<GameObjectExtension>().fingerId == -1) {
					udder2.GetComponent<GameObjectExtension>().fingerId = Input.touches[id].fingerId;
				}

			}
			else if(rayTouchHit.collider.transform.gameObject == udder3) {

				if(udder3.GetComponent<GameObjectExtension>().fingerId == -1) {
					udder3.GetComponent<GameObjectExtension>().fingerId = Input.touches[id].fingerId;

				}

			}
			else if(rayTouchHit.collider.transform.gameObject == udder4) {

				if(udder4.GetComponent<GameObjectExtension>().fingerId == -1) {
					udder4.GetComponent<GameObjectExtension>().fingerId = Input.touches[id].fingerId;
				}
			}
		}
	}

	public void playFill() {
		// Random.Range with int bounds excludes the maximum, so it picks indices 0–3 or 0–4.
		// fillSounds therefore needs four clips and halfFilledSounds five.
		if(milkLevel.transform.position.y < -3.12f) { // seems like 37%
			GetComponent<AudioSource>().PlayOneShot(fillSounds[Random.Range(0, 4)]);
		}
		else {
			GetComponent<AudioSource>().PlayOneShot(halfFilledSounds[Random.Range(0, 5)]);
		}
	}

	private void countTime() {
		timer += Time.deltaTime;
		int iSecs, iMins, iMillis;
		double newTime = timer * 1000;
		// For timer = 75.4567: newTime = 75456.7, the remainder 456.7 truncates to 456, and
		// dividing by 10 gives 45 hundredths. Seconds are 75 % 60 = 15 and minutes are 1, so the
		// display reads "01:15:45".
		iMillis = (int)(newTime % 1000) / 10;
		iSecs = (int)timer % 60;
		iMins = (int)(timer / 60);

		// At 60 minutes the round ends. gameOver sets isPaused and hasFinished, which stops
		// further countTime calls.
		if(iMins == 60) {
			gameOver();
		}
		
		string realTime = string.Format ("{0:0#}:{1:0#}:{2:0#}", iMins, iSecs, iMillis);
		string minutesText = string.Format ("{0:0#}", iMins);
		string secondsText = string.Format ("{0:0#}", iSecs);
		string millisecondsText = string.Format ("{0:0#}", iMillis);

		// change timer UI
		minutes.text = minutesText;
		secs.text = secondsText;
		milliSecs.text = millisecondsText;

		counterText = realTime;

		// Once the opponent has finished, the local clock is sent to them every fourth frame while
		// it keeps running.
		if(RemoteUdderController.OpponentFinished == true) {
			shouldSendCounterText = true;
		}

	}

	public void showLeaderBoards() {
		GameServiceController.Instance.OpenLeaderboard();
	}

	void gameOver() {
		// The cow sound starts now, and the game count and ad check run 1.4 seconds later in
		// WaitForSound.
		GetComponent<AudioSource>().PlayOneShot(cowSound);

		StartCoroutine(WaitForSound());
		// Push down udders in UDDER MODE
		foreach(GameObject tempUdder in allUdders) {
			// Every udder is squashed to 0.75 height to show that the round is over.
			tempUdder.transform.localScale = new Vector3(1, 0.75f,1);
		}

		pauseButtonHover.SetActive(true);

		// Final screen stuff
		yourTime.text = counterText;

		isPaused = true;
		hasFinished = true;
		workForTouch = false;

		Debug.Log("SCORE IS:"+(long)(timer * 1000));
		// Submitted in milliseconds, so 75.4567 seconds becomes 75456.
		GameServiceController.Instance.SubmitScore((long)(timer * 1000));

		if(MainMenuController.isMultiplayer) {
			MainMenuController.sendPacket("OpponentFinished");

			// No "OpponentFinished" has arrived yet, so the local player finished first and wins.
			// The time is then sent so the opponent can display it.
			if(RemoteUdderController.OpponentFinished == false) {
				iWin = true;
				secondPlayer.GetComponent<RemoteUdderController>().youLose.SetActive(false);
				shouldSendCounterText = true;
			}

			multiGameOver.SetActive(true);
			pauseButtonHover.SetActive(true);
		}
		else {
			gameOverPanel.SetActive(true);
			pauseButtonHover.SetActive(true);

			singleYourTime.text = "Your Time is  "+counterText;

			if(FB.IsLoggedIn) {
				connectWithFbButton.SetActive(false);
			}
		}
	}

	void ReportCallback(bool obj) {
		Debug.Log("SCORE REPORT DONE: "+ obj);
	}


	IEnumerator WaitForSound() {
		yield return new WaitForSeconds(1.4f);

		// The finished-game count is stored in PlayerPrefs, so it persists between sessions.
		int overCount = PlayerPrefs.GetInt("gamescount");
		overCount += 1;
		PlayerPrefs.SetInt("gamescount", overCount);

		// Odd counts skip the ad: game 1 returns here, and game 2 shows the interstitial.
		if(overCount % 2 > 0) {
			yield break;
		}

		AdsController.Instance.ShowInterstatialAd();
	}

	// Pausing the game
	public void pauseGame() {
		isPaused = true;
		workForTouch = false;
		panel.SetActive(true);
		pauseButtonHover.SetActive(true);
	}

	/* Multiplayer */
	public void startOnlineGame() {
		MainMenuController.isMultiplayer = true;
		SceneManager.LoadScene(1);
	}

	// Rematch
	public void startRematch() {
		// The "DoRematch" packet makes the opponent reload the scene as well.
		MainMenuController.sendPacket("DoRematch");
		MainMenuController.isMultiplayer = true;
		
		SceneManager.LoadScene(1);
	}

	// Resume the game to its normal pace
	public void resumeGame() {
		isPaused = false;
		workForTouch = true;
		panel.SetActive(false);
		pauseButtonHover.SetActive(false);
	}

	// Restart level
	public void restartLevel() {
		// Clearing the flag makes the reloaded scene run as a single-player game.
		MainMenuController.isMultiplayer = false; 
		SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
	}

	// Going back to main menu
	public void goToMainMenu() {
		SceneManager.LoadScene(0); // main menu
	}

	public void connectWithFacebook() {
		Debug.Log("FACEBOOK");
		// If the SDK is not initialized yet, it is initialized first and the login is started from
		// onInitComplete.
		if(FB.IsInitialized) {
			FB.LogInWithPublishPermissions(new List<string>() { "publish_actions" }, LoginCallback);
		}
		else {
			FB.Init(onInitComplete);
		}

	}

	void onInitComplete() {
		if(FB.IsInitialized) {
			FB.LogInWithPublishPermissions(new List<string>() { "publish_actions" }, LoginCallback);
		}
	}

	private void LoginCallback(IResult result) {
		// The connect button is hidden only on a successful login; an error or a cancel leaves it
		// visible.
		if (result.Error != null)
		{
			print("Error Response:\n" + result.Error);
		}
		else if(!FB.IsLoggedIn)
		{
			print("login cancelled");
		}
		else
		{
			print("Login was successful!");
			connectWithFbButton.SetActive(false);
		}
	}

	public void sendRematchRequest() {
		// RemoteUdderController returns on "RematchRequest" without acting on it.
		MainMenuController.sendPacket("RematchRequest");
	}
}
