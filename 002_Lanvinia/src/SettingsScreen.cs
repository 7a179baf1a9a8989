using UnityEngine;
using System.Collections.Generic;
using PRIVIVAN;

/// <summary>
/// Options screen: loadSettings fills the widgets from PlayerPrefs and the running game,
/// saveSettings writes them back and applies them either to the running game or to the main menu.
/// </summary>
public class SettingsScreen : MonoBehaviour {

    public const string prefsKeyTriggerRunin = "triggerrunin";
    public const string prefsKeyWaterReflection = "waterreflect";
    public const string prefsKeyBattleSpeed = "battle_speed";
    public const string prefsKeyBattleSpeedAuto = "battle_speed_auto";
    public const string prefsKeyDamageDisp = "weapondamagedisplay";
    public const string prefsCamsweep = "graphics_camsweep";
    public const string prefsMapzoom = "graphics_mapzoom";
    public const string prefsScalingui = "graphics_scalingui";
    public const string prefsKeylegacyMusic = "uselegacymusic";
    public enum WaterReflectRefract { Off = 0, Auto = 2 }

    /// <summary>
    /// Set in OnEnable, so it refers to the screen that was enabled last.
    /// </summary>
    public static SettingsScreen mInst;
    public UILabel lblVersion;
    public UIPanel mainPanel;
    public UIToggleButton[] navi;
    
    public GameplaySettings gameplay;
    public GraphicSettings graphic;
    public GraphicSettings2 graphic2;
    public InputSettings input;
    public LanguageSettings language;
    public SoundSettings sound;
    public DifficultySettings diff;
    Resolution[] resAvail;
    [System.Serializable]
    public class SettingsPage
    {
        public GameObject page;
    }
    [System.Serializable]
    public class SoundSettings : SettingsPage
    {
        public CraftySlider volMaster;
        public CraftySlider volMusic;
        public CraftySlider volSound;
        public CraftySlider volVoiceover;
        public CraftySlider volFootstep;
        public UICheckbox cbLegacyMusic;
    }
    
    [System.Serializable]
    public class LanguageSettings : SettingsPage
    {
        public UICheckbox cbDE;
        public UICheckbox cbEN;
    }
    [System.Serializable]
    public class InputSettings : SettingsPage
    {
        public UICheckbox cbAdsini;
        public UICheckbox cbInvertX;
        public UICheckbox cbInvertY;
    }
    [System.Serializable]
    public class GraphicSettings : SettingsPage
    {
        public UICraftyPopupList ddRes;
        public UICraftyPopupList ddQuality;
        public UICheckbox cbFull;
        public UICheckbox cbrunblur;
        public UICheckbox cbactioncam;
        public UICheckbox cbmovetocam;
        public UICheckbox cbruninbg;
        public UICheckbox cbcamsweep;
        public UICheckbox cbWorldmapZoom;
        public UICheckbox cbScalingUI;        
    }
    [System.Serializable]
    public class GraphicSettings2 : SettingsPage
    {
        /// <summary>
        /// Bit flags stored together as the "graphic_effects" int; the default of 255 sets all
        /// eight bits, so every effect starts on.
        /// </summary>
        public static int fsaa = 1 << 0;
        public static int ssao = 1 << 1;
        public static int dof = 1 << 2;
        public static int vig = 1 << 3;
        public static int bloom = 1 << 4;
        public static int vsync = 1 << 5;
        public static int aniso = 1 << 6;
        public static int tonemap = 1 << 7;
        public UICraftyPopupList ddWaterReflection;
        public UICheckbox cbFSAA;
        public UICheckbox cbDOF;
        public UICheckbox cbSSAO;
        public UICheckbox cbVig;
        public UICheckbox cbBloom;
        public UICheckbox cbVSync;
        public UICheckbox cbAniso;
        public UICheckbox cbTonemap;
    }
    [System.Serializable]
    public class GameplaySettings : SettingsPage
    {
        public UICraftyPopupList ddHealthOwn;
        public UICraftyPopupList ddHealthOpp;
        public UICheckbox cbTriggerRunin;
        public UICraftyPopupList ddBattleSpeed;
        public UICraftyPopupList ddBattleSpeedAuto;
        public UICraftyPopupList ddWeaponDamageDisp;
    }
    [System.Serializable]
    public class DifficultySettings : SettingsPage
    {
        /// <summary>
        /// Bit i matches the i-th checkbox in the arrays of Load and Save, so the flag order and
        /// the checkbox order must stay the same.
        /// </summary>
        public static int commonsick = 1 << 0;
        public static int uncommonsick = 1 << 1;
        public static int fumble = 1 << 2;
        public static int weapondest = 1 << 3;
        public static int restbattle = 1 << 4;
        public static int necrochecks = 1 << 5;
        public static int hunger = 1 << 6;
        public static int thirst = 1 << 7;

