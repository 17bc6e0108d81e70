/*
 * Plays the opponent's side of a two-player match from plain string packets passed to
 * recieveSomeData, and answers each one through MainMenuController.sendPacket. A readiness
 * handshake gates the match: OnBecameVisible marks this side ready and sends "Ready", the opponent
 * acknowledges with "ReceivedReady", and Update raises bothPlayersReady once all three flags hold.
 * UdderController polls that flag and reads remoteScoreString, youWin and youLose. The static
 * fields are shared with UdderController and keep their values across scene loads. Update also
 * eases the four remote udders back toward normal scale after "Udder" packets stretch them.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Telrolin.Plugins.Ads;
using Facebook.Unity;
using UnityEngine.SceneManagement;

public class RemoteUdderController : MonoBehaviour {

	/// <summary>
	/// Start and the packet handler index entries 0 to 3 of udderBlobs and udders, so each array
	/// needs at least four elements.
	/// </summary>
	public GameObject[] udderBlobs;
	public GameObject[] udders;
	public GameObject milkLevel;
	public bool udder1Dragged = false;
	public bool udder2Dragged = false;
	public bool udder3Dragged = false;
	public bool udder4Dragged = false;
	private float udderAnimationSpeed;
	public Text remoteScore;
	private Transform[] originalMilkBlobs = new Transform[4];
	private Transform[] originalUdders = new Transform[4];
	/// <summary>
	/// Static, so it is reset in Start. It is set by the "OpponentFinished" packet and read by
	/// UdderController to decide the winner and the draw.
	/// </summary>
	public static bool OpponentFinished = false;
	public GoogleAnalyticsV4 googleAnalytics;
	/// <summary>
	/// Static, so the alias survives scene reloads such as a rematch. Only the first "Name:" packet
	/// is stored while the field is still empty.
	/// </summary>
	public static string opponentName = string.Empty;
	private bool milkLevelIsActive = false;
	public bool bothPlayersReady = false;
	private bool meReady = false;
	private bool opponentReady = false;
	public GameObject youWin;
	public GameObject youLose;
	public Text opponentNameText;
	private bool opponentNameSet = false;
	private bool opponentReceivedReady = false;
	public static bool isRematchRequesed =false;
	public string remoteScoreString;
	public static bool isRematch = false;

	// Use this for initialization
	void Start () {
		OpponentFinished = false;

		// Save initial udder positions
		originalMilkBlobs[0] = udderBlobs[0].transform;
		originalMilkBlobs[1] = udderBlobs[1].transform;
		originalMilkBlobs[2] = udderBlobs[2].transform;
		originalMilkBlobs[3] = udderBlobs[3].transform;

		originalUdders[0] = udders[0].transform;
		originalUdders[1] = udders[1].transform;
		originalUdders[2] = udders[2].transform;
		originalUdders[3] = udders[3].transform;

		// Names longer than 13 characters are cut: a 16-character alias shows its first 13
		// characters followed by "...".
		if(!opponentName.Equals(string.Empty)) {
			if(opponentName.Length > 13) {
				opponentNameText.text = opponentName.Substring(0,13)+"...";
			}
			else {
				opponentNameText.text = opponentName;
			}
		}
	
	}
	
	// Update is called once per frame
	void Update () {

		// Serves as the Lerp fraction. At 60 fps it is about 0.67. Below 40 fps it exceeds 1, and
		// Vector3.Lerp clamps it, so the scale snaps straight to its target.
		udderAnimationSpeed = Time.deltaTime * 40;
		if(udder1Dragged) {
			udders[0].transform.localScale = Vector3.Lerp(originalUdders[0].localScale, new Vector3(1,1.5f), udderAnimationSpeed);
		}
		else {
			udders[0].transform.localScale = Vector3.Lerp(udders[0].transform.localScale, new Vector3(1,1), udderAnimationSpeed);
		}

		if(udder2Dragged) {
			udders[1].transform.localScale = Vector3.Lerp(originalUdders[1].localScale, new Vector3(1,1.5f), udderAnimationSpeed);
		}
		else {
			udders[1].transform.localScale = Vector3.Lerp(udders[1].transform.localScale, new Vector3(1,1), udderAnimationSpeed);
		}

		if(udder3Dragged) {
			udders[2].transform.localScale = Vector3.Lerp(originalUdders[2].localScale, new Vector3(1,1.5f), udderAnimationSpeed);
		}
		else {
			udders[2].transform.localScale = Vector3.Lerp(udders[2].transform.localScale, new Vector3(1,1), udderAnimationSpeed);
		}

		if(udder4Dragged) {
			udders[3].transform.localScale = Vector3.Lerp(originalUdders[3].localScale, new Vector3(1,1.5f), udderAnimationSpeed);
		}
		else {
			udders[3].transform.localScale = Vector3.Lerp(udders[3].transform.localScale, new Vector3(1,1), udderAnimationSpeed);
		}
	
		// Fix the bug that udders stay "dragged"
		if(udders[0].transform.localScale.y > 1.2f) {
			udder1Dragged = false;
		}
		else if(udders[1].transform.localScale.y > 1.2f) {
			udder2Dragged = false;
		}
		else if(udders[2].transform.localScale.y > 1.2f) {
			udder3Dragged = false;
		}
		else if(udders[3].transform.localScale.y > 1.2f) {
			udder4Dragged = false;
		}

		// The milk level object is switched on once, the first time its y rises above -8.9; the
		// flag stops the check from repeating.
		if(!milkLevelIsActive) {
			if(milkLevel.transform.localPosition.y > -8.9f) {
				milkLevel.SetActive(true);
				milkLevelIsActive = true;
			}
		}
		// Readiness is only re-checked every fourth frame, so bothPlayersReady can lag the last
		// flag by up to three frames.
		if(Time.frameCount % 4 == 0) { 
			if(!bothPlayersReady) {	
				if(opponentReady && meReady && opponentReceivedReady) {
					bothPlayersReady = true;
				}
			}
		}

		// After a rematch reload, "Ready" is resent unless the opponent already acknowledged one.
		// Clearing the request makes this a single send.
		if(isRematchRequesed) {
			if(!opponentReceivedReady) { 
				MainMenuController.sendPacket("Ready");
				isRematchRequesed = false;
			}
		}


	}

	/// <summary>
	/// Unity calls this when the renderer becomes visible to a camera. Seeing the opponent panel is
	/// what marks the local side as ready.
	/// </summary>
	void OnBecameVisible() {
		meReady = true;
		MainMenuController.sendPacket("Ready");
	}

	// Called when some data is received from opponent
	public void recieveSomeData(string data) {

		// Only the first alias is kept, but every "Name:" packet is acknowledged, so the sender
		// stops rebroadcasting even when an earlier acknowledgement was lost.
		if(data.StartsWith("Name:")) {
			// Substring(5) drops the five-character "Name:" prefix.
			if(opponentName.Equals(string.Empty)) {
				// Save my opponent's alias if haven't already 
				opponentName = data.Substring(5);
			}
			MainMenuController.sendPacket("AliasReceived");

			return;
		}
		else if(data.Equals("AliasReceived")) {
			// Sets UdderController's static flag, which stops its every-fourth-frame "Name:"
			// broadcast.
			UdderController.myAliasSent = true;
			return;
		}
		else if(data.Equals("Ready")) {
			// Both branches record that the opponent is ready. When this side is ready too, the
			// match can start here without waiting for Update's polling, provided our own "Ready"
			// was already acknowledged.
			if(meReady) {
				opponentReady = true;
				bothPlayersReady = opponentReceivedReady; // only once the opponent has acknowledged our "Ready"
			}
			else {
				opponentReady = true;
			}

			// Every "Ready" is acknowledged, so the opponent's opponentReceivedReady becomes true
			// even after repeats.
			MainMenuController.sendPacket("ReceivedReady");
			return;
		}
		else if(data.Equals("ReceivedReady")) {
			opponentReceivedReady = true;
			return;
		}
		else if(data.Equals("DoRematch")) {
			// Marks a rematch and queues a fresh "Ready" for after the reload of scene 1. There is
			// no return, so control falls through to the chain below, which matches nothing for
			// "DoRematch".
			isRematch = true;

			isRematchRequesed = true;
			MainMenuController.isMultiplayer = true;
			Application.LoadLevel(1);
		}
		else if(data.Equals("RematchRequest")) {
			return;
		} 

		// "Time:" packets carry the opponent's formatted clock. On the first match the name label
		// is also filled here if Start left it empty.
		if (data.StartsWith("Time:")) {
			if(!isRematch) {
				if(opponentNameText.text.Equals(string.Empty)) {
					if(opponentName.Length > 13) {
						opponentNameText.text = opponentName.Substring(0,13)+"...";
					}
					else {
						opponentNameText.text = opponentName;
					}
				}
			}

			// Kept as the raw string because UdderController detects a draw by comparing it
			// exactly with its own counterText.
			remoteScoreString = data.Substring(5);
			remoteScore.text = remoteScoreString;
		} 
		else if(data.StartsWith("Udder")) {
			// The trailing digit picks the udder. Its blob is shown at a fixed height for that
			// udder, keeping its current x and its saved z, and the udder is flagged as dragged so
			// Update stretches it.
			if(data.EndsWith("1")) {
				udderBlobs[0].SetActive(true);
				float tempxpos = udderBlobs[0].transform.localPosition.x;
				udderBlobs[0].transform.localPosition = new Vector3(tempxpos,-4.77f,originalMilkBlobs[0].localPosition.z);
				udder1Dragged = true;
			}
			else if(data.EndsWith("2")) {
				udderBlobs[1].SetActive(true);
				float tempxpos = udderBlobs[1].transform.localPosition.x;
				udderBlobs[1].transform.localPosition = new Vector3(tempxpos,-4.83f,originalMilkBlobs[1].localPosition.z);
				udder2Dragged = true;
			}
			else if(data.EndsWith("3")) {
				udderBlobs[2].SetActive(true);
				float tempxpos = udderBlobs[2].transform.localPosition.x;
				udderBlobs[2].transform.localPosition = new Vector3(tempxpos,-4.62f,originalMilkBlobs[2].localPosition.z);
				udder3Dragged = true;
			}
			else if(data.EndsWith("4")) {
				udderBlobs[3].SetActive(true);
				float tempxpos = udderBlobs[3].transform.localPosition.x;
				udderBlobs[3].transform.localPosition = new Vector3(tempxpos,-4.46f,originalMilkBlobs[3].localPosition.z);
				udder4Dragged = true;
			}
			// Each "Udder" packet raises the milk by 0.007 while it is below -7.97, so climbing
			// from -8.9 to -7.97 takes 133 packets. Its x and z are always set to 3.36 and -3.
			if(milkLevel.transform.localPosition.y < -7.97f) {
				milkLevel.transform.localPosition = new Vector3(3.36f, milkLevel.transform.localPosition.y + 7*0.001f, -3f);
			}
		}
		else if(data.Equals("OpponentFinished")) {
			// The win banner is hidden unless the local player had already finished first.
			if(!UdderController.iWin) {
				youWin.SetActive(false);
			}
			
			OpponentFinished = true;

			return;
		}
		else if(data.Equals("FacebookLoggedIn")) {
			// The opponent sends this only when logged in, so the social hit is logged only when
			// both sides are logged in.
			if(FB.IsLoggedIn) {
				googleAnalytics.LogSocial(new SocialHitBuilder().SetSocialNetwork("Facebook").SetCampaignName("Both players logged in"));
			}
		}
	}
}
