#define MEMORY_DEBUG

using System;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.Localization;
using UnityEngine;

#if MEMORY_DEBUG
using ZenmetorUnity;
#endif

public class CheatsPopup : NUIPopup {
    private const int colCount = 4;
    private const int maxButtons = colCount * 7;
    private UIGridLayout _buttonsLayout;
    private UIGridLayout _menuLayout;
    private delegate string TextSetter();

    private List<GameObject> _createdObjects = new List<GameObject>();

    public static CheatsPopup Open() {
        return NUIWindow.Open<CheatsPopup>();
    }

    private void Awake() {
        _buttonsLayout = transform.Find("Buttons").GetComponent<UIGridLayout>();
        _menuLayout = transform.Find("Menu").GetComponent<UIGridLayout>();
        AddMenuButton("Cheats", OpenCheats);
        AddMenuButton("Debug", OpenDebug);
    }

    protected override void OnActivate() {
        base.OnActivate();
        OpenCheats();
    }

    void OpenCheats() {
        Clear();

        bool isGameScene = Loader.IsGameScene();

        if (!isGameScene) {
            AddCheatButton(
                () => (Singleton.playerInfo.stats.energy == Singleton.playerInfo.stats.maxEnergy) ? "Dec energy!" : "Add energy!",
                () => {
                    var player = Singleton.playerInfo.stats;
                    player.energy = player.energy < player.maxEnergy ? player.maxEnergy : 0;
                });
        }

        if (isGameScene) {
            AddCheatButton(
                () => string.Format("Invulnerable (O): {0}", Singleton.settings.InvulnerablePlayer.ToString()),
                () => Cheat.InvulnerablePlayer());
            AddCheatButton(
                () => "Damage Player",
                () => Cheat.DamagePlayer());
            AddCheatButton(() => "Kill enemies (K)", () => {
                Cheat.KillEnemies();
                Close();
            });   
            AddCheatButton(() => "Complete mission (M)", () => {                
                Cheat.CompleteMission();
                Close();
            });
            AddCheatButton(() => "Complete task (N)", () => {
                Cheat.CompleteTask();
                Close();
            });
            AddCheatButton(() => string.Format("Overheat: {0}", Cheat.isOverheatDisabled ? "disabled" : "enabled"), () => Cheat.ToggleOverheat());
        }
        
        AddCheatButton(() => "Unlock all story", () => Cheat.UnlockStory());
        AddCheatButton(() => "Unlock next story", () => Cheat.UnlockStorySingle());
        AddCheatButton(() => "Add 10k soft", () => Singleton.playerInfo.stats.EarnMoney("soft", 10000, "Cheat", "Reward", "CREDIT_GC_PURCHASE"));
        AddCheatButton(() => "Add 10k hard", () => Singleton.playerInfo.stats.EarnMoney("hard", 10000, "Cheat", "Reward", "CREDIT_GC_PURCHASE"));
        AddCheatButton(() => "Add 10k rp", () => Singleton.playerInfo.stats.EarnRP(10000, "Cheat", "Reward"));
        AddCheatButton(() => "+1 Level", () => {
            var player = Singleton.playerInfo.stats;
            player.xp += player.nextLevelXP - player.xp;
        });
        AddCheatButton(() => "-1 Level", () => {
            var player = Singleton.playerInfo.stats;
            player.xp += player.prevLevelXP - player.xp;
        });
        AddCheatButton(() => "Get All Weapons & Upgrade", () => Cheat.GetAndUpgradeAllWeapons());
        AddCheatButton(() => "Upgrade Suit Max", delegate { Cheat.UpgradeSuitMax(); });

        AddCheatButton(() => "Finish tutorial", () => {
            foreach (TutorialScript script in FindObjectsOfType(typeof(TutorialScript)))
                Destroy(script);
            Singleton.tutorial.tip.Hide();
            Singleton.tutorial.Finish();
            Singleton.playerInfo.stats.CompleteAllSideTutorials();

            var homeScreen = Singleton.nui.windowManager.FindActiveWindowOfType<HomeScreen>();
            if (homeScreen) {
                homeScreen.consumablesButton.isDisabled = false;
                homeScreen.missionsButton.isDisabled = false;
                homeScreen.socialButton.isDisabled = false;
                homeScreen.weaponsButton.isDisabled = false;
            }

            Tutorial.playerCanShoot = true;
            Tutorial.aimingTipEnabled = false;

            Close();
            if (Loader.IsGameScene()) {
                Singleton.nui.hud.DisableCaching();
                Cheat.CompleteMission();
            }
        });
        AddCheatButton(() => "Reset progress", delegate {
            Singleton.playerInfo.ResetProgress();
        });
        AddCheatButton(() => "Restart app", () => {
            Application.LoadLevel(0);
        });
        AddCheatButton(() => "Simplify achievements", () => {
        });
        
        _buttonsLayout.SetMaxSizeForUISimpleButtons();        
    }