        public UICheckbox cbCommonsick;
        public UICheckbox cbUncommonsick;
        public UICheckbox cbFumble;
        public UICheckbox cbWeapondest;
        public UICheckbox cbRestbattle;
        public UICheckbox cbNecrochecks;
        public UICheckbox cbHunger;
        public UICheckbox cbThirst;

        /// <summary>
        /// Example: val 5 (bits 0 and 2) checks cbCommonsick and cbFumble and clears the other six.
        /// </summary>
        public void Load(int val)
        {
            UICheckbox[] boxes = new UICheckbox[] { cbCommonsick, cbUncommonsick, cbFumble, cbWeapondest, cbRestbattle, cbNecrochecks, cbHunger, cbThirst };
            for (int i = 0; i < boxes.Length; i++) boxes[i].isChecked = (val & (1 << i)) > 0;
        }

        public int Save()
        {
            int val = 0;
            UICheckbox[] boxes = new UICheckbox[] { cbCommonsick, cbUncommonsick, cbFumble, cbWeapondest, cbRestbattle, cbNecrochecks, cbHunger, cbThirst };
            for (int i = 0; i < boxes.Length; i++)
                if (boxes[i].isChecked) val += 1 << (i & 31);
            return val;
        }
    }
    void OnEnable()
    {
        mInst = this;
    }

    void Awake()
    {
        // The panel starts hidden and only showSettings makes it visible.
        NGUITools.SetActive(mainPanel.gameObject, false);
    }

