/*
 * Runs one timed driving level. On load it activates the vehicle chosen in PlayerPrefs, may move
 * every vehicle to a saved checkpoint, freezes physics and shows an objective dialog. The OK
 * button starts a 180 second countdown in Update, and running out calls TimeOver, while Evaded and
 * Busted end the level as a win or a loss. Progress, XP, checkpoint flags, the control scheme and
 * a fail counter persist in PlayerPrefs, and static flags on CheckPoint and DropPassenger are
 * shared with other scripts. Every vehicle is paused by making its Rigidbody kinematic, and camera
 * follow and car control are reached through SendMessage to the same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using GssAdSdk;

public class GameplayScript : MonoBehaviour {

	/// <summary>
	/// Shown and hidden together with whichever control scheme is active, whatever the selection.
	/// </summary>
	public GameObject[] remainingControls;
	public GameObject ObjectiveDialog;
	public GameObject pauseDialog;
	public GameObject LevelFailDialog;
	public GameObject LevelCompleteDialog;
	/// <summary>
	/// One entry per control scheme, indexed by scheme number minus one; ShowControls activates
	/// only the selected entry, HideControls deactivates all of them.
	/// </summary>
	public GameObject[] controls;
	public GameObject MainCamera;
	
	public Text objectiveText;
	/// <summary>
	/// Every entry is repositioned, frozen and unfrozen, but Awake activates only the one picked by
	/// "Selected Bus".
	/// </summary>
	public GameObject[] Taxi;

	/// <summary>
	/// Once true, Update stops counting down, so TimeOver runs only once per failure.
	/// </summary>
	private bool isGameComplete;
	/// <summary>
	/// Control scheme number, kept in the range 1 to 3 by ControlSelectedButtonClicked.
	/// </summary>
	private int selectedControls;
	/// <summary>
	/// Indexed like controls; SetControls activates the selected entry and
	/// ControlSelectedButtonClicked deactivates the old one first.
	/// </summary>
	public GameObject[] controlsArr;
	public GameObject ControlsButton;

	/// <summary>
	/// The controls button shows the icon of the scheme that the next press will select.
	/// </summary>
	public Sprite control1;
	public Sprite control2;
	public Sprite control3;

	public GameObject Map;

	public GameObject playerdot;

	public GameObject TimeBar;

	public Text TimeText;
	public Text GameOverText;

	/// <summary>
	/// Seconds left on the level timer.
	/// </summary>
	private float totalTime;
	public bool IsGameStarted;

	public GameObject PauseButton;
	/// <summary>
	/// Only its x and z are used; each track supplies its own height and facing in
	/// ActiveCheckPoint.
	/// </summary>
	public Transform CheckPointPostion;

	public GameObject[] EngineSound;

	/// <summary>
	/// Coins reset to zero on every scene load. "Selected Bus" is 1-based, so it must lie between 1
	/// and Taxi.Length.
	/// </summary>
	void Awake(){
		PlayerPrefs.SetInt ("NumberOfCoins" , 0);
		int selectedVechile = PlayerPrefs.GetInt ("Selected Bus"  , 1);
		Taxi [selectedVechile-1].SetActive (true);
	}

	/// <summary>
	/// Checkpoint placement runs before the vehicles are frozen, and they stay kinematic until
	/// okButtonClicked so nothing moves behind the objective dialog.
	/// </summary>
	void Start () {
	
		ActiveCheckPoint ();

		totalTime = 180;
		IsGameStarted = false;

		foreach (GameObject Tax in Taxi) {
			Tax.GetComponent<Rigidbody>().isKinematic = true;
		}

		selectedControls = PlayerPrefs.GetInt ("SelectedControls",1);
		SetControls ();
		isGameComplete = false;
		ShowObjectiveDialog ();

	}

	/// <summary>
	/// Only the branch whose flag is 1 and whose track name matches the loaded scene applies. It
	/// places every vehicle at the checkpoint's x and z with a fixed height and yaw for that track,
	/// then marks CheckPoint.IsCheckPoint. On any other scene, or with no flag set, the checkpoint
	/// state is cleared.
	/// </summary>
	void ActiveCheckPoint(){
		if (PlayerPrefs.GetInt ("ReachedCheckPointLevel1") == 1 && Application.loadedLevelName == "Track1") {
						foreach (GameObject Tax in Taxi) {
								Tax.transform.position = new Vector3 (CheckPointPostion.position.x, 105.04f, CheckPointPostion.position.z);
								Tax.transform.localEulerAngles = new Vector3 (0, 0, 0);
						}
						CheckPoint.IsCheckPoint = true;
				} else if (PlayerPrefs.GetInt ("ReachedCheckPointLevel2") == 1 && Application.loadedLevelName == "Track2") {
						foreach (GameObject Tax in Taxi) {
								Tax.transform.position = new Vector3 (CheckPointPostion.position.x, 931.9998f, CheckPointPostion.position.z);
								Tax.transform.localEulerAngles = new Vector3 (0, 90, 0);
						}
						CheckPoint.IsCheckPoint = true;
				} else if (PlayerPrefs.GetInt ("ReachedCheckPointLevel3") == 1 && Application.loadedLevelName == "Track3") {
						foreach (GameObject Tax in Taxi) {
								Tax.transform.position = new Vector3 (CheckPointPostion.position.x, 38.10483f, CheckPointPostion.position.z);
								Tax.transform.localEulerAngles = new Vector3 (0, 90, 0);
						}
						CheckPoint.IsCheckPoint = true;
				} else if (PlayerPrefs.GetInt ("ReachedCheckPointLevel4") == 1 && Application.loadedLevelName == "Track4") {
						foreach (GameObject Tax in Taxi) {
								Tax.transform.position = new Vector3 (CheckPointPostion.position.x, 1693.119f, CheckPointPostion.position.z);
								Tax.transform.localEulerAngles = new Vector3 (0, 90, 0);
						}
						CheckPoint.IsCheckPoint = true;
				} else if (PlayerPrefs.GetInt ("ReachedCheckPointLevel5") == 1 && Application.loadedLevelName == "Track5") {
						foreach (GameObject Tax in Taxi) {
								Tax.transform.position = new Vector3 (CheckPointPostion.position.x, 0.3713601f, CheckPointPostion.position.z);
								Tax.transform.localEulerAngles = new Vector3 (0, 270, 0);
						}
						CheckPoint.IsCheckPoint = true;
				} else if (PlayerPrefs.GetInt ("ReachedCheckPointLevel6") == 1 && Application.loadedLevelName == "Track6") {
						foreach (GameObject Tax in Taxi) {
								Tax.transform.position = new Vector3 (CheckPointPostion.position.x, 672.4143f, CheckPointPostion.position.z);
								Tax.transform.localEulerAngles = new Vector3 (0, 0, 0);
						}
						CheckPoint.IsCheckPoint = true;
				} else if (PlayerPrefs.GetInt ("ReachedCheckPointLevel7") == 1 && Application.loadedLevelName == "Track7") {
						foreach (GameObject Tax in Taxi) {
								Tax.transform.position = new Vector3 (CheckPointPostion.position.x, 41.21233f, CheckPointPostion.position.z);
								Tax.transform.localEulerAngles = new Vector3 (0, 180, 0);
						}
						CheckPoint.IsCheckPoint = true;
				} else if (PlayerPrefs.GetInt ("ReachedCheckPointLevel8") == 1 && Application.loadedLevelName == "Track8") {
						foreach (GameObject Tax in Taxi) {
								Tax.transform.position = new Vector3 (CheckPointPostion.position.x, 2772.267f, CheckPointPostion.position.z);
								Tax.transform.localEulerAngles = new Vector3 (0, 270, 0);
						}
						CheckPoint.IsCheckPoint = true;
				} else if (PlayerPrefs.GetInt ("ReachedCheckPointLevel9") == 1 && Application.loadedLevelName == "Track9") {
						foreach (GameObject Tax in Taxi) {
								Tax.transform.position = new Vector3 (CheckPointPostion.position.x, 5142.558f, CheckPointPostion.position.z);
								Tax.transform.localEulerAngles = new Vector3 (0, 0, 0);
						}
						CheckPoint.IsCheckPoint = true;
				} else {
						CheckPoint.IsCheckPoint = false;
				}
		}

	/// <summary>
	/// Saves the scheme so ShowControls, which reads the preference, agrees with this field. It
	/// does not deactivate the previous scheme. The button sprite is set one step ahead: scheme 1
	/// shows control2, 2 shows control3, and 3 shows control1.
	/// </summary>
	void SetControls(){
		PlayerPrefs.SetInt ("SelectedControls" , selectedControls);

		controlsArr [selectedControls - 1].SetActive (true);

		if (selectedControls == 1) {
			ControlsButton.GetComponent <Image>().sprite = control2;
		}else if(selectedControls == 2){
			ControlsButton.GetComponent <Image>().sprite = control3;
		}else if(selectedControls == 3){
			ControlsButton.GetComponent <Image>().sprite = control1;
		}
	}

	// Update is called once per frame
	void Update () {

		// With 0.01 seconds left and a 0.02 second frame, the time drops to -0.01 and shows "0 :
		// 00". The next frame fails the >= 0 test and calls TimeOver, which sets isGameComplete.
		if (!isGameComplete) {
			if(IsGameStarted){
			if(totalTime >= 0.0f){
				totalTime -= Time.deltaTime;
				TimeText.text = ToMinuteSeconds(totalTime);
			}else{
				TimeOver();
			}
			}
		}
	}

	/// <summary>
	/// Hiding the dialog also restores the controls. The map and player dot appear only if
	/// DropPassenger.startRunning is already set.
	/// </summary>
	public void okButtonClicked(){
		GameObject.Find ("buttonclick").audio.Play ();
		HideObjectiveDialog ();
		IsGameStarted = true;

		if (DropPassenger.startRunning) {
			Map.SetActive (true);
			playerdot.SetActive (true);
		}

		foreach (GameObject Tax in Taxi) {
			Tax.GetComponent<Rigidbody> ().isKinematic = false;
		}
	}

	/// <summary>
	/// A timeScale of 0 makes Time.deltaTime zero, so the countdown in Update stops until resume.
	/// </summary>
	public void pauseButtonClicked(){

		foreach (GameObject Tax in Taxi) {
			Tax.GetComponent<Rigidbody>().isKinematic = true;
		}

		GssAdSdk.MelrovikAds.logScreen ("Game Paused");
		GameObject.Find ("buttonclick").audio.Play ();
		SendMessage ("disableSmoothFollow");
		Time.timeScale = 0;
		ShowPauseDialog ();
	}

	/// <summary>
	/// Clears all ten checkpoint flags so the next track loaded starts from its beginning.
	/// </summary>
	void SetCheckPointNull(){
		PlayerPrefs.SetInt ("ReachedCheckPointLevel1" , 0);
		PlayerPrefs.SetInt ("ReachedCheckPointLevel2" , 0);
		PlayerPrefs.SetInt ("ReachedCheckPointLevel3" , 0);
		PlayerPrefs.SetInt ("ReachedCheckPointLevel4" , 0);
		PlayerPrefs.SetInt ("ReachedCheckPointLevel5" , 0);
		PlayerPrefs.SetInt ("ReachedCheckPointLevel6" , 0);
		PlayerPrefs.SetInt ("ReachedCheckPointLevel7" , 0);
		PlayerPrefs.SetInt ("ReachedCheckPointLevel8" , 0);
		PlayerPrefs.SetInt ("ReachedCheckPointLevel9" , 0);
		PlayerPrefs.SetInt ("ReachedCheckPointLevel10" , 0);		
	}

	/// <summary>
	/// Advances CurrentLevel by one and resets the shared flags and time scale before leaving the
	/// scene. The destination goes into "NextScene" and the "Loading" scene is loaded.
	/// </summary>
	public void NextButtonClicked(){
		SetCheckPointNull ();
		int currentLevel = PlayerPrefs.GetInt ("CurrentLevel" , 1);
		currentLevel =currentLevel+1;
		PlayerPrefs.SetInt ("CurrentLevel" , currentLevel);
		DropPassenger.startRunning = false;
		isGameComplete = false;
		Time.timeScale = 1;
		GameObject.Find ("buttonclick").audio.Play ();
		PlayerPrefs.SetString ("NextScene", "LevelSelection");
		Application.LoadLevel ("Loading");	
	}

	/// <summary>
	/// Unfreezes physics and hands control back to the car; used on resume and 0.5 seconds after a
	/// restart.
	/// </summary>
	void ResetCar(){
		foreach (GameObject Tax in Taxi) {
			Tax.GetComponent<Rigidbody>().isKinematic = false;
		}
		SendMessage ("EnableCarControl");
	}

	/// <summary>
	/// The timer, completion flag and time scale are reset first, and ResetCar is scheduled in
	/// scaled time, so timeScale must already be 1 for it to fire.
	/// </summary>
	public void restartButtonClicked(){

		DropPassenger.startRunning = false;
		isGameComplete = false;
		Time.timeScale = 1;
		GameObject.Find ("buttonclick").audio.Play ();
		SendMessage ("DisableCarControl");
		totalTime = 180;
		foreach (GameObject Tax in Taxi) {
			Tax.GetComponent<Rigidbody>().isKinematic = true;
		}

		Invoke ("ResetCar", .5f);

		// A restart from a checkpoint keeps the scene. It restarts the music stopped by Busted or
		// TimeOver, closes the dialogs and lets ActiveCheckPoint re-read the saved flag and
		// re-place the vehicles. Without a checkpoint the whole scene is reloaded.
		if (CheckPoint.IsCheckPoint) {
				SendMessage ("enableSmoothFollow");
				isGameComplete = false;
				GameObject.Find ("GPSound").audio.Play ();
				pauseDialog.SetActive (false);
				LevelFailDialog.SetActive (false);
				ShowControls ();
				CheckPoint.IsCheckPoint = false;
				ActiveCheckPoint ();
				FindObjectOfType<CarCollisionDetection> ().EnableWheelCollider ();
				print ("here2");
		} else {
			print("here");
			CheckPoint.IsCheckPoint = false;
			Application.LoadLevel (Application.loadedLevel);
		}
	}

	/// <summary>
	/// Vehicles are unfrozen before time resumes and the pause dialog closes.
	/// </summary>
	public void resumeButtonClicked(){

		ResetCar ();
		
		GameObject.Find ("buttonclick").audio.Play ();
		SendMessage ("enableSmoothFollow");
		Time.timeScale = 1;
		HidePauseDialog ();
	}

	/// <summary>
	/// Checkpoints are cleared so returning to a track starts it fresh, and an interstitial is
	/// requested before the "Loading" scene opens with "MainMenu" stored as the next scene.
	/// </summary>
	public void homeButtonClicked(){

		SetCheckPointNull ();

		DropPassenger.startRunning = false;
		isGameComplete = false;
		Time.timeScale = 1;
		GameObject.Find ("buttonclick").audio.Play ();
		PlayerPrefs.SetString ("NextScene", "MainMenu");
		GssAdSdk.MelrovikAds.getInterestitial ("BackToMenu");
		Application.LoadLevel ("Loading");
	}

	/// <summary>
	/// Each Show/Hide pair toggles the on-screen controls opposite to its dialog, so controls are
	/// never visible under a dialog they open.
	/// </summary>
	public void ShowObjectiveDialog() {
		HideControls ();
		ObjectiveDialog.SetActive(true);
	}

	public void HideObjectiveDialog() {
		ShowControls();
		ObjectiveDialog.SetActive(false);
	}

	public void ShowPauseDialog() {
		HideControls ();
		pauseDialog.SetActive (true);
	}

	public void HidePauseDialog() {
		ShowControls ();
		pauseDialog.SetActive (false);
	}

	public void ShowGameOverDialog() {
		HideControls ();
		LevelFailDialog.SetActive (true);
	}

	public void ShowLevelCompleteDialog() {
		HideControls ();
		LevelCompleteDialog.SetActive (true);
	}

	/// <summary>
	/// Reads the saved scheme rather than the field; SetControls keeps the two equal.
	/// </summary>
	public void ShowControls() {
		TimeBar.SetActive (true);
		int selectedControls = PlayerPrefs.GetInt ("SelectedControls" , 1);

		controls[selectedControls-1].SetActive (true);
		
		foreach (GameObject remainingControl in remainingControls) {
						remainingControl.SetActive (true);
				}
	}

	public void HideControls() {
		TimeBar.SetActive (false);

		foreach (GameObject control in controls) {
			control.SetActive(false);
		}
		
		foreach (GameObject remainingControl in remainingControls) {
			remainingControl.SetActive (false);
		}
	}

	void StartEvading(){
	}

	/// <summary>
	/// Stores 1 under the scene's name, adds 500 XP and unlocks one more level only when the player
	/// is on the highest unlocked level. With CurrentLevel 3 and 3 unlocked, the count becomes 4;
	/// replaying level 2 leaves it at 3. The complete dialog appears 1.5 seconds later through
	/// ShowGameCompleteAd.
	/// </summary>
	public void Evaded(){

		foreach (GameObject EngSound in EngineSound) {
						EngSound.audio.Stop ();
				}
		
		isGameComplete = true;

		PlayerPrefs.SetInt (Application.loadedLevelName,1);
		int totalxp = PlayerPrefs.GetInt ("XP", 0);
		totalxp = totalxp + 500;
		PlayerPrefs.SetInt ("XP", totalxp);

		int currentLevel = PlayerPrefs.GetInt ("CurrentLevel", 1);
		int totalUnlockedLvl = PlayerPrefs.GetInt ("TotalLevelsUnlocked",1);

		if (currentLevel == totalUnlockedLvl) {
						totalUnlockedLvl = totalUnlockedLvl + 1;
						PlayerPrefs.SetInt ("TotalLevelsUnlocked", totalUnlockedLvl);
				}

		GssAdSdk.MelrovikAds.logScreen ("Level" + PlayerPrefs.GetInt ("CurrentLevel",1) + " Completed");

		GameObject.Find ("GPSound").audio.Stop ();
		GameObject.Find ("LevelCompleteSound").audio.Play ();

		foreach (GameObject Tax in Taxi) {
			Tax.GetComponent<Rigidbody>().isKinematic = true;
		}

		Invoke ("ShowGameCompleteAd", 1.5f);
	}

	public void ShowGameCompleteAd(){
		ShowLevelCompleteDialog ();
		GssAdSdk.MelrovikAds.getInterestitial ("GamePlay");
	}

	public void ShowGameGameOverAd(){
		GssAdSdk.MelrovikAds.getInterestitial ("GamePlay1");
	}

	/// <summary>
	/// The fail counter is checked before it is incremented. The first failure reads 0 and shows no
	/// ad, while the fourth, seventh and tenth read 3, 6 and 9 and schedule an ad. The counter
	/// persists across sessions.
	/// </summary>
	public void Busted(){

		foreach (GameObject EngSound in EngineSound) {
			EngSound.audio.Stop ();
		}

		GssAdSdk.MelrovikAds.logScreen ("Level" + PlayerPrefs.GetInt ("CurrentLevel",1) + " Failed");
		GameObject.Find ("GPSound").audio.Stop ();
		GameObject.Find ("LevelFailSound").audio.Play ();
		isGameComplete = true;
		ShowGameOverDialog ();

		foreach (GameObject Tax in Taxi) {
			Tax.GetComponent<Rigidbody>().isKinematic = true;
		}

		int failad = PlayerPrefs.GetInt ("failad");
		if (failad % 3 == 0 && failad != 0) {
						Invoke ("ShowGameGameOverAd", 1.5f);
				}
		failad = failad + 1;
		PlayerPrefs.SetInt ("failad",failad);
	}

	/// <summary>
	/// Unlike Busted, this always schedules the ad and does not touch the fail counter. It also
	/// stops the camera follow.
	/// </summary>
	public void TimeOver(){
		GssAdSdk.MelrovikAds.logScreen ("Level" + PlayerPrefs.GetInt ("CurrentLevel",1) + " Failed");
		GameObject.Find ("GPSound").audio.Stop ();
		GameObject.Find ("LevelFailSound").audio.Play ();
		SendMessage ("disableSmoothFollow");
		isGameComplete = true;
		ShowGameOverDialog ();

		foreach (GameObject Tax in Taxi) {
			Tax.GetComponent<Rigidbody>().isKinematic = true;
		}

		Invoke ("ShowGameGameOverAd", 1.5f);
	}

	/// <summary>
	/// Cycles the scheme 1 to 2 to 3 and back to 1, hiding the old layout before SetControls shows
	/// the new one.
	/// </summary>
	public void ControlSelectedButtonClicked(){
		GameObject.Find ("buttonclick").audio.Play ();
		controlsArr [selectedControls - 1].SetActive (false);
		selectedControls = selectedControls + 1;

		if (selectedControls == 4) {
			selectedControls = 1;
		}
		SetControls ();
	}

	public void HideTimeBar(){
		TimeBar.SetActive (false);
	}

	/// <summary>
	/// Pads seconds below 10 with a zero; for 125.7 seconds mins is 2 and secs is 5, giving "2 :
	/// 05".
	/// </summary>
	private string ToMinuteSeconds(float time) {
		int mins = (int)(time / 60);
		int secs = (int)(time % 60);
		
		if (secs >= 10) {
			return mins + " : " + secs;
		} else {
			return mins + " : " + "0" + secs;
		}
	}

	void OnApplicationQuit(){
		GssAdSdk.MelrovikAds.onApplicationQuit ();
	}

	/// <summary>
	/// Forwards the pause state to the ad SDK, and when the app comes back (isPaused false) also
	/// reports a resume.
	/// </summary>
	void OnApplicationPause(bool isPaused) {
		GssAdSdk.MelrovikAds.onApplicationPause(isPaused);
		onApplicationResume (isPaused);
	}

	void onApplicationResume(bool isPaused){
		if (!isPaused) {
						GssAdSdk.MelrovikAds.onApplicationResume ();
		}
	}
}