    void OpenDebug() {
        Clear();

        bool isGameScene = Loader.IsGameScene();

        if (!isGameScene) {
            AddCheatButton(() => "Load mission... (.)", () => OpenMissions(0));
        }

        if (isGameScene) {
            AddCheatButton(() => "Spawn enemy... (/)", () => OpenEnemies(0));
        }

        AddCheatButton(() => string.Format("Show full fps stats: {0}", Singleton.fpsCounter.showFullFpsInfo), () => {
            Singleton.fpsCounter.showFullFpsInfo = !Singleton.fpsCounter.showFullFpsInfo; 
        });
        AddCheatButton(() => string.Format("Show fps: {0}", Singleton.fpsCounter.enabled), () => {
            Singleton.fpsCounter.enabled = !Singleton.fpsCounter.enabled;
        });
        AddCheatButton(() => string.Format("Show debug info: {0}", Singleton.fpsCounter.showDebugInfo), () => {
            Singleton.fpsCounter.showDebugInfo = !Singleton.fpsCounter.showDebugInfo;
        });

        AddCheatButton(() => "Fill memory", () => {
            if (!Util.FindObjectOfType<MemoryFiller>()) {
                var go = new GameObject("MemoryFiller");
                go.AddComponent<MemoryFiller>();
            }
            Close();
        });

        AddCheatButton(() => string.Format("{0} strings decoration", Boot.DecorationOfLocalizedStringsEnabled ? "Disable" : "Enable"), () => Boot.EnableDecorationOfLocalizedStrings(!Boot.DecorationOfLocalizedStringsEnabled));
        AddCheatButton(() => "Quality Setup...", () => OpenQuality());
        AddCheatButton(() => string.Format("Language: {0}", Strings.Locale), () => {
            Strings.Locale = Const.supportedLocales[(Const.supportedLocales.IndexOf(Strings.Locale) + 1) % Const.supportedLocales.Count];
            Singleton.InitAssetMapping();
        });
        AddCheatButton(() => "Memory Print", delegate { MemoryPrint.PrintAll(); });
        AddCheatButton(() => "Set CC Overloaded 1", delegate {
            Scene.PostEffects.SetOverloadedColorCorrectionFactor(1f);
        });
        AddCheatButton(() => "Set CC Overloaded 0", delegate {
            Scene.PostEffects.SetOverloadedColorCorrectionFactor(0f);
        });
        AddCheatButton(() => "Set CC Low Health 1", delegate {
            Scene.PostEffects.SetLowHealthColorCorrectionFactor(1f);
        });
        AddCheatButton(() => "Set CC Low Health 0", delegate {
            Scene.PostEffects.SetLowHealthColorCorrectionFactor(0f);
        });
        AddCheatButton(() => "Toggle post effects", delegate {
            var manager = Scene.PostEffects.gameObject.GetComponent<PostProcessManager>();            
            manager.enabled = !manager.enabled;
        });
        AddCheatButton(() => "Print PostEffect debug", delegate {
            Debug.Log(Scene.MainCamera.targetTexture);
            var manager = Scene.PostEffects.gameObject.GetComponent<PostProcessManager>();
            var configuration = manager.CurrentConfiguration;
            var effects = configuration.gameObject.GetComponentsInChildren<PostEffectSettings>();
            foreach (var effect in effects) {
                Debug.Log("settings:" + effect.GetType() + " - " + effect.enabled);
            }
        });

        if (isGameScene) {            
		    AddCheatButton(() => string.Format("Combo Counter: {0}", Scene.inst.GetComponent<ComboCounter>() != null), () => {
		        if (!Scene.inst.GetComponent<ComboCounter>()) {
		            Scene.inst.gameObject.AddComponent<ComboCounter>();
		        }
		        else {
		            Destroy(Scene.inst.GetComponent<ComboCounter>());
		        }
		    });
        }

        
        _buttonsLayout.SetMaxSizeForUISimpleButtons();       
    }
    