    void saveSettings()
    {
        PlayerPrefs.SetInt("volume_master", sound.volMaster.val);
        PlayerPrefs.SetInt("volume_music", sound.volMusic.val);
        PlayerPrefs.SetInt("volume_sound", sound.volSound.val);
        PlayerPrefs.SetInt("volume_voiceover", sound.volVoiceover.val);
        PlayerPrefs.SetInt("volume_footstep", sound.volFootstep.val);
        PlayerPrefs.SetInt(prefsKeylegacyMusic, sound.cbLegacyMusic.isChecked ? 1 :0);
        if(input.cbAdsini!= null)
            PlayerPrefs.SetInt("mouselook_adsini", input.cbAdsini.isChecked ? 1 : 0);
        PlayerPrefs.SetInt("difficulty_settings", diff.Save());

        if (!Application.isEditor) // fullpath not set in editor, so res selection not working
        {
            // resAvail and ddRes.items are built in the same order by fillResolution, so the index
            // of the text selection is also the index of the Resolution.
            Resolution newres = resAvail[graphic.ddRes.items.IndexOf(graphic.ddRes.selection)];
            Screen.SetResolution(newres.width, newres.height, graphic.cbFull.isChecked);
        }
        int qual = graphic.ddQuality.items.IndexOf(graphic.ddQuality.selection);
        // Dropdown entry 0 is "auto": it picks the highest quality level and stores the flag;
        // entry n stands for quality level n-1.
        if (qual == 0)
        {
            QualitySettings.SetQualityLevel(QualitySettings.names.Length - 1);
            PlayerPrefs.SetInt("autoquality", 1);
        }
        else
        {
            QualitySettings.SetQualityLevel(qual - 1);
            PlayerPrefs.SetInt("autoquality", 0);
        }

        PlayerPrefs.SetInt("camera_runblur", graphic.cbrunblur.isChecked ? 1 : 0);
        PlayerPrefs.SetInt("battle_killcam", graphic.cbactioncam.isChecked ? 1 : 0);
        PlayerPrefs.SetInt("battle_movecam", graphic.cbmovetocam.isChecked ? 1 : 0);

        PlayerPrefs.SetFloat("mouselook_xmult", input.cbInvertX.isChecked ? -1f : 1f);
        PlayerPrefs.SetFloat("mouselook_ymult", input.cbInvertY.isChecked ? -1f : 1f);

        PlayerPrefs.SetInt(prefsCamsweep, graphic.cbcamsweep.isChecked ? 1 : 0);
        PlayerPrefs.SetInt(prefsMapzoom, graphic.cbWorldmapZoom.isChecked ? 1 : 0);
        PlayerPrefs.SetInt(prefsScalingui, graphic.cbScalingUI.isChecked ? 1 : 0);
        PlayerPrefs.SetInt("app_runinbackground", graphic.cbruninbg.isChecked ? 1 : 0);
        // Applied right away as well as stored, so the change takes effect without a restart.
        Application.runInBackground = graphic.cbruninbg.isChecked; 

        int peff = 0;
        if (graphic2.cbFSAA.isChecked) peff |= GraphicSettings2.fsaa;
        if (graphic2.cbSSAO.isChecked) peff |= GraphicSettings2.ssao;
        if (graphic2.cbDOF.isChecked) peff |= GraphicSettings2.dof;
        if (graphic2.cbVig.isChecked) peff |= GraphicSettings2.vig;
        if (graphic2.cbBloom.isChecked) peff |= GraphicSettings2.bloom;
        if (graphic2.cbVSync.isChecked) peff |= GraphicSettings2.vsync;
        if (graphic2.cbAniso.isChecked) peff |= GraphicSettings2.aniso;
        if (graphic2.cbTonemap.isChecked) peff |= GraphicSettings2.tonemap;
        PlayerPrefs.SetInt("graphic_effects", peff);

        // Stored as the raw dropdown index, so reordering the dropdown entries changes what saved
        // values mean.
        PlayerPrefs.SetInt(prefsKeyWaterReflection, graphic2.ddWaterReflection.selectionIndex);
        PlayerPrefs.SetInt(prefsKeyTriggerRunin, gameplay.cbTriggerRunin.isChecked ? 1 : 0);
        // Stores the HealthDisplay value, not the index; loadSettings maps it back with
        // setHealthByIndex.
        PlayerPrefs.SetInt("battle_health_own", (int)getHealthByIndex(gameplay.ddHealthOwn.selectionIndex, true));
        PlayerPrefs.SetInt("battle_health_opp", (int)getHealthByIndex(gameplay.ddHealthOpp.selectionIndex, false));
        PlayerPrefs.SetInt(prefsKeyBattleSpeed, gameplay.ddBattleSpeed.selectionIndex);
        PlayerPrefs.SetInt(prefsKeyBattleSpeedAuto, gameplay.ddBattleSpeedAuto.selectionIndex);
        PlayerPrefs.SetInt(prefsKeyDamageDisp, gameplay.ddWeaponDamageDisp.selectionIndex);

        
        
        // A running game has MCP.mInst; then settings go to the live systems, otherwise the main
        // menu applies them.
        if (MCP.mInst != null)
        {
            MCP.mInst.currentLocation.updateQuality();

            // The difficulty bits go to the current game as well as to PlayerPrefs.
            MCP.cp.diff.FillSetting(diff.Save());
            MCP.setVolumes();
            MCP.cp.damagedisplay = gameplay.ddWeaponDamageDisp.selectionIndex;
            if (MCP.mInst.battle.bav != null) MCP.mInst.battle.bav.updateQuality();

            if (input.cbAdsini != null) CraftyInputController.cic.adsiniMouselook = input.cbAdsini.isChecked;
            CraftyInputController.cic.runMotionBlur = graphic.cbrunblur.isChecked;
            MCP.mInst.battle.updateOptions(true);
            CraftyMouseLook.updateMultipliers();
        }
        else
        {
            MainMenuControl.ApplySettings();
        }
        // Writes to disk once, after all values are set.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Maps a dropdown index to a HealthDisplay. The own list has no Descriptive entry, so None is
    /// index 2 there and 3 in the opponent list; unknown indices fall back to Percent (own) or
    /// Descriptive (opponent).
    /// </summary>
    HealthDisplay getHealthByIndex(int val, bool isown)
    {
        HealthDisplay res;
        if (isown)
        {
            switch (val)
            {
                case 1: res = HealthDisplay.Color; break;
                case 2: res = HealthDisplay.None; break;
                default: res = HealthDisplay.Percent; break;
            }
        }
        else
        {
            switch (val)
            {
                case 1: res = HealthDisplay.Color; break;
                case 0: res = HealthDisplay.Percent; break;
                case 3: res = HealthDisplay.None; break;
                default: res = HealthDisplay.Descriptive; break;
            }
        }
        Debug.Log("getHealthByIndex: Converted val " + val + " to " + res);
        return res;
    }

    /// <summary>
    /// Inverse of getHealthByIndex. Descriptive on the own list gives 2, which reads back as None.
    /// </summary>
    int setHealthByIndex(HealthDisplay val, bool isown)
    {
        int res;
        switch (val)
        {
            case HealthDisplay.Percent: res = 0; break;
            case HealthDisplay.Color: res = 1; break;
            case HealthDisplay.Descriptive: res = 2; break;
            case HealthDisplay.None:
            default:
                res = isown ? 2 : 3; break;
        }
        return res;
    }

    /// <summary>
    /// Lists resolutions of at least 1024x600 and selects the current one. If the current size is
    /// not in the list it is put first, so the selection index is always valid.
    /// </summary>
    void fillResolution(bool fs)
    {
        int num = 0;
        int res = -1;
        List<string> resolutions = new List<string>();
        List<Resolution> resAvailList = new List<Resolution>();

        foreach (Resolution res2 in Screen.resolutions)
        {
            if (res2.width >= 1024 && res2.height >= 600)
            {
                resAvailList.Add(res2);
                if (Screen.width == res2.width && Screen.height == res2.height)
                    res = num;
                num++;
            }
        }
        // Example: at 800x600 no entry matches, so "800x600" becomes entry 0 and is selected.
        if (res == -1)
        {            
            Resolution res2 = new Resolution();
            res2.width = Screen.width;
            res2.height = Screen.height;
            resAvailList.Insert(0, res2);
            res = 0;
        }
        resAvail = resAvailList.ToArray();

        foreach(Resolution res2 in resAvail)
        {
            resolutions.Add(string.Format("{0}x{1}", res2.width, res2.height));
        }
        graphic.ddRes.items = resolutions;
        if(resolutions.Count>0)graphic.ddRes.selection = resolutions[res];
    }

    void OnFullscreenSwitch(bool newval)
    {
        fillResolution(newval);
    }

    void loadSettings()
    {
        // Without a running game the global settings are loaded here, because the defaults below
        // read DSA.Model.GlobalSettings.sys.
        if (MCP.mInst == null) MCP.LoadXML<PRIVIVAN.Model.GlobalSettingsLoader>();
        sound.volMaster.val = PlayerPrefs.GetInt("volume_master", 10);
        sound.volMusic.val = PlayerPrefs.GetInt("volume_music", 6);
        sound.volSound.val = PlayerPrefs.GetInt("volume_sound", 10);
        sound.volVoiceover.val = PlayerPrefs.GetInt("volume_voiceover", 10);
        sound.volFootstep.val = PlayerPrefs.GetInt("volume_footstep", 10);
        sound.cbLegacyMusic.isChecked = PlayerPrefs.GetInt(prefsKeylegacyMusic, 0)==1;
        // The invert checkboxes are only read when cbAdsini exists, yet saveSettings writes them
        // in every case.
        if (input.cbAdsini != null)
        {
            input.cbAdsini.isChecked = (PlayerPrefs.GetInt("mouselook_adsini", 0) == 1);
            input.cbInvertX.isChecked = PlayerPrefs.GetFloat("mouselook_xmult", 1f) == -1f;
            input.cbInvertY.isChecked = PlayerPrefs.GetFloat("mouselook_ymult", 1f) == -1f;
        }
        // During a game the difficulty comes from the current game, not from PlayerPrefs; 255
        // turns on all eight rules.
        if(MCP.mInst!=null) diff.Load(MCP.cp.diff.GetSetting());
        else diff.Load(PlayerPrefs.GetInt("difficulty_settings", 255));

        fillResolution(Screen.fullScreen);
        
        graphic.cbFull.isChecked = Screen.fullScreen;        

        List<string> astr = new List<string>(new string[] { "text_qualityauto", "text_quality1", "text_quality2", "text_quality3", "text_quality4" });
        // Level n is shown as entry n+1 and clamped to the last entry, so "auto" (entry 0) is
        // never chosen on load.
        int qlvl = QualitySettings.GetQualityLevel() + 1;
        if (qlvl >= astr.Count) qlvl = astr.Count - 1;
        graphic.ddQuality.selection = astr[qlvl]; 
        language.cbDE.isChecked = LanveLio.instance.currentLanguage == "de";
        language.cbEN.isChecked = LanveLio.instance.currentLanguage == "en";
        graphic.cbrunblur.isChecked =  PlayerPrefs.GetInt("camera_runblur", PRIVIVAN.Model.GlobalSettings.sys.runMotionBlur?1:0) == 1;
        graphic.cbactioncam.isChecked =  PlayerPrefs.GetInt("battle_killcam", PRIVIVAN.Model.GlobalSettings.sys.fightActionCam?1:0) == 1;
        graphic.cbmovetocam.isChecked =  PlayerPrefs.GetInt("battle_movecam", PRIVIVAN.Model.GlobalSettings.sys.fightMovetoCam?1:0) == 1;
        graphic.cbruninbg.isChecked =  PlayerPrefs.GetInt("app_runinbackground", Application.runInBackground?1:0) == 1;
        graphic.cbcamsweep.isChecked = PlayerPrefs.GetInt(prefsCamsweep, 1) == 1;
        graphic.cbWorldmapZoom.isChecked = PlayerPrefs.GetInt(prefsMapzoom, 1) == 1;
        graphic.cbScalingUI.isChecked = PlayerPrefs.GetInt(prefsScalingui, 0) == 1;
        int peff = PlayerPrefs.GetInt("graphic_effects", 255);
        graphic2.cbFSAA.isChecked = (peff & GraphicSettings2.fsaa) > 0;
        graphic2.cbSSAO.isChecked = (peff & GraphicSettings2.ssao) > 0;
        graphic2.cbDOF.isChecked = (peff & GraphicSettings2.dof) > 0;
        graphic2.cbVig.isChecked = (peff & GraphicSettings2.vig) > 0;
        graphic2.cbBloom.isChecked = (peff & GraphicSettings2.bloom) > 0;
        graphic2.cbVSync.isChecked = (peff & GraphicSettings2.vsync) > 0;
        graphic2.cbAniso.isChecked = (peff & GraphicSettings2.aniso) > 0;
        graphic2.cbTonemap.isChecked = (peff & GraphicSettings2.tonemap) > 0;
        
        graphic2.ddWaterReflection.selectionIndex =  PlayerPrefs.GetInt(prefsKeyWaterReflection, 2);
        // No default given, so a missing key reads 0 and is treated as HealthDisplay value 0.
        gameplay.ddHealthOwn.selectionIndex = setHealthByIndex((HealthDisplay)PlayerPrefs.GetInt("battle_health_own"), true);
        gameplay.ddHealthOpp.selectionIndex = setHealthByIndex((HealthDisplay)PlayerPrefs.GetInt("battle_health_opp"), false);
        gameplay.ddBattleSpeed.selectionIndex =  PlayerPrefs.GetInt(prefsKeyBattleSpeed);
        gameplay.ddBattleSpeedAuto.selectionIndex =  PlayerPrefs.GetInt(prefsKeyBattleSpeedAuto);
        gameplay.cbTriggerRunin.isChecked = PlayerPrefs.GetInt(prefsKeyTriggerRunin, 1) == 1;
        gameplay.ddWeaponDamageDisp.selectionIndex = PlayerPrefs.GetInt(prefsKeyDamageDisp, 0);
        
    }
    public void showSettings()
    {
        if (lblVersion != null) lblVersion.text = GameVersion.ver;
        loadSettings();
        NGUITools.SetActive(mainPanel.gameObject, true);
        activatePage("Graphics");
    }

    /// <summary>
    /// A toggle handler fires for both on and off; only the box being switched on changes the
    /// language.
    /// </summary>
    void OnLanguageDE(bool newval) { if (newval) OnLanguageChange("de"); }

    void OnLanguageEN(bool newval) { if (newval) OnLanguageChange("en"); }

    public void OnLanguageChange(string lang)
    {
        PlayerPrefs.SetString(PRIVIVAN.Model.GlobalSettings.languagePrefsKey, lang);
        LanveLio.globalChosenLanguage = lang;
        LanveLio.instance.currentLanguage = lang;
    }

    void OnButtonClick(GameObject sender)
    {
        switch (sender.name)
        {
            case "btSettingsOk":
                saveSettings();
                NGUITools.SetActive(mainPanel.gameObject, false);
                break;
        }
    }

    public void OnNavigate(GameObject sender)
    {
        UIToggleButton btn= sender.GetComponent<UIToggleButton>();
        if(btn!=null && !btn.buttonenabled)return;
        // Button names carry a two-letter prefix ("tb"), so "tbSound" opens the "Sound" page.
        activatePage(sender.name.Substring(2));
    }

    void activatePage(string which)
    {
        gameplay.page.SetActive(which == "Gameplay");
        graphic.page.SetActive(which == "Graphics");
        graphic2.page.SetActive(which == "Graphics2");
        input.page.SetActive(which == "Input");
        language.page.SetActive(which == "Language");
        sound.page.SetActive(which == "Sound");
        diff.page.SetActive(which == "Difficulty");
        foreach(UIToggleButton btn in navi)
        {
            btn.setDown(btn.name=="tb"+which);
            // The difficulty tab can only be used while a game runs.
            if(btn.name=="tbDifficulty") btn.buttonenabled = (MCP.mInst != null);
        }
    }

    void OnClose()
    {
        NGUITools.SetActive(mainPanel.gameObject, false);
    }
}
