using System.Collections.Generic;
using System.Text;
using EvsaLin.Platforms;
using I2.Loc;
using InControl;
using Steamworks;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The platform layer: achievements, DLC discovery, cloud save, options and button
    /// prompts. Platform is static and wired once per process, and the Steamworks stand-in keeps
    /// its state for the run, so no test relies on what another did: each unlocks achievements of
    /// its own and unmarks any DLC it marks installed.
    /// </summary>
    public class PlatformTests
    {
        const string WandererId = "WANDERER_DLC";
        const string NewerId = "PLATFORM_TEST_NEWER";
        static readonly AppId_t WandererAppId = new AppId_t(7);
        static readonly AppId_t NewerAppId = new AppId_t(900001);

        static bool Unlocked(string achievementId)
        {
            bool achieved;
            SteamUserStats.GetAchievement(achievementId, out achieved);
            return achieved;
        }

        /// <summary>
        /// A new world with the platform and its achievement databases wired as GameManager.Start
        /// does it, with no slot loaded.
        /// </summary>
        static IAchievementController WireAchievements()
        {
            TestGame.NewWorld();
            Platform.Init();
            Platform.Achievements.Init(new MoonlighterAchievements());
            Platform.Achievements.AddExpansion(new MoonlighterAchievementsExpansion1());
            Platform.Achievements.LoadStats(new Dictionary<string, float>(), new Dictionary<string, float>());
            return Platform.Achievements;
        }

        /// <summary>
        /// The DLC bundles of the install folder, registered and checked as GameManager.Start does.
        /// </summary>
        static IDLCController DiscoverDLC()
        {
            TestGame.NewWorld();
            Platform.Init();
            Platform.DLC.Init();
            Platform.DLC.CheckOwnership();
            return Platform.DLC;
        }

        #region Jobs

        [Fact]
        public void Achievements_StatReachingItsRequirement_UnlocksTheAchievement()
        {
            TestGame.Boot();
            var achievements = Platform.Achievements;

            // A local stat (the slot's) and a global one (every slot's), one short of the goal.
            for (int i = 0; i < 11; i++)
            {
                achievements.AddToStatValue("CRAZY_PETE_READ_NOTES", 1f);
            }
            for (int i = 0; i < 9; i++)
            {
                achievements.AddToStatValue("WITCH_SLIME_HIT_NUM", 1f);
            }
            Assert.False(Unlocked("ALL_CRAZY_PETE_NOTES"));
            Assert.False(Unlocked("WITCH_SLIME_HIT_TIMES"));

            achievements.AddToStatValue("CRAZY_PETE_READ_NOTES", 1f);
            achievements.AddToStatValue("WITCH_SLIME_HIT_NUM", 1f);

            Assert.True(Unlocked("ALL_CRAZY_PETE_NOTES"));
            Assert.True(Unlocked("WITCH_SLIME_HIT_TIMES"));
            Assert.Equal(12f, achievements.GetLocalStats()["CRAZY_PETE_READ_NOTES"]);
            Assert.Equal(10f, achievements.GetGlobalStats()["WITCH_SLIME_HIT_NUM"]);
        }

        [Fact]
        public void DlcDiscovery_BundleFoundButNotOwned_IsNotValidNorListed()
        {
            TestGame.Boot();
            var dlc = Platform.DLC;

            var handle = dlc.GetByName(WandererId);
            Assert.NotNull(handle);
            Assert.Equal(SupportedPlatforms.STEAM, handle.info.platform);
            Assert.True(handle.isVersionValid);
            Assert.False(handle.isOwned);
            Assert.False(handle.IsValid);
            Assert.Empty(dlc.GetByCategory(handle.info.category));
            Assert.Empty(dlc.GetLoadedDLCs());
        }

        [Fact]
        public void CloudSave_OptionsAndSlotBytes_ReadBackThroughThePlatform()
        {
            var game = TestGame.Boot();

            byte[] options = Encoding.UTF8.GetBytes("[MUSIC]\nMusicVolume=6\n");
            GameManager.SaveOptions("options.ini", options);
            Assert.True(Platform.CloudSave.Exists("options.ini"));
            Assert.Equal(options, GameManager.LoadOptions("options.ini"));

            game.HardResetSave();
            game.ResetSlot(1);
            int seed = game.gameSaveData.gameSlots[1].seed;
            game.SerializeGameSlot();
            Assert.True(Platform.CloudSave.Exists(GameManager.SAVE_FILE));

            game.HardResetSave();
            game.PreloadGameSlot();
            Assert.Null(game.gameSaveData.gameSlots[0]);
            Assert.Equal(seed, game.gameSaveData.gameSlots[1].seed);
        }

        [Theory]
        [InlineData(SupportedControllerLayout.KEYBOARD, "space")]
        [InlineData(SupportedControllerLayout.XBOX_ONE, "xbox-a")]
        [InlineData(SupportedControllerLayout.PLAYSTATION_4, "ps-cross")]
        [InlineData(SupportedControllerLayout.SWITCH, "switch-b")]
        public void ButtonPrompt_ShowsTheActionsIconForEachLayout(SupportedControllerLayout layout, string icon)
        {
            TestGame.NewWorld();
            var icons = NewIconManager();
            var image = NewPrompt();
            icons.RegisterButton(new ButtonSwitchConfig { targetImage = image, actionName = "Action1", target = ButtonSwitchConfig.TargetPlayerActionSet.Player });

            icons.ButtonPlatformIconManager_OnPlatformChange(layout);

            Assert.Equal(icon, image.sprite.name);
        }

        [Fact]
        public void Options_ChangedVolumeLanguageAndBinding_AreSavedAndLoaded()
        {
            TestGame.Boot();
            // The game ships no translations: two languages to choose from, for this test only.
            string startLanguage = LocalizationManager.CurrentLanguage;
            string startCode = LocalizationManager.CurrentLanguageCode;
            var languages = new LanguageSourceData();
            languages.AddLanguage("English", "en");
            languages.AddLanguage("Spanish", "es");
            LocalizationManager.AddSource(languages);
            LocalizationManager.CurrentLanguage = "English";
            var action = InputActionsManager.Instance.actions.Action1;
            try
            {
                OptionsManager.Set("MUSIC", "MusicVolume", 7);
                OptionsManager.Set("GAME", "Language", "Spanish");
                action.AddBinding(new KeyBindingSource(Key.P));
                OptionsControlSelectable.SaveBindings();
                OptionsManager.Save();

                // Forget them in memory, then read the options back as the boot does.
                OptionsManager.LoadString(string.Empty);
                action.ResetBindings();
                LocalizationManager.CurrentLanguage = "English";
                OptionsManager.ReadDefaultFile();

                Assert.Equal(7, OptionsManager.Get("MUSIC", "MusicVolume", 4));
                Assert.Equal("Spanish", LocalizationManager.CurrentLanguage);
                Assert.True(action.HasBinding(new KeyBindingSource(Key.P)));
            }
            finally
            {
                LocalizationManager.RemoveSource(languages);
                LocalizationManager.SetLanguageAndCode(startLanguage, startCode, true, true);
            }
        }

        #endregion

        #region Rules

        [Fact]
        public void Achievements_WithoutAStat_UnlockDirectly_AndLoadedStatsCountTowardsTheirs()
        {
            var achievements = WireAchievements();

            achievements.UnlockAchievement("DEATH_INVENTORY_FULL");
            Assert.True(Unlocked("DEATH_INVENTORY_FULL"));

            // A saved value already past the requirement still unlocks the achievement.
            achievements.LoadStats(
                new Dictionary<string, float> { { "BOSSES_KILLED_BROOM", 1f } },
                new Dictionary<string, float> { { "POTIONS_BREAKABLE_NUM", 15f } });
            Assert.Equal(1f, achievements.GetStatValue("BOSSES_KILLED_BROOM"));
            Assert.False(Unlocked("KILL_BOSSES_BROOM"));
            Assert.True(Unlocked("EARN_POTIONS_BREAKABLES"));
        }

        [Fact]
        public void Options_SavedMuteFlag_MutesOnlyItsMixerOnLoad()
        {
            TestGame.Boot();
            var mixer = new AudioMixer();
            var audio = new GameObject("GlobalAudioManager");
            audio.SetActive(false);
            audio.AddComponent<GlobalAudioManager>().masterMixer = mixer;
            audio.SetActive(true);
            try
            {
                // The sound tab writes 1 for a muted group and 0 for one that plays.
                OptionsManager.Set("MUSIC", "MusicMuted", 1);
                OptionsManager.Set("MUSIC", "SoundMuted", 0);
                OptionsManager.Save();
                OptionsManager.ReadDefaultFile();

                float music, sound;
                Assert.True(mixer.GetFloat("musicVol", out music));
                Assert.True(mixer.GetFloat("sfxVol", out sound));
                Assert.Equal(-80f, music);
                Assert.True(sound > -80f);
            }
            finally
            {
                GlobalAudioManager.UnMuteMixer("musicVol");
            }
        }

        [Fact]
        public void DlcOwnership_OnlyAnOwnedBundleFitForThisVersionIsValid()
        {
            SteamApps.MarkDlcInstalledForTest(WandererAppId);
            SteamApps.MarkDlcInstalledForTest(NewerAppId);
            try
            {
                var dlc = DiscoverDLC();

                var owned = dlc.GetByName(WandererId);
                var newer = dlc.GetByName(NewerId);
                Assert.True(owned.IsValid);
                Assert.True(newer.isOwned);
                Assert.False(newer.isVersionValid);
                Assert.False(newer.IsValid);
                Assert.Equal(new[] { owned }, dlc.GetByCategory("Expansion"));
                Assert.Equal(new[] { owned }, dlc.GetLoadedDLCs());
                Assert.Empty(dlc.GetLoadedDLCs(x => x.info.internalId == NewerId));
            }
            finally
            {
                SteamApps.MarkDlcInstalledForTest(WandererAppId, false);
                SteamApps.MarkDlcInstalledForTest(NewerAppId, false);
            }
        }

        [Fact]
        public void DlcController_BeforeInit_KnowsNoBundle()
        {
            IDLCController dlc = new SteamDLCController();

            dlc.CheckOwnership();
            dlc.CheckDownloadProgress();

            Assert.Empty(dlc.GetLoadedDLCs());
            Assert.Empty(dlc.GetByCategory("Expansion"));
            Assert.Null(dlc.GetByName(WandererId));
        }

        [Fact]
        public void CloudSave_MissingFile_ReadsAsNothing()
        {
            TestGame.NewWorld();
            Platform.Init();

            Assert.False(Platform.CloudSave.Exists("bindings"));
            Assert.Null(GameManager.LoadOptions("bindings"));
            Assert.Equal(string.Empty, GameManager.LoadBindings("bindings"));
        }

        [Fact]
        public void ButtonPrompt_KeyWithoutIcon_ShowsItsNameOnTheDefaultKey_AndFollowsARebinding()
        {
            TestGame.NewWorld();
            Platform.Init();
            var icons = NewIconManager();
            var image = NewPrompt();
            var text = image.gameObject.AddComponent<Text>();
            icons.RegisterButton(new ButtonSwitchConfig { targetImage = image, targetText = text, actionName = "Action2", target = ButtonSwitchConfig.TargetPlayerActionSet.Player });

            // Action2 is L by default, which has no icon of its own.
            Assert.Equal("default-key", image.sprite.name);
            Assert.Equal("L", text.text);

            var action = InputActionsManager.Instance.actions.Action2;
            action.ClearBindings();
            action.AddBinding(new KeyBindingSource(Key.Space));
            try
            {
                OptionsControlSelectable.SaveBindings();
                Assert.Equal("space", image.sprite.name);
                Assert.Equal(string.Empty, text.text);

                action.ClearBindings();
                action.AddBinding(new KeyBindingSource(Key.Return));
                OptionsControlSelectable.SaveBindings();
                Assert.Equal("Ent", text.text);
            }
            finally
            {
                action.ResetBindings();
            }
        }

        /// <summary>
        /// The prompt manager with icons for Action1's pad button under every layout and for the
        /// space key; any other key shows the default key icon.
        /// </summary>
        static ButtonPlatformIconManager NewIconManager()
        {
            var buttons = ScriptableObject.CreateInstance<ControllerButtons>();
            buttons.buttons = new[]
            {
                new ControllerButtonsEntry
                {
                    button = InputControlType.Action1,
                    sprites = new[] { Icon("pad-key"), Icon("xbox-a"), Icon("ps-cross"), Icon("switch-b"), Icon("generic-1") }
                }
            };
            buttons.keyboardButtons = new[] { new KeyboardButtonsEntry { button = Key.Space, sprite = Icon("space") } };
            buttons.mouseButtons = new MouseButtonsEntry[0];
            buttons.defaultKeyboardSprite = Icon("default-key");

            var go = new GameObject("ButtonPlatformIconManager");
            go.SetActive(false);
            var icons = go.AddComponent<ButtonPlatformIconManager>();
            icons.buttonSprites = buttons;
            go.SetActive(true);
            return icons;
        }

        /// <summary>
        /// A UI image for a prompt.
        /// </summary>
        static Image NewPrompt()
        {
            return new GameObject("prompt").AddComponent<Image>();
        }

        static Sprite Icon(string name)
        {
            var sprite = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16f);
            sprite.name = name;
            return sprite;
        }

        #endregion
    }
}