    public CheatsPopup OpenEnemies(int page = 0) {
        Clear();

        List<EnemyData> enemies = Singleton.data.enemies.Values.ToList();
        int buttonCount = (maxButtons - colCount);
        int startPos = page*buttonCount;
        for (int i = startPos; i < startPos + buttonCount; i++) {
            if (i >= enemies.Count()) {
                AddCheatButton(() => string.Empty, () => { });
                continue;
            }
            EnemyData enemyCopy = enemies[i];
            AddCheatButton(() => enemyCopy.id, () => Scene.Hive.Spawn(enemyCopy.id));
        }

        if (page > 0) {
            AddCheatButton(() => "Prev...", () => OpenEnemies(page - 1));
        }
        else {
            AddCheatButton(() => "---", () => { });
        }
        for (int i = 0; i < (colCount - 2); i++) {
            AddCheatButton(() => string.Empty, () => { });
        }
        if ((startPos + buttonCount) < enemies.Count()) {
            AddCheatButton(() => "Next...", () => OpenEnemies(page + 1));
        }
        else {
            AddCheatButton(() => "---", () => { });
        }

        _buttonsLayout.SetMaxSizeForUISimpleButtons();    
        return this;
    }

    public CheatsPopup OpenMissions(int page = 0) {
        Clear();

        int perPage = maxButtons - 1;
        int startPos = perPage * page;
        var missions = Singleton.data.missions.Values.ToArray();
        for (int i = startPos; i < missions.Length; i++) {
            if (i >= (startPos + perPage)) {
                AddCheatButton(() => string.Format("Next Page ({0}-{1})", (page + 1) * perPage + 1, Mathf.Min((page + 2) * perPage, missions.Length)), () => OpenMissions(page + 1));
                break;
            }
            var missionCopy = missions[i];
            AddCheatButton(() => missionCopy.id, () => {
                Singleton.game.GoToGameLevel(missionCopy);
                Close();
            });
        }

        _buttonsLayout.SetMaxSizeForUISimpleButtons();
        return this;
    }

    private PostProcessConfiguration mapPostProcessConfiguration {
        get { return Home.instance.mapView.mapCamera.postProcessManager.defaultConfiguration; }
    }

