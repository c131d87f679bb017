/*
 * Checks how the plugin chooses and loads its UI bundle and builds its overlay from it, each test
 * in a fresh Session that it disposes. The bundle is text, so tests make broken or moved variants
 * by replacing exact lines of the embedded copy. They hand these over as a file, through the
 * BundleFileName setting or the Bundles folder for hot reload. Results are read from the session
 * log, from whether Session.Overlay is null, and from whether the vanilla HUD is still shown.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using Xunit;
using Object = UnityEngine.Object;

namespace ZalraRo.Tests
{
    public class BundleTests
    {
        /// <summary>
        /// Reads the plugin assembly's resource "ZalraRo.zalraro" as text; if no resource has that
        /// name the stream is null and the StreamReader constructor throws.
        /// </summary>
        internal static string EmbeddedBundle()
        {
            using var stream = typeof(ZalraRoPlugin).Assembly.GetManifestResourceStream("ZalraRo.zalraro");
            return new StreamReader(stream).ReadToEnd();
        }

        /// <summary>
        /// Writes the text into the session's own directory and returns the full path, ready to be
        /// set as BundleFileName.
        /// </summary>
        private static string WriteBundle(Session s, string text)
        {
            string path = Path.Combine(s.Directory, "external.bundle");
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Escape makes the brackets in "[BGH]" match literally; unescaped, they would form a
        /// character class and count other text.
        /// </summary>
        private static int Count(string log, string text) => Regex.Matches(log, Regex.Escape(text)).Count;

        [Fact]
        public void J2_TheEmbeddedBundleLoadsAnExternalOneIsPreferredForHotReloadAndAtlasesAnswerRequests()
        {
            // The hot-reload copy must sit in a Bundles folder beside the test binaries; the
            // finally removes it so later tests load the embedded bundle again.
            string folder = Path.Combine(AppContext.BaseDirectory, "Bundles");
            using var s = new Session();
            try
            {
                s.Run("wait 1");
                Assert.Contains("[BGH] Loaded embedded UI AssetBundle: ZalraRo.zalraro", s.Log);
                Assert.Equal("BGH_Atlas", SpriteAtlasManager.RequestAtlas("BGH_Atlas")?.tag);
                Assert.Null(SpriteAtlasManager.RequestAtlas("other"));
                Assert.Equal(new Vector2(-24f, 24f), s.Get<RectTransform>("BGH_XP").anchoredPosition);

                Directory.CreateDirectory(folder);
                // Only BGH_XP moves, from -24,24 to -124,24, so the new anchoredPosition proves
                // the reloaded bundle is in use; if the line does not match exactly, Replace
                // changes nothing and the last assertion fails.
                File.WriteAllText(Path.Combine(folder, "zalraro"), EmbeddedBundle().Replace("BGH_XP anchor=1,0 pivot=1,0 at=-24,24", "BGH_XP anchor=1,0 pivot=1,0 at=-124,24"));
                s.Run("set General EnableBundleHotReload true", "key F10", "wait 0.2");
                Assert.Contains("[BGH] Loaded external UI AssetBundle: " + Path.Combine(folder, "zalraro"), s.Log);
                Assert.Equal(new Vector2(-124f, 24f), s.Get<RectTransform>("BGH_XP").anchoredPosition);
            }
            finally { Directory.Delete(folder, true); }
        }

        [Fact]
        public void J2_AMissingRootedFileFallsBackToTheEmbeddedBundle()
        {
            // A rooted path into a folder that does not exist, so the fallback to the embedded
            // bundle runs and an overlay is still built.
            using var s = new Session("[General]\nBundleFileName = " + Path.Combine(Path.GetTempPath(), "missing", "zalraro") + "\n");
            s.Run("wait 1");
            Assert.Contains("[BGH] Loaded embedded UI AssetBundle", s.Log);
            Assert.NotNull(s.Overlay);
        }

        [Fact]
        public void J2_WithNothingLoadableTheErrorIsLoggedAndTheGameHudStays()
        {
            using var s = new Session();
            // Unity refuses a second copy of a bundle that is already loaded, as the embedded one now is.
            AssetBundle.LoadFromMemory(System.Text.Encoding.UTF8.GetBytes(EmbeddedBundle()));
            // With the bundle already held, the plugin's own load fails: the test expects the
            // error line, no overlay and the vanilla health panel still shown.
            s.Run("wait 1");
            Assert.Contains("[BGH] UI AssetBundle could not be loaded.", s.Log);
            Assert.Null(s.Overlay);
            Assert.True(ZalraRo.Example.Host.Shown(Hud.instance.m_healthBarRoot));
        }

        [Fact]
        public void J3_ABrokenBindingIsNamedAndNoOverlayIsBuilt()
        {
            using var s = new Session();
            // Renaming the Weight node leaves that binding without the TMP_Text it requires, so
            // assembly stops and the log names the full binding path.
            string broken = EmbeddedBundle().Replace("      Weight TextMeshProUGUI", "      Mass TextMeshProUGUI");
            s.Run("set General BundleFileName " + WriteBundle(s, broken), "wait 1");
            Assert.Contains("Invalid BGH binding: BGH_FoodCarry/Binding/Carry/Weight requires TMP_Text", s.Log);
            Assert.Contains("[BGH] Overlay could not be assembled", s.Log);
            Assert.Null(s.Overlay);
            Assert.True(ZalraRo.Example.Host.Shown(Hud.instance.m_healthBarRoot));
        }

        [Fact]
        public void J3_BundledTextsWaitForAndTakeTheGamesNativeFont()
        {
            using var s = new Session();
            // World.Build gave every native text the same font asset, so clearing the first one's
            // atlas leaves no usable native font.
            TMP_Text[] native = Hud.instance.GetComponentsInChildren<TMP_Text>(true);
            Texture atlas = native[0].font.atlasTexture;
            native[0].font.atlasTexture = null;
            s.Run("wait 1");
            Assert.Contains("[BGH] Waiting for a usable native HUD TMP font/material/atlas.", s.Log);
            Assert.Null(s.Overlay);

            // Once the atlas is back, the overlay is built, and every bundled text must use the
            // very same material object as the native text.
            native[0].font.atlasTexture = atlas;
            s.Run("wait 5");
            Assert.Contains("with native font/material: Norse", s.Log);
            Assert.All(s.Overlay.GetComponentsInChildren<TMP_Text>(true), t => Assert.Same(native[0].fontSharedMaterial, t.fontSharedMaterial));
        }

        [Fact]
        public void J4_AFailedBuildIsRetriedFiveSecondsLaterNotSooner()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bundle");
            // Renaming the Level node makes every attempt fail, so each retry adds one failure
            // line.
            File.WriteAllText(path, EmbeddedBundle().Replace("    Level TextMeshProUGUI anchor=0,0.5", "    Rank TextMeshProUGUI anchor=0,0.5"));
            try
            {
                using var s = new Session("[General]\nBundleFileName = " + path + "\n");
                s.Run("wait 1");
                int failures = Count(s.Log, "[BGH] Overlay could not be assembled");
                Assert.True(failures > 0);
                // The first failure comes at some t0 within the first second, so a five-second
                // retry lands between 5 s and 6 s. The count must be unchanged at 4.5 s and
                // exactly one higher at 6 s. A retry sooner than 3.5 s after t0, or later than 6 s
                // in all, breaks this.
                s.Run("wait 3.5");
                Assert.Equal(failures, Count(s.Log, "[BGH] Overlay could not be assembled"));
                s.Run("wait 1.5");
                Assert.Equal(failures + 1, Count(s.Log, "[BGH] Overlay could not be assembled"));
                Assert.Null(s.Overlay);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void J4_BuiltOneOrderAboveTheGameHudShownWithItsRootAndRebuiltForANewHud()
        {
            using var s = new Session();
            s.Run("wait 1");
            Transform first = s.Overlay;
            // World.Build gives the game's GUI canvas sortingOrder 1, so the overlay canvas must
            // be at 2.
            Assert.Equal(Hud.instance.GetComponentInParent<Canvas>().sortingOrder + 1, first.GetComponent<Canvas>().sortingOrder);
            Hud.instance.m_rootObject.SetActive(false);
            s.Run("wait 0.3");
            Assert.False(first.gameObject.activeSelf);
            Hud.instance.m_rootObject.SetActive(true);
            s.Run("wait 0.3");
            Assert.True(first.gameObject.activeSelf);

            // The clone's Awake makes it Hud.instance, and the original's OnDestroy leaves that
            // alone because the instance is no longer the original. The plugin thus sees a new HUD
            // once Destroy takes effect at the end of the frame.
            GameObject oldHud = Hud.instance.gameObject;
            Object.Instantiate(oldHud, oldHud.transform.parent, false);
            Object.Destroy(oldHud);
            s.Run("wait 0.5");
            // Unity's == treats a destroyed object as null, so this confirms the old overlay was
            // torn down.
            Assert.True(first == null);
            Assert.NotNull(s.Overlay);
            Assert.Equal("87 / 120", s.Text("BGH_Resources/Binding/Health/Value"));
        }
    }
}
