/*
 * Drives the title scene: it makes sure shared service objects exist, localizes and lays out the
 * NGUI panels, and routes button callbacks to scene loads, sound and shadow toggles, save-data
 * management and add-on purchases. Moving between the main screen and the selector panels goes
 * through a camera tween: a button sets selectPanelMode, iTween moves the camera and then calls
 * cameraMoveFinished, which opens the panel that mode names. Each save entry is a set of
 * .metadata, .data and .png files sharing one id in Define.path_save_data_dir. editSaveData stores
 * that id in current_edit_world_id, and rename, copy and delete act on it and then rebuild the
 * list with loadLocalSaveData(true). Awake has to run before Start, because Start looks up objects
 * that Awake creates and builds child paths from JA_OR_EN, which Awake sets.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using System.Text;
using System.Linq;

namespace Valrelio.EduApp32 {
    public class TitleScript : MonoBehaviour {

        /// <summary>
        /// Holds the text fetched by GetUpdateInfoDateAsync. It keeps its serialized value until a
        /// fetch succeeds, and SaveUpdateInfoDate stores nothing while it is null or empty.
        /// </summary>
        [SerializeField]
        private string updateInfoDateNumStr = string.Empty;

        // 言語切り替え
        public string JA_OR_EN = "EN"; // || JA || zh_TW

        /// <summary>
        /// Panel references are assigned in the scene. Most lookups below reach into them with
        /// Transform.Find paths such as "Common/" + JA_OR_EN + "/Top/btn_se", so renaming a child
        /// in the hierarchy makes Find return null and the following .gameObject or GetComponent
        /// call throw.
        /// </summary>
        public GameObject BasicPanel;
        public GameObject SelectPanel;
        public GameObject EditMenuPanel;
        public GameObject AddPackPanel;
        public GameObject ConfirmPanel;
        public GameObject MenuPanel;
        public GameObject BannerPanel;
        public GameObject lineBtn;

        public UITweener MenuPanelTweener;

        public GameObject valrelioBtn_ja;
        public GameObject valrelioBtn_en;
        public GameObject valrelioBtn_zh_TW;
        /// <summary>
        /// Chosen in Awake from the three language variants. Update spins its circle1 and circle2
        /// children every frame, so it must be set before the first Update.
        /// </summary>
        private GameObject valrelioBtn;

        public Camera mainCamera;
        private int selectPanelMode = 0; // 0:menu 1:template 2:savedata 3:addpack
        private bool isJA = false;
        private bool is_zh_TW = false;

        public GameObject Button_SaveDataPrefab;
        public GameObject Button_SaveDataPrefab_zh_TW;

        /// <summary>
        /// Id and title of the save entry opened by editSaveData. Rename, copy and delete return
        /// early while the id is null; copy, delete, editSaveDataCancel and the rename completion
        /// in Update clear the id afterwards.
        /// </summary>
        private string current_edit_world_id;
        private string current_edit_world_user_title;

        /// <summary>
        /// isRenameMode and keyboard together mark a pending rename: renameSaveData opens the
        /// keyboard and sets the flag, and Update applies the text once keyboard.done turns true,
        /// then clears the flag so the result is applied only once.
        /// </summary>
        private bool isRenameMode = false;
        private TouchScreenKeyboard keyboard;

        /// <summary>
        /// Set by selectAddPack and actionRestoreForIOS so OnBuySuccess can pick the purchase or
        /// the restore message; OnBuyFailure clears both.
        /// </summary>
        private bool isPurchasing = false;
        private bool isRestoring = false;

        /// <summary>
        /// Runs before Start and sets up what Start relies on: the shared objects looked up by
        /// name, and the language code in JA_OR_EN that the localized child paths below are built
        /// from.
        /// </summary>
        void Awake() {

            Application.targetFrameRate = 30;

            // An object is created from Resources only when GameObject.Find by that name returns
            // null, so an existing one is reused. The rename matters because Instantiate appends
            // "(Clone)", and Start and the purchase methods find the purchaser by its plain name.
            if (GameObject.Find("Purchaser") == null) {
                GameObject o3 = Instantiate(Resources.Load("Purchaser"), new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                o3.name = "Purchaser";
            }

            if (GameObject.Find("ValrelioAccessLogger") == null) {
                GameObject accessLoggerObject = Instantiate(Resources.Load("ValrelioAccessLogger"), new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                accessLoggerObject.name = "ValrelioAccessLogger";
            }

            if (GameObject.Find("GoogleMobileAdsManager") == null) {
                GameObject adsManagerObject = Instantiate(Resources.Load("GoogleMobileAdsManager"), new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                adsManagerObject.name = "GoogleMobileAdsManager";
            }

            if (GameObject.Find("GAv4") == null) {
                GameObject analyticsObject = Instantiate(Resources.Load("GAv4"), new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                analyticsObject.name = "GAv4";
            }

            // The check order matters: Japanese wins over Traditional Chinese, and anything else
            // keeps JA_OR_EN at its serialized value ("EN" unless set otherwise in the scene) with
            // the English button. JA_OR_EN is used as a child name, so the panels need a child
            // named exactly after each code in use.
            if (PlatformUtility.isJP()) {
                JA_OR_EN = "JA";
                isJA = true;
                valrelioBtn = valrelioBtn_ja;
            } else if (PlatformUtility.is_zh_TW()) {
                JA_OR_EN = "zh_TW";
                is_zh_TW = true;
                valrelioBtn = valrelioBtn_zh_TW;
            } else {
                valrelioBtn = valrelioBtn_en;
            }

            // Turns on the language subtree of the shared UI; the sibling subtrees for other
            // languages stay as the scene left them.
            NGUITools.SetActive(BasicPanel.transform.Find("Common/" + JA_OR_EN).gameObject, true);

            // iPad uses the Tablet layout and every other device type the Mobile one; in both
            // branches the tutorial button stays hidden while prefKeyFirstTutorial is still 0.
            if (Define.ios_type == Define.IOS_TYPE.IPAD) {
                NGUITools.SetActiveSelf(BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Center/Mobile").gameObject, false);
                NGUITools.SetActiveSelf(BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Center/Tablet").gameObject, true);

                if (PlayerPrefs.GetInt("prefKeyFirstTutorial", 0) == 0) {
                    NGUITools.SetActiveSelf(BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_tutorial").gameObject, false);
                }
            } else {
                NGUITools.SetActiveSelf(BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Center/Mobile").gameObject, true);
                NGUITools.SetActiveSelf(BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Center/Tablet").gameObject, false);

                if (PlayerPrefs.GetInt("prefKeyFirstTutorial", 0) == 0) {
                    NGUITools.SetActiveSelf(BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_tutorial").gameObject, false);
                }
            }
        }

        void Start() {

            // The add-pack entry is shown only once the purchaser reports it is initialized, and
            // showAddPackButton still keeps it hidden before the first tutorial. The Purchaser
            // object must already exist here, which Awake ensures.
            bool isNewPackBought = GameObject.Find("Purchaser").GetComponent<Purchaser>().IsInitialized();
            if (isNewPackBought) {
                showAddPackButton();
            }

            SoundManager.Instance.playBGM(SoundManager.Instance.bgm_Title);

            // Activates the localized children of the menu, select, edit, add-pack and confirm
            // panels up front, even while those panels are still inactive, so that later SetActive
            // calls on the parent panels reveal the right language.
            NGUITools.SetActiveSelf(MenuPanel.transform.Find("Center/" + JA_OR_EN).gameObject, true);
            NGUITools.SetActiveSelf(SelectPanel.transform.Find("Container_Title/" + JA_OR_EN).gameObject, true);
            NGUITools.SetActiveSelf(SelectPanel.transform.Find("Container_Selector/" + JA_OR_EN).gameObject, true);
            NGUITools.SetActiveSelf(EditMenuPanel.transform.Find("FirstMenu/" + JA_OR_EN).gameObject, true);
            NGUITools.SetActiveSelf(AddPackPanel.transform.Find("Container_Title/" + JA_OR_EN).gameObject, true);
            NGUITools.SetActiveSelf(AddPackPanel.transform.Find("Container_Selector/" + JA_OR_EN).gameObject, true);
            NGUITools.SetActiveSelf(ConfirmPanel.transform.Find(JA_OR_EN).gameObject, true);


            // Bottom要素の座標調整
            float using_height = 65;
            // Bottom offset in UIRoot units: a base height (110 on tablet, 109 on iPhone X, 65
            // otherwise) is multiplied by PlatformUtility.ScreenScale and converted from screen
            // pixels to the root's manualHeight. For example, with a scale of 2, manualHeight 960
            // and Screen.height 1920, a phone gets 65 * 2 * 960 / 1920 = 65. The initial 65 is
            // overwritten in every branch.
            int manual_height = GameObject.Find("MyUI").GetComponent<UIRoot>().manualHeight;
            if (PlatformUtility.IsTablet()) {
                using_height = 110 * PlatformUtility.ScreenScale() * manual_height / Screen.height;
            } else if (PlatformUtility.IsIphoneX()) {
                using_height = 109 * PlatformUtility.ScreenScale() * manual_height / Screen.height;
            } else {
                using_height = 65 * PlatformUtility.ScreenScale() * manual_height / Screen.height;
            }
            // The same offset goes to the four bottom anchors and is truncated by the int cast, so
            // 65.9 becomes 65.
            BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Bottom").GetComponent<UIWidget>().bottomAnchor.absolute = (int)using_height;
            SelectPanel.transform.Find("Bottom").GetComponent<UIWidget>().bottomAnchor.absolute = (int)using_height;
            AddPackPanel.transform.Find("Bottom").GetComponent<UIWidget>().bottomAnchor.absolute = (int)using_height;
            BannerPanel.transform.Find("Bottom").GetComponent<UIWidget>().bottomAnchor.absolute = (int)using_height;


            // Rating prompt: skipped for good once prefKeyPleaseNever is nonzero, and not
            // considered before three recorded games. The first eligible launch stores the current
            // UTC time and prompts at once. Later launches prompt again only after
            // getPleaseRateInterval minutes have passed since the stored time, and each prompt
            // resets that time.
            if (PlayerPrefs.GetInt("prefKeyPleaseNever", 0) == 0) {
                int howManyGames = PlayerPrefs.GetInt("prefKeyHowManyGames", 0);
                MyDebug.Log("howManyGames:" + howManyGames);
                if (howManyGames >= 3) {
                    string lastPleaseDateStr = PlayerPrefs.GetString("prefKeyLastPleaseDate", string.Empty);
                    MyDebug.Log("lastPleaseDate:" + lastPleaseDateStr);
                    if (lastPleaseDateStr == string.Empty) {
                        PlayerPrefs.SetString("prefKeyLastPleaseDate", DateTime.UtcNow.ToString(Define.dateFormat));
                        PlayerPrefs.Save();
                        MyDebug.Log("KickPleaseDialog");
                        PlatformUtility.KickPleaseDialog();

                    } else {
                        DateTime lastPleaseDate;
                        // If parsing fails, TryParseExact leaves lastPleaseDate at
                        // DateTime.MinValue, so the elapsed minutes are huge, the prompt fires and
                        // a valid date is written back.
                        DateTime.TryParseExact(lastPleaseDateStr, Define.dateFormat, null, System.Globalization.DateTimeStyles.None, out lastPleaseDate);
                        if ((DateTime.UtcNow - lastPleaseDate).TotalMinutes >= PlatformUtility.getPleaseRateInterval()) {
                            PlayerPrefs.SetString("prefKeyLastPleaseDate", DateTime.UtcNow.ToString(Define.dateFormat));
                            PlayerPrefs.Save();
                            MyDebug.Log("KickPleaseDialog");
                            PlatformUtility.KickPleaseDialog();
                        }
                    }
                }
            }

            // The sound button sprites mirror SoundManager's current flags. The shadow state comes
            // from prefKeyShadow2 (default 0, off) and is applied to the light as well as to its
            // button.
            setSEButtonState(SoundManager.Instance.isPlaySE);
            setMusicButtonState(SoundManager.Instance.isPlayBGM);

            bool shadow = PlayerPrefs.GetInt("prefKeyShadow2", 0) == 1;
            setShadowButtonState(shadow);
            this.setShadow(shadow);

            // On screens longer than 16:9 the UI is shrunk and nudged: the mobile center block
            // goes to 90%, the top buttons move 30 units and the selector grids scale to 0.82.
            // Both anchors of a widget move by the same amount, so it shifts without resizing.
            if (PlatformUtility.IsLongerThan16to9()) {
                Vector3 gridPosition = Vector3.zero;
                float localScale = 0f;

                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Center/Mobile").localScale = Vector3.one * 0.9f;

                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_tutorial").GetComponent<UIWidget>().bottomAnchor.absolute -= 30;
                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_tutorial").GetComponent<UIWidget>().topAnchor.absolute -= 30;
                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_option").GetComponent<UIWidget>().bottomAnchor.absolute -= 30;
                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_option").GetComponent<UIWidget>().topAnchor.absolute -= 30;
                BasicPanel.transform.Find("Common/JA/Top/btn_info").GetComponent<UIWidget>().bottomAnchor.absolute -= 30;
                BasicPanel.transform.Find("Common/JA/Top/btn_info").GetComponent<UIWidget>().topAnchor.absolute -= 30;

                // The titles move down 20 units on the select panel and 27 on the add-pack panel.
                SelectPanel.transform.Find("Container_Title/" + JA_OR_EN + "/TitleGameSelect").GetComponent<UIWidget>().bottomAnchor.absolute -= 20;
                SelectPanel.transform.Find("Container_Title/" + JA_OR_EN + "/TitleGameSelect").GetComponent<UIWidget>().topAnchor.absolute -= 20;
                localScale = 0.82f;
                SelectPanel.transform.Find("Container_Selector/Menu_Template/SelectScrollView/Grid").localScale = Vector3.one * localScale;
                gridPosition = SelectPanel.transform.Find("Container_Selector/Menu_Template/SelectScrollView/Grid").localPosition;
                // The grid's x position is scaled by the same factor so its offset shrinks with
                // its size. A grid at x = -400 moves to -400 * 0.82 = -328, while y and z stay as
                // they are.
                SelectPanel.transform.Find("Container_Selector/Menu_Template/SelectScrollView/Grid").localPosition = new Vector3(gridPosition.x * localScale, gridPosition.y, gridPosition.z);
                SelectPanel.transform.Find("Container_Selector/Menu_SaveData/SelectScrollView/Grid").localScale = Vector3.one * localScale;
                SelectPanel.transform.Find("Container_Selector/Menu_SaveData/SelectScrollView/Draggable").localScale = Vector3.one * localScale;
                gridPosition = SelectPanel.transform.Find("Container_Selector/Menu_SaveData/SelectScrollView/Grid").localPosition;
                SelectPanel.transform.Find("Container_Selector/Menu_SaveData/SelectScrollView/Grid").localPosition = new Vector3(gridPosition.x * localScale, gridPosition.y, gridPosition.z);

                AddPackPanel.transform.Find("Container_Title/" + JA_OR_EN + "/TitleAddPack").GetComponent<UIWidget>().bottomAnchor.absolute -= 27;
                AddPackPanel.transform.Find("Container_Title/" + JA_OR_EN + "/TitleAddPack").GetComponent<UIWidget>().topAnchor.absolute -= 27;
                AddPackPanel.transform.Find("Container_Selector/Menu_AddPack/SelectScrollView/Grid").localScale = Vector3.one * localScale;
                AddPackPanel.transform.Find("Container_Selector/Menu_AddPack/SelectScrollView/Draggable").localScale = Vector3.one * localScale;
                gridPosition = AddPackPanel.transform.Find("Container_Selector/Menu_AddPack/SelectScrollView/Grid").localPosition;
                AddPackPanel.transform.Find("Container_Selector/Menu_AddPack/SelectScrollView/Grid").localPosition = new Vector3(gridPosition.x * localScale, gridPosition.y, gridPosition.z);

                // The settings menu center shrinks by the same 0.82.
                MenuPanel.transform.Find("Center").localScale = Vector3.one * localScale;
            }

            // Started by name, so the coroutine method must keep the name GetUpdateInfoDateAsync.
            // The info badge is set whenever the request finishes, which is after Start has
            // returned.
            StartCoroutine("GetUpdateInfoDateAsync");
        }

        /// <summary>
        /// Each frame it handles the back key, spins the logo circles and applies a finished
        /// rename, in that order.
        /// </summary>
        void Update() {
            // Escape (the Android back button) on Android, and F6 on other platforms, closes the
            // top-most layer. The order matters: first the line panel, then the delete
            // confirmation before its parent EditMenuPanel, then the select, confirm and add-pack
            // panels. With none of them open, the app quits.
            if (((Input.GetKeyDown(KeyCode.Escape) && Application.platform == RuntimePlatform.Android) || (Input.GetKeyDown((KeyCode.F6)) && Application.platform != RuntimePlatform.Android))) {

                LineScript lineScript = this.transform.GetComponentInChildren<LineScript>();
                if (lineScript != null && lineScript.LinePanel.activeSelf) {
                    lineScript.actionLineMenuClose();

                } else {
                    if (EditMenuPanel.transform.Find("FirstMenu/" + JA_OR_EN + "/delete_confirm").gameObject.activeSelf) {
                        deleteSaveDataNo();
                    } else if (EditMenuPanel.activeSelf) {
                        editSaveDataCancel();
                    } else if (SelectPanel.activeSelf) {
                        actionSelectMenuCancel();
                    } else if (ConfirmPanel.activeSelf) {
                        actionConfirmOK();
                    } else if (AddPackPanel.activeSelf) {
                        actionAddPackMenuCancel();
                    } else {
                        Application.Quit();
                    }
                }
            }

            // Turns 30 degrees per second about the z axis, whatever the frame rate; at the 30 fps
            // set in Awake that is about one degree per frame.
            valrelioBtn.transform.Find("circle1").Rotate(Vector3.forward, Time.deltaTime * 30);
            valrelioBtn.transform.Find("circle2").Rotate(Vector3.forward, Time.deltaTime * 30);

            // TouchScreenKeyboard is polled rather than event-driven. isRenameMode makes the
            // result apply only once, even though keyboard stays non-null and done afterwards.
            if (keyboard != null && keyboard.done && isRenameMode) {
                MyDebug.Log("keyboard update!");
                string s = keyboard.text;
                // An empty or null entry keeps the old title. Commas are then stripped and the
                // result cut to 15 characters, so "My,Layout" becomes "MyLayout" and a
                // 20-character name keeps its first 15.
                if (s == null || s == string.Empty) {
                    s = current_edit_world_user_title;
                }
                s = s.Replace(",", string.Empty);
                if (s.Length > 15) {
                    s = s.Substring(0, 15);
                }
                current_edit_world_user_title = s;

                string metadataFilePath = Define.path_save_data_dir + current_edit_world_id + ".metadata";
                // The metadata file's write time is saved and restored around the rewrite because
                // loadLocalSaveData orders entries by last write time; without this, a rename
                // would move the entry to the top of the list.
                DateTime lastWriteTime = File.GetLastWriteTime(metadataFilePath);
                // Only user_title changes; the other fields are written back as JsonUtility read
                // them.
                WorldMeta meta = JsonUtility.FromJson<WorldMeta>(File.ReadAllText(metadataFilePath, Encoding.UTF8));
                meta.user_title = current_edit_world_user_title;
                File.WriteAllText(metadataFilePath, JsonUtility.ToJson(meta), Encoding.UTF8);
                File.SetLastWriteTime(metadataFilePath, lastWriteTime);

                EditMenuPanel.transform.Find("FirstMenu/" + JA_OR_EN + "/Text_Title").GetComponent<UILabel>().text = current_edit_world_user_title;
                // Clearing the edit state makes rename, copy and delete return early until
                // editSaveData runs again.
                current_edit_world_user_title = null;
                current_edit_world_id = null;
                isRenameMode = false;
                NGUITools.SetActive(EditMenuPanel, false);
                NGUITools.SetActive(EditMenuPanel.transform.Find("FirstMenu/" + JA_OR_EN + "/delete_confirm").gameObject, false);

                // 再読み込み
                this.loadLocalSaveData(true);
            }
        }

        /// <summary>
        /// Loads scenes by name, so both scenes must be in the build settings. loadGame and
        /// loadTutorial are also called through Invoke by name, so renaming them would stop those
        /// delayed calls.
        /// </summary>
        public void loadGame() {
            Application.LoadLevel("Game");
        }
        public void loadTutorial() {
            Application.LoadLevel("Tutorial");
        }

        public void actionMoreApps() {
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
            PlatformUtility.KickMoreApps();
        }

        /// <summary>
        /// While the first tutorial is not yet recorded, this goes to the tutorial after 0.2 s;
        /// after that it behaves like the layout button. Only the second path plays the button
        /// sound.
        /// </summary>
        public void actionStartBtn() {
            if (PlayerPrefs.GetInt("prefKeyFirstTutorial", 0) == 0) {
                Invoke("loadTutorial", 0.2f);
            } else {
                actionLayoutBtn();
            }
        }

        /// <summary>
        /// Shared path for the three selector buttons: hide the main UI, record the target panel in
        /// selectPanelMode, then tween the camera up to y = 5 over 1 s. No panel opens here;
        /// cameraMoveFinished opens it when the tween completes, using the mode set just before.
        /// </summary>
        public void actionLayoutBtn() {
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            NGUITools.SetActive(BasicPanel, false);
            NGUITools.SetActive(lineBtn, false);

            selectPanelMode = 1;
            // iTween calls cameraMoveFinished by name on this object, which reaches the private
            // method by message, so that method must keep its name.
            iTween.MoveTo(mainCamera.gameObject, iTween.Hash("y", 5f, "easeType", iTween.EaseType.easeInOutSine, "time", 1f, "delay", 0f, "oncomplete", "cameraMoveFinished", "oncompletetarget", this.gameObject));
        }

        public void actionSaveDataBtn() {
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            NGUITools.SetActive(BasicPanel, false);
            NGUITools.SetActive(lineBtn, false);

            selectPanelMode = 2;
            iTween.MoveTo(mainCamera.gameObject, iTween.Hash("y", 5f, "easeType", iTween.EaseType.easeInOutSine, "time", 1f, "delay", 0f, "oncomplete", "cameraMoveFinished", "oncompletetarget", this.gameObject));
        }

        /// <summary>
        /// Same as actionLayoutBtn but with mode 3, which makes cameraMoveFinished open the
        /// add-pack panel.
        /// </summary>
        public void actionAddPackBtn() {
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            NGUITools.SetActive(BasicPanel, false);
            NGUITools.SetActive(lineBtn, false);

            selectPanelMode = 3;
            iTween.MoveTo(mainCamera.gameObject, iTween.Hash("y", 5f, "easeType", iTween.EaseType.easeInOutSine, "time", 1f, "delay", 0f, "oncomplete", "cameraMoveFinished", "oncompletetarget", this.gameObject));

        }

        public void actionTutorialBtn() {
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            Invoke("loadTutorial", 0.2f);
        }

        /// <summary>
        /// The toggle sound plays only when SE has just been turned on, so turning SE off is
        /// silent.
        /// </summary>
        public void actionSE() {
            SoundManager.Instance.setIsPlaySE(!SoundManager.Instance.isPlaySE);
            if (SoundManager.Instance.isPlaySE) {
                SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
            }
            setSEButtonState(SoundManager.Instance.isPlaySE);
        }
        /// <summary>
        /// Both the sprite and the button's normalSprite are set, so the button keeps the new image
        /// when it returns to its normal state.
        /// </summary>
        private void setSEButtonState(bool on) {
            if (on) {
                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_se").GetComponent<UISprite>().spriteName = "btn_se_on";
                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_se").GetComponent<UIButton>().normalSprite = "btn_se_on";

            } else {
                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_se").GetComponent<UISprite>().spriteName = "btn_se_off";
                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_se").GetComponent<UIButton>().normalSprite = "btn_se_off";
            }
        }

        /// <summary>
        /// Toggles BGM and restarts the title track when it is turned on; the button sound is
        /// requested in both cases.
        /// </summary>
        public void actionMusic() {
            SoundManager.Instance.setIsPlayBGM(!SoundManager.Instance.isPlayBGM);
            if (SoundManager.Instance.isPlayBGM) {
                SoundManager.Instance.playBGM(SoundManager.Instance.bgm_Title);
            } else {
                SoundManager.Instance.stopBGM();
            }
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
            setMusicButtonState(SoundManager.Instance.isPlayBGM);
        }
        private void setMusicButtonState(bool on) {
            if (on) {
                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_music").GetComponent<UISprite>().spriteName = "btn_music_on";
                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_music").GetComponent<UIButton>().normalSprite = "btn_music_on";

            } else {
                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_music").GetComponent<UISprite>().spriteName = "btn_music_off";
                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_music").GetComponent<UIButton>().normalSprite = "btn_music_off";
            }
        }

        /// <summary>
        /// Reads the current value from prefs, flips it and saves it before updating the button and
        /// the light. actionMenuSwitchShadow keeps the same pref, so both toggles stay in step.
        /// </summary>
        public void actionShadow() {
            bool shadow = PlayerPrefs.GetInt("prefKeyShadow2", 0) == 1;
            shadow = !shadow;
            PlayerPrefs.SetInt("prefKeyShadow2", shadow ? 1 : 0);
            PlayerPrefs.Save();

            setShadowButtonState(shadow);
            this.setShadow(shadow);

            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
        }
        private void setShadowButtonState(bool on) {
            if (on) {
                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_shadow").GetComponent<UISprite>().spriteName = "btn_shadow_on";
                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_shadow").GetComponent<UIButton>().normalSprite = "btn_shadow_on";
            } else {
                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_shadow").GetComponent<UISprite>().spriteName = "btn_shadow_off";
                BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Top/btn_shadow").GetComponent<UIButton>().normalSprite = "btn_shadow_off";
            }
        }

        /// <summary>
        /// Opens the update info and records the fetched value as seen, which hides the badge; if
        /// no fetch has succeeded yet, nothing is stored.
        /// </summary>
        public void actionUpdateInfoOpen() {
            PlatformUtility.KickUpdateInfo();
            this.SaveUpdateInfoDate();
        }

        /// <summary>
        /// Dispatches on selectPanelMode after each camera tween: 1 opens the template list, 2 the
        /// save list and 3 the add-pack panel. Mode 0, set by the cancel actions, restores the main
        /// UI and shows the line button only when PlatformUtility.isLineReady reports true. Any
        /// other value falls into the same branch as 0.
        /// </summary>
        private void cameraMoveFinished() {
            if (this.selectPanelMode == 1) {
                actionSelectMenuTemplate();
            } else if (this.selectPanelMode == 2) {
                actionSelectMenuSaveData();

            } else if (this.selectPanelMode == 3) {
                actionAddPackMenu();

            } else {
                NGUITools.SetActive(BasicPanel, true);
                if (PlatformUtility.isLineReady()) {
                    NGUITools.SetActive(lineBtn, true);
                }
            }
        }

        /// <summary>
        /// Shows the template tab of the selector. It only toggles panels and does not move the
        /// camera, so it can also be called directly. The title is switched on only on iPhone.
        /// </summary>
        public void actionSelectMenuTemplate() {
            NGUITools.SetActive(lineBtn, false);

            NGUITools.SetActive(BasicPanel, false);
            NGUITools.SetActive(SelectPanel, true);
            if (Define.ios_type == Define.IOS_TYPE.IPHONE) {
                NGUITools.SetActive(SelectPanel.transform.Find("Container_Title/" + JA_OR_EN + "/TitleGameSelect").gameObject, true);
            }
            NGUITools.SetActive(SelectPanel.transform.Find("Container_Selector/Menu_Template").gameObject, true);
            NGUITools.SetActive(SelectPanel.transform.Find("Container_Selector/Menu_SaveData").gameObject, false);
            NGUITools.SetActive(SelectPanel.transform.Find("Container_Selector/" + JA_OR_EN + "/tab_layout").gameObject, true);
            NGUITools.SetActive(SelectPanel.transform.Find("Container_Selector/" + JA_OR_EN + "/tab_savedata").gameObject, true);
            // Tab sprites are localized by suffix: none for Japanese, "_zh_TW" for Traditional
            // Chinese and "_en" otherwise, giving for example "btn_load_layout_on_en". The layout
            // tab gets the on image and the save tab the off image; actionSelectMenuSaveData does
            // the reverse.
            SelectPanel.transform.Find("Container_Selector/" + JA_OR_EN + "/tab_layout").GetComponent<UISprite>().spriteName = "btn_load_layout_on" + (isJA ? string.Empty : (is_zh_TW ? "_zh_TW" : "_en"));
            SelectPanel.transform.Find("Container_Selector/" + JA_OR_EN + "/tab_layout").GetComponent<UIButton>().normalSprite = "btn_load_layout_on" + (isJA ? string.Empty : (is_zh_TW ? "_zh_TW" : "_en"));
            SelectPanel.transform.Find("Container_Selector/" + JA_OR_EN + "/tab_savedata").GetComponent<UISprite>().spriteName = "btn_load_savedata_off" + (isJA ? string.Empty : (is_zh_TW ? "_zh_TW" : "_en"));
            SelectPanel.transform.Find("Container_Selector/" + JA_OR_EN + "/tab_savedata").GetComponent<UIButton>().normalSprite = "btn_load_savedata_off" + (isJA ? string.Empty : (is_zh_TW ? "_zh_TW" : "_en"));
        }
        public void actionSelectMenuSaveData() {
            NGUITools.SetActive(lineBtn, false);

            NGUITools.SetActive(BasicPanel, false);
            NGUITools.SetActive(SelectPanel, true);
            if (Define.ios_type == Define.IOS_TYPE.IPHONE) {
                NGUITools.SetActive(SelectPanel.transform.Find("Container_Title/" + JA_OR_EN + "/TitleGameSelect").gameObject, true);
            }
            NGUITools.SetActive(SelectPanel.transform.Find("Container_Selector/Menu_Template").gameObject, false);
            NGUITools.SetActive(SelectPanel.transform.Find("Container_Selector/Menu_SaveData").gameObject, true);
            NGUITools.SetActive(SelectPanel.transform.Find("Container_Selector/" + JA_OR_EN + "/tab_layout").gameObject, true);
            NGUITools.SetActive(SelectPanel.transform.Find("Container_Selector/" + JA_OR_EN + "/tab_savedata").gameObject, true);
            SelectPanel.transform.Find("Container_Selector/" + JA_OR_EN + "/tab_layout").GetComponent<UISprite>().spriteName = "btn_load_layout_off" + (isJA ? string.Empty : (is_zh_TW ? "_zh_TW" : "_en"));
            SelectPanel.transform.Find("Container_Selector/" + JA_OR_EN + "/tab_layout").GetComponent<UIButton>().normalSprite = "btn_load_layout_off" + (isJA ? string.Empty : (is_zh_TW ? "_zh_TW" : "_en"));
            SelectPanel.transform.Find("Container_Selector/" + JA_OR_EN + "/tab_savedata").GetComponent<UISprite>().spriteName = "btn_load_savedata_on" + (isJA ? string.Empty : (is_zh_TW ? "_zh_TW" : "_en"));
            SelectPanel.transform.Find("Container_Selector/" + JA_OR_EN + "/tab_savedata").GetComponent<UIButton>().normalSprite = "btn_load_savedata_on" + (isJA ? string.Empty : (is_zh_TW ? "_zh_TW" : "_en"));

            // Not forced: the list is built once and reused on later visits. Changes made by
            // rename, copy and delete show up through their own forced reloads.
            loadLocalSaveData(false);
        }

        public void actionSelectMenuCancel() {
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            selectPanelMode = 0;
            NGUITools.SetActive(SelectPanel, false);
            // Tweens back to y = 0.7 in half the time of the outward move, and cameraMoveFinished
            // then sees mode 0 and restores the main UI. The mode is reset before the tween starts
            // so the callback cannot reopen a selector.
            iTween.MoveTo(mainCamera.gameObject, iTween.Hash("y", 0.7f, "easeType", iTween.EaseType.easeInOutSine, "time", 0.5f, "delay", 0f, "oncomplete", "cameraMoveFinished", "oncompletetarget", this.gameObject));
        }
        /// <summary>
        /// Rebuilds the save-data buttons from the *.metadata files in the save directory, newest
        /// write time first. With forced false, an already filled grid is kept as it is; with
        /// forced true, its buttons are destroyed and recreated. An empty directory leaves the grid
        /// empty and shows the NoData label.
        /// </summary>
        private void loadLocalSaveData(bool forced) { // forcedがtrueなら無条件で作り直し
            NGUITools.SetActive(SelectPanel.transform.Find("Container_Selector/Menu_SaveData/NoData").gameObject, false);
            UIGrid grid = SelectPanel.transform.Find("Container_Selector/Menu_SaveData/SelectScrollView/Grid").GetComponent<UIGrid>();

            if (grid.transform.childCount > 0) {
                if (forced) {
                    // Children are collected first because detaching one shifts the indices of the
                    // rest. Detaching before Destroy also takes them out of the grid at once, so
                    // the Reposition below lays out only the new buttons.
                    int count = grid.transform.childCount;
                    GameObject[] children = new GameObject[count];
                    for (int i = 0; i < count; i++) {
                        children[i] = grid.transform.GetChild(i).gameObject;
                    }
                    for (int i = 0; i < count; i++) {
                        children[i].transform.parent = null;
                        NGUITools.Destroy(children[i]);
                    }
                    children = null;

                } else {
                    return;
                }
            }

            // OrderByDescending on File.GetLastWriteTime puts the most recently written entry
            // first. A copy gets a new write time and appears at the top, while a rename keeps its
            // place because Update restores the old time.
            var files = Directory.GetFiles(Define.path_save_data_dir, "*.metadata", SearchOption.TopDirectoryOnly).OrderByDescending<string, DateTime>(File.GetLastWriteTime);
            int targetCount = 0;
            foreach (var file_path in files) {
                GameObject button = null;
                // The Traditional Chinese prefab is chosen by a fresh PlatformUtility check rather
                // than by is_zh_TW; both prefabs must carry TitleSaveDataButton.
                if (PlatformUtility.is_zh_TW()) {
                    button = Instantiate(Button_SaveDataPrefab_zh_TW);
                } else {
                    button = Instantiate(Button_SaveDataPrefab);
                }

                // localScale is reset after parenting because the transform.parent setter keeps
                // world scale, which under a grid scaled to 0.82 would change the local scale.
                button.transform.parent = grid.transform;
                button.transform.localScale = Vector3.one;

                WorldMeta meta = JsonUtility.FromJson<WorldMeta>(File.ReadAllText(file_path, Encoding.UTF8));

                // Each button gets a back reference to this script and its parsed WorldMeta; if a
                // metadata file is not valid JSON, FromJson throws and the loop ends with the list
                // only partly built.
                button.GetComponent<TitleSaveDataButton>().titleScript = this;
                button.GetComponent<TitleSaveDataButton>().setData(meta);
                targetCount++;
            }
            grid.Reposition();
            if (targetCount == 0) {
                NGUITools.SetActive(SelectPanel.transform.Find("Container_Selector/Menu_SaveData/NoData").gameObject, true);
            }
        }

        /// <summary>
        /// The chosen id and whether it is a template are handed to the next scene through Define's
        /// static fields, and loadGame runs 0.2 s later.
        /// </summary>
        public void selectTemplate(string template_id) {
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            Define.world_id = template_id;
            Define.isTemplate = true;
            this.Invoke("loadGame", 0.2f);
        }
        public void selectSaveData(string savedata_id) {
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            Define.world_id = savedata_id;
            Define.isTemplate = false;
            this.Invoke("loadGame", 0.2f);
        }

        /// <summary>
        /// Opens the edit menu for one save entry. The title is read fresh from its metadata file
        /// (ReadAllText throws if the file is gone), kept for rename and as the keyboard fallback,
        /// and shown in the menu. The delete confirmation is hidden so each edit starts at the
        /// first menu.
        /// </summary>
        public void editSaveData(string world_id) {
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            current_edit_world_id = world_id;

            string metadataFilePath = Define.path_save_data_dir + current_edit_world_id + ".metadata";
            WorldMeta meta = JsonUtility.FromJson<WorldMeta>(File.ReadAllText(metadataFilePath, Encoding.UTF8));
            current_edit_world_user_title = meta.user_title;

            NGUITools.SetActive(EditMenuPanel, true);
            EditMenuPanel.transform.Find("FirstMenu/" + JA_OR_EN + "/Text_Title").GetComponent<UILabel>().text = current_edit_world_user_title;
            NGUITools.SetActive(EditMenuPanel.transform.Find("FirstMenu/" + JA_OR_EN + "/delete_confirm").gameObject, false);
        }
        /// <summary>
        /// Drops the edit selection and closes the menu without touching any file.
        /// </summary>
        public void editSaveDataCancel() {
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            current_edit_world_id = null;
            current_edit_world_user_title = null;
            NGUITools.SetActive(EditMenuPanel, false);
            NGUITools.SetActive(EditMenuPanel.transform.Find("FirstMenu/" + JA_OR_EN + "/delete_confirm").gameObject, false);
        }
        /// <summary>
        /// The keyboard opens with the current title filled in, and titleText is passed as the
        /// placeholder argument. Nothing is written here; Update applies the text when the keyboard
        /// reports done.
        /// </summary>
        public void renameSaveData() {
            if (current_edit_world_id == null) return;
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            string defaultText =
                current_edit_world_user_title;

            string titleText = isJA ? "セーブデータの名前を変更：" :
                is_zh_TW ? "變更名字" :
                "Rename saved data";

            keyboard = TouchScreenKeyboard.Open(defaultText, TouchScreenKeyboardType.Default, false, false, false, false, titleText);
            isRenameMode = true;
        }
        /// <summary>
        /// Duplicates a save entry under a new id: .data and .png are copied, and the metadata is
        /// rewritten with the new world_id and a title from DataUtil.getCopyUserTitle. File.Copy
        /// throws if either source file is missing, before any metadata is written.
        /// </summary>
        public void copySaveData() {
            if (current_edit_world_id == null) return;
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            // The new id is the current UTC time as 17 digits, from the year down to milliseconds,
            // so ids sort in creation order.
            string newWorldId = System.DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");

            string original_world_id = current_edit_world_id;

            // 行動データのコピー
            File.Copy(Define.path_save_data_dir + original_world_id + ".data", Define.path_save_data_dir + newWorldId + ".data", true);
            // キャプチャ画像のコピー     
            File.Copy(Define.path_save_data_dir + original_world_id + ".png", Define.path_save_data_dir + newWorldId + ".png", true);
            // メタ情報のコピー             

            //meta.user_titleなどの更新

            string srcFilePath = Define.path_save_data_dir + original_world_id + ".metadata";
            string destFilePath = Define.path_save_data_dir + newWorldId + ".metadata";
            WorldMeta meta = JsonUtility.FromJson<WorldMeta>(File.ReadAllText(srcFilePath, Encoding.UTF8));
            meta.world_id = newWorldId;
            meta.user_title = DataUtil.getCopyUserTitle(meta.user_title);

            // The metadata is written fresh, so it gets the current write time and the copy is
            // listed first after the reload.
            File.WriteAllText(destFilePath, JsonUtility.ToJson(meta), Encoding.UTF8);

            // 再読み込み
            this.loadLocalSaveData(true);

            // Only the id is cleared here; editSaveData overwrites the old title the next time it
            // runs.
            current_edit_world_id = null;
            NGUITools.SetActive(EditMenuPanel, false);
            NGUITools.SetActive(EditMenuPanel.transform.Find("FirstMenu/" + JA_OR_EN + "/delete_confirm").gameObject, false);
        }

        /// <summary>
        /// Shows the confirmation inside the edit menu; the files are removed only in
        /// deleteSaveDataYes.
        /// </summary>
        public void deleteSaveDataConfirm() {
            if (current_edit_world_id == null) return;
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            NGUITools.SetActive(EditMenuPanel.transform.Find("FirstMenu/" + JA_OR_EN + "/delete_confirm").gameObject, true);
        }
        /// <summary>
        /// Removes the entry's three files. File.Delete does not throw when a file is already
        /// absent, so an entry with missing files is still removed. The list is then rebuilt and
        /// the edit menu closed.
        /// </summary>
        public void deleteSaveDataYes() {
            if (current_edit_world_id == null) return;
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            File.Delete(Define.path_save_data_dir + current_edit_world_id + ".data");
            File.Delete(Define.path_save_data_dir + current_edit_world_id + ".metadata");
            File.Delete(Define.path_save_data_dir + current_edit_world_id + ".png");

            // 再読み込み
            this.loadLocalSaveData(true);

            current_edit_world_id = null;
            NGUITools.SetActive(EditMenuPanel, false);
            NGUITools.SetActive(EditMenuPanel.transform.Find("FirstMenu/" + JA_OR_EN + "/delete_confirm").gameObject, false);
        }
        /// <summary>
        /// Hides the confirmation but keeps the edit menu and the selected entry.
        /// </summary>
        public void deleteSaveDataNo() {
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            NGUITools.SetActive(EditMenuPanel.transform.Find("FirstMenu/" + JA_OR_EN + "/delete_confirm").gameObject, false);
        }

        /// <summary>
        /// Does nothing before the first tutorial. Otherwise it shows the entry in both the Mobile
        /// and Tablet layouts, and its badge stays visible until prefKeyAddPackBadge holds the
        /// marker value that actionAddPackMenu stores.
        /// </summary>
        public void showAddPackButton() {
            if (PlayerPrefs.GetInt("prefKeyFirstTutorial", 0) == 0) {
                return;
            }
            NGUITools.SetActive(BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Center/Mobile/AddPack").gameObject, true);
            NGUITools.SetActive(BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Center/Tablet/AddPack").gameObject, true);
            if (PlayerPrefs.GetString("prefKeyAddPackBadge", string.Empty) == "AddPackBadgeID_181002") {
                NGUITools.SetActive(BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Center/Mobile/AddPack/Badge").gameObject, false);
                NGUITools.SetActive(BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Center/Tablet/AddPack/Badge").gameObject, false);
            } else {
                NGUITools.SetActive(BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Center/Mobile/AddPack/Badge").gameObject, true);
                NGUITools.SetActive(BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Center/Tablet/AddPack/Badge").gameObject, true);
            }
        }

        /// <summary>
        /// Opening the panel stores the marker that showAddPackButton checks, so the badge is
        /// hidden now and on later launches.
        /// </summary>
        public void actionAddPackMenu() {

            NGUITools.SetActive(lineBtn, false);

            NGUITools.SetActive(BasicPanel, false);
            PlayerPrefs.SetString("prefKeyAddPackBadge", "AddPackBadgeID_181002");
            NGUITools.SetActive(BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Center/Mobile/AddPack/Badge").gameObject, false);
            NGUITools.SetActive(BasicPanel.transform.Find("Common/" + JA_OR_EN + "/Center/Tablet/AddPack/Badge").gameObject, false);

            // includeInactive is true because AddPackPanel is still inactive at this point; it is
            // activated only after every button has refreshed its display.
            TitleAddPackButton[] list = AddPackPanel.GetComponentsInChildren<TitleAddPackButton>(true);
            foreach (TitleAddPackButton o in list) {
                o.updateDisp();
            }
            NGUITools.SetActive(AddPackPanel, true);
            NGUITools.SetActive(AddPackPanel.transform.Find("Container_Title/" + JA_OR_EN + "/TitleAddPack").gameObject, true);
        }
        /// <summary>
        /// Mirrors actionSelectMenuCancel: the mode goes back to 0 before the return tween, so
        /// cameraMoveFinished restores the main UI.
        /// </summary>
        public void actionAddPackMenuCancel() {
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            selectPanelMode = 0;
            NGUITools.SetActive(AddPackPanel, false);
            iTween.MoveTo(mainCamera.gameObject, iTween.Hash("y", 0.7f, "easeType", iTween.EaseType.easeInOutSine, "time", 0.5f, "delay", 0f, "oncomplete", "cameraMoveFinished", "oncompletetarget", this.gameObject));
        }
        /// <summary>
        /// The purchase flag is set before the purchaser is asked, so the result handlers can tell
        /// a purchase from a restore.
        /// </summary>
        public void selectAddPack(string addpack_id) {
            isPurchasing = true;
            GameObject.Find("Purchaser").GetComponent<Purchaser>().BuyProductID(addpack_id);
        }
        public void actionRestoreForIOS() {
            isRestoring = true;
            GameObject.Find("Purchaser").GetComponent<Purchaser>().actionRestorePurchases();
        }

        /// <summary>
        /// Shows the success label with the purchase or the restore message, depending on which
        /// flag is set. A purchase takes precedence, and only the flag that was used is cleared.
        /// With neither flag set, no dialog opens. In every case, the active add-pack buttons
        /// refresh their display.
        /// </summary>
        public void OnBuySuccess() {
            if (isPurchasing) {
                NGUITools.SetActive(ConfirmPanel, true);
                NGUITools.SetActive(ConfirmPanel.transform.Find(JA_OR_EN + "/LabelSuccess").gameObject, true);

                ConfirmPanel.transform.Find(JA_OR_EN + "/LabelSuccess").GetComponent<UILabel>().text =
                    isJA ? "購入しました" : is_zh_TW ? "購買完成" : "Succeeded";

                NGUITools.SetActive(ConfirmPanel.transform.Find(JA_OR_EN + "/LabelFailure").gameObject, false);
                isPurchasing = false;
            } else if (isRestoring) {
                NGUITools.SetActive(ConfirmPanel, true);
                NGUITools.SetActive(ConfirmPanel.transform.Find(JA_OR_EN + "/LabelSuccess").gameObject, true);

                ConfirmPanel.transform.Find(JA_OR_EN + "/LabelSuccess").GetComponent<UILabel>().text =
                    isJA ? "購入情報を復元しました" : is_zh_TW ? "成功" : "Succeeded";

                NGUITools.SetActive(ConfirmPanel.transform.Find(JA_OR_EN + "/LabelFailure").gameObject, false);
                isRestoring = false;
            }

            TitleAddPackButton[] list = AddPackPanel.GetComponentsInChildren<TitleAddPackButton>();
            foreach (TitleAddPackButton o in list) {
                o.updateDisp();
            }
        }
        /// <summary>
        /// Shows the failure label, clears both flags and refreshes the active add-pack buttons.
        /// </summary>
        public void OnBuyFailure() {
            NGUITools.SetActive(ConfirmPanel, true);
            NGUITools.SetActive(ConfirmPanel.transform.Find(JA_OR_EN + "/LabelSuccess").gameObject, false);
            NGUITools.SetActive(ConfirmPanel.transform.Find(JA_OR_EN + "/LabelFailure").gameObject, true);
            isPurchasing = false;
            isRestoring = false;

            TitleAddPackButton[] list = AddPackPanel.GetComponentsInChildren<TitleAddPackButton>();
            foreach (TitleAddPackButton o in list) {
                o.updateDisp();
            }

        }
        /// <summary>
        /// Hides the dialog and both labels, so the next result shows only the label it activates.
        /// </summary>
        public void actionConfirmOK() {
            NGUITools.SetActive(ConfirmPanel, false);
            NGUITools.SetActive(ConfirmPanel.transform.Find(JA_OR_EN + "/LabelSuccess").gameObject, false);
            NGUITools.SetActive(ConfirmPanel.transform.Find(JA_OR_EN + "/LabelFailure").gameObject, false);
        }

        /// <summary>
        /// Shadows are toggled on the one directional light found by its scene path; if that path
        /// changes, Find returns null and GetComponent throws.
        /// </summary>
        private void setShadow(bool on) {
            Light light = GameObject.Find("Title_Obj/Stage/Directional Light").GetComponent<Light>();
            if (on) {
                light.shadows = LightShadows.Hard;
            } else {
                light.shadows = LightShadows.None;
            }
        }

        /// <summary>
        /// Sets each switch to its stored pref before showing the menu. Duration 0 makes Play jump
        /// straight to one end: forward for off (0) and reverse for on. Music and SE default to on,
        /// shadow to off and auto scroll to on.
        /// </summary>
        public void actionMenuOpen() {
            int soundState = PlayerPrefs.GetInt("prefKeySound", 1);
            UITweener tweenSound = MenuPanel.transform.Find("Center/" + JA_OR_EN + "/item1/switch/switch").GetComponent<UITweener>();
            tweenSound.duration = 0f;
            if (soundState > 0) {
                tweenSound.Play(false);
            } else {
                tweenSound.Play(true);
            }

            int seState = PlayerPrefs.GetInt("prefKeySE", 1);
            UITweener tweenSE = MenuPanel.transform.Find("Center/" + JA_OR_EN + "/item2/switch/switch").GetComponent<UITweener>();
            tweenSE.duration = 0f;
            if (seState > 0) {
                tweenSE.Play(false);
            } else {
                tweenSE.Play(true);
            }

            int shadowState = PlayerPrefs.GetInt("prefKeyShadow2", 0);
            UITweener tweenShadow = MenuPanel.transform.Find("Center/" + JA_OR_EN + "/item3/switch/switch").GetComponent<UITweener>();
            tweenShadow.duration = 0f;
            if (shadowState > 0) {
                tweenShadow.Play(false);
            } else {
                tweenShadow.Play(true);
            }

            int autoScrollState = PlayerPrefs.GetInt("prefKeyAutoScroll", 1);
            UITweener tweenAutoScroll = MenuPanel.transform.Find("Center/" + JA_OR_EN + "/item4/switch/switch").GetComponent<UITweener>();
            tweenAutoScroll.duration = 0f;
            if (autoScrollState > 0) {
                tweenAutoScroll.Play(false);
            } else {
                tweenAutoScroll.Play(true);
            }

            NGUITools.SetActive(MenuPanel, true);
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
        }

        public void actionMenuClose() {
            NGUITools.SetActive(MenuPanel, false);
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
        }

        /// <summary>
        /// The same toggle as actionMusic, but the menu switch animates over 0.2 s, using the
        /// direction rule from actionMenuOpen: reverse when on, forward when off.
        /// </summary>
        public void actionMenuSwitchMusic() {
            SoundManager.Instance.setIsPlayBGM(!SoundManager.Instance.isPlayBGM);
            if (SoundManager.Instance.isPlayBGM) {
                SoundManager.Instance.playBGM(SoundManager.Instance.bgm_Title);
            } else {
                SoundManager.Instance.stopBGM();
            }
            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            UITweener tween = MenuPanel.transform.Find("Center/" + JA_OR_EN + "/item1/switch/switch").GetComponent<UITweener>();
            tween.duration = 0.2f;
            tween.Play(!SoundManager.Instance.isPlayBGM);
        }

        /// <summary>
        /// Toggles SE like actionSE and animates the menu switch; the click sound plays only when
        /// SE has just been turned on.
        /// </summary>
        public void actionMenuSwitchSE() {
            SoundManager.Instance.setIsPlaySE(!SoundManager.Instance.isPlaySE);
            if (SoundManager.Instance.isPlaySE) {
                SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
            }

            UITweener tween = MenuPanel.transform.Find("Center/" + JA_OR_EN + "/item2/switch/switch").GetComponent<UITweener>();
            tween.duration = 0.2f;
            tween.Play(!SoundManager.Instance.isPlaySE);
        }

        /// <summary>
        /// Shares prefKeyShadow2 with actionShadow: flips it, saves it, applies it to the light and
        /// animates the menu switch.
        /// </summary>
        public void actionMenuSwitchShadow() {
            bool shadow = PlayerPrefs.GetInt("prefKeyShadow2", 0) == 1;
            shadow = !shadow;
            PlayerPrefs.SetInt("prefKeyShadow2", shadow ? 1 : 0);
            PlayerPrefs.Save();

            this.setShadow(shadow);

            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            UITweener tween = MenuPanel.transform.Find("Center/" + JA_OR_EN + "/item3/switch/switch").GetComponent<UITweener>();
            tween.duration = 0.2f;
            tween.Play(!shadow);
        }

        /// <summary>
        /// Flips the auto-scroll pref (default 1, on) and saves it at once, then animates the
        /// switch by the same rule.
        /// </summary>
        public void actionMenuSwitchAutoScroll() {
            bool autoScroll = PlayerPrefs.GetInt("prefKeyAutoScroll", 1) == 1;
            autoScroll = !autoScroll;
            PlayerPrefs.SetInt("prefKeyAutoScroll", autoScroll ? 1 : 0);
            PlayerPrefs.Save();

            SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

            UITweener tween = MenuPanel.transform.Find("Center/" + JA_OR_EN + "/item4/switch/switch").GetComponent<UITweener>();
            tween.duration = 0.2f;
            tween.Play(!autoScroll);
        }

        /// <summary>
        /// Fetches a version string and compares it with the last value the user has seen. Only a
        /// successful response replaces updateInfoDateNumStr; on error the badge is left as it was.
        /// The request is disposed on both paths.
        /// </summary>
        IEnumerator GetUpdateInfoDateAsync() {

            UnityWebRequest www = UnityWebRequest.Get("http://appinfo.example/date_app_update_traingo");
            yield return www.Send();
            if (www.isError) {
                Debug.Log(www.error);
            } else {
                // うまく行ったときだけ入れ替え
                updateInfoDateNumStr = www.downloadHandler.text;
                string lastUpdateInfoDate = PlayerPrefs.GetString("prefKeyLastUpdateInfoDate", "20001010123456");
                // This is a string comparison. For digit strings of equal length it matches
                // numeric order, so a fetched value above the stored one shows the badge. Until
                // SaveUpdateInfoDate stores a value, the fetched value is compared with the
                // default given here.
                if (updateInfoDateNumStr.CompareTo(lastUpdateInfoDate) > 0) {
                    NGUITools.SetActiveSelf(BasicPanel.transform.Find("Common/JA/Top/btn_info/btn_info_badge").gameObject, true);
                } else {
                    NGUITools.SetActiveSelf(BasicPanel.transform.Find("Common/JA/Top/btn_info/btn_info_badge").gameObject, false);
                }
            }
            www.Dispose();
        }

        /// <summary>
        /// Records the fetched value as seen and hides the badge. An empty value means no fetch has
        /// succeeded, so nothing is stored and the badge is left alone.
        /// </summary>
        private void SaveUpdateInfoDate() {
            if (this.updateInfoDateNumStr == null || this.updateInfoDateNumStr == string.Empty) {
                return;
            }

            PlayerPrefs.SetString("prefKeyLastUpdateInfoDate", this.updateInfoDateNumStr);
            PlayerPrefs.Save();
            NGUITools.SetActiveSelf(BasicPanel.transform.Find("Common/JA/Top/btn_info/btn_info_badge").gameObject, false);
        }
    }
}