    public void OpenQuality() {
        Clear();

        bool isGameScene = Loader.IsGameScene();

        AddCheatButton(() => "Preset:" + QualitySettings.names[QualitySettings.GetQualityLevel()], delegate {
            QualitySettings.SetQualityLevel((QualitySettings.GetQualityLevel() + 1) % QualitySettings.names.Length, true);
            Singleton.quality.UpdateQualitySetup();
            OpenQuality();
        });
        AddCheatButton(() => "EyeCandyOnScene:" + Singleton.quality.EyeCandyOnScene, delegate {
            Singleton.quality.EyeCandyOnScene = !Singleton.quality.EyeCandyOnScene;
        });
        AddCheatButton(() => "DecalsOnScene:" + Singleton.quality.DecalsOnScene, delegate {
            Singleton.quality.DecalsOnScene = !Singleton.quality.DecalsOnScene;
        });
        AddCheatButton(() => "HitEffectsOnScene:" + Singleton.quality.HitEffectsOnScene, delegate {
            Singleton.quality.HitEffectsOnScene = !Singleton.quality.HitEffectsOnScene;
        });
        AddCheatButton(() => "ShellEffectsOnScene:" + Singleton.quality.ShellEffectsOnScene, delegate {
            Singleton.quality.ShellEffectsOnScene = !Singleton.quality.ShellEffectsOnScene;
        });
        AddCheatButton(() => "ComplexShadows:" + Singleton.quality.ComplexShadows, delegate {
            Singleton.quality.ComplexShadows = !Singleton.quality.ComplexShadows;
        });
        AddCheatButton(() => "HitSoundsOnScene:" + Singleton.quality.HitSoundsOnScene, delegate {
            Singleton.quality.HitSoundsOnScene = !Singleton.quality.HitSoundsOnScene;
        });

        AddCheatButton(() => "AdvancedUIAnimations:" + Singleton.quality.AdvancedUIAnimations, delegate {
            Singleton.quality.AdvancedUIAnimations = !Singleton.quality.AdvancedUIAnimations;
        });
        AddCheatButton(() => "SmokeInMainMenu:" + Singleton.quality.smokeInMainMenu, delegate {
            Singleton.quality.smokeInMainMenu = !Singleton.quality.smokeInMainMenu;
        });
        AddCheatButton(() => "SimplifiedHudUI:" + Singleton.quality.simplifiedHudUI, delegate {
            Singleton.quality.simplifiedHudUI = !Singleton.quality.simplifiedHudUI;
        });
        AddCheatButton(() => "Temp1:" + Singleton.quality.tempFlag1, delegate {
            Singleton.quality.tempFlag1 = !Singleton.quality.tempFlag1;
        });

        AddCheatButton(() => "Shader LOD:" + Shader.globalMaximumLOD, delegate {
            NextShaderLODLevel();
        });
        AddCheatButton(() => "AnisotropicFiltering:" + QualitySettings.anisotropicFiltering, delegate {
            QualitySettings.anisotropicFiltering = Util.IterateEnum(QualitySettings.anisotropicFiltering);
        });
        AddCheatButton(() => "AntiAliasing:" + QualitySettings.antiAliasing, delegate {
            QualitySettings.antiAliasing = QualitySettings.antiAliasing == 8 ? 0 : (int)Mathf.Pow(2, QualitySettings.antiAliasing/2+1);
        });
        AddCheatButton(() => "MasterTextureLimit:" + QualitySettings.masterTextureLimit, delegate {
            QualitySettings.masterTextureLimit = QualitySettings.masterTextureLimit > 10 ? 0 : QualitySettings.masterTextureLimit + 1;
        });
        AddCheatButton(() => "BlendWeights:" + QualitySettings.blendWeights, delegate {
            QualitySettings.blendWeights = Util.IterateEnum(QualitySettings.blendWeights);
        });

        _buttonsLayout.SetMaxSizeForUISimpleButtons();
    }

    void Clear() {
        _buttonsLayout.DestroyAll();
    }

    void AddMenuButton(string text, Action action) {
        var c = Util.CreateGameObject("ZombieButton").GetComponent<UISimpleButton>();
        _menuLayout.AddItem(c.gameObject, _menuLayout.colCount, 0);
        c.SetText(text);
        c.SetHeight(140);
        c.onClick += action;
    }
    
    void AddCheatButton(TextSetter textSetter, Action action) {
        UISimpleButton button = Util.CreateGameObject("ZombieButton").GetComponent<UISimpleButton>();
        _createdObjects.Add(button.gameObject);
        button.SetHeight(140);
        button.textLabel.multiLine = true;
        button.textLabel.lineWidth = Mathf.RoundToInt(UIUtil.GetWidth(button.background));
        int currentCount = _buttonsLayout.itemsCount;
        _buttonsLayout.AddItem(button.gameObject, currentCount % colCount, currentCount / colCount);
        button.SetText(textSetter());
        button.onClick += () => {
            action();
            button.SetText(textSetter());
        };        
    }

    void NextShaderLODLevel() {
        var shaderLOD = Shader.globalMaximumLOD;
        if (shaderLOD < 600) {
            shaderLOD += 100;
        }
        else if (shaderLOD == 600) {
            shaderLOD = 650;
        }
        else {
            shaderLOD = 200;
        }
        Shader.globalMaximumLOD = shaderLOD;
    }

}
