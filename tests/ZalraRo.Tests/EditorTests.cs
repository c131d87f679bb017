/*
 * Drives a scripted game session to check the layout editor. F8 opens it only when no inventory,
 * large map, chat, console, text input or menu holds the screen. Dragging moves a HUD part and the
 * mouse wheel scales it. Closing the editor, by Escape or by opening the inventory, writes the
 * layout to the config file. The first test reads that file back into a second session to show the
 * placement survives a restart.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using ZalraRo.UI;

namespace ZalraRo.Tests
{
    public class EditorTests
    {
        /// <summary>
        /// Reads a float straight from the Layout.BGH_XP config section; the cast fails if the
        /// entry does not hold a float.
        /// </summary>
        private static float Setting(string key) =>
            (float)ZalraRoPlugin.SettingsFile[new BepInEx.Configuration.ConfigDefinition("Layout.BGH_XP", key)].BoxedValue;

        [Fact]
        public void J17_F8OpensTheEditorWhichBlocksInputDragsAPartAndSavesItForTheNextStart()
        {
            string saved;
            using (var s = new Session())
            {
                s.Run("wait 1", "key F8");
                Assert.True(HudLayoutEditor.IsEditing);
                Assert.Contains("button BGH_XP", GUI.drawn);
                // While editing, the cursor is free and visible, player and controller input are
                // released, and the camera skips its update on this frame.
                Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
                Assert.False(s.Player.m_inputTaken);
                Assert.False(s.Player.GetComponent<PlayerController>().m_inputTaken);
                Assert.NotEqual(Time.frameCount, GameCamera.instance.m_lastUpdateFrame);

                // Dragging from (1700, 50) to (1740, 10) is a screen move of 40 and -40. The
                // setting keeps those raw numbers, while the anchored position ends at 16 and -16.
                s.Run("mouse 1700 50", "down", "mouse 1740 10", "up");
                Assert.Equal(new Vector2(16f, -16f), s.Get<RectTransform>("BGH_XP").anchoredPosition);
                Assert.Equal((40f, -40f), (Setting("X"), Setting("Y")));
                s.Run("key Escape", "wait 0.1");
                Assert.False(HudLayoutEditor.IsEditing);
                // After Escape the cursor is locked and hidden again, input is taken back, and the
                // camera updates on the current frame.
                Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
                Assert.True(s.Player.m_inputTaken);
                Assert.Equal(Time.frameCount, GameCamera.instance.m_lastUpdateFrame);
                // The text is read before the session is disposed, so the second session starts
                // from exactly this saved layout.
                saved = File.ReadAllText(s.ConfigPath);
            }
            using (var s = new Session(saved))
            {
                s.Run("wait 1");
                Assert.Equal(new Vector2(16f, -16f), s.Get<RectTransform>("BGH_XP").anchoredPosition);
            }
        }

        [Fact]
        public void F8DoesNothingWhileSomethingElseHasTheScreenAndOpeningTheInventoryClosesAndSaves()
        {
            using var s = new Session();
            s.Run("wait 1");
            // Applies one blocker, checks that F8 is ignored while it holds, then releases it so
            // the next case starts from a free screen.
            void Blocked(Action block, Action free)
            {
                block();
                s.Run("key F8");
                Assert.False(HudLayoutEditor.IsEditing);
                free();
            }
            Blocked(() => s.Run("inventory open"), () => s.Run("inventory close"));
            Blocked(() => s.Run("map large"), () => s.Run("map small"));
            Blocked(() => Chat.instance.m_focused = true, () => Chat.instance.m_focused = false);
            Blocked(() => Console.s_visible = true, () => Console.s_visible = false);
            Blocked(() => TextInput.s_visible = true, () => TextInput.s_visible = false);
            Blocked(() => Menu.s_visible = true, () => Menu.s_visible = false);

            s.Run("key F8", "key UpArrow");
            Assert.True(HudLayoutEditor.IsEditing);
            // Opening the inventory while editing closes the editor and writes the config file.
            s.Run("inventory open", "wait 0.1");
            Assert.False(HudLayoutEditor.IsEditing);
            Assert.True(File.Exists(s.ConfigPath));
            // After death, F8 is still ignored even with no blocker applied.
            s.Run("inventory close", "die");
            Blocked(() => { }, () => { });
        }

        [Fact]
        public void PlacementIsClampedToTenThousandUnitsAndAScaleOfAQuarterToThree()
        {
            using var s = new Session();
            // The drag goes from (1700, 50) to (30000, -30000), a move of 28300 and -30050, which
            // the editor cuts to 10000 and -10000.
            s.Run("wait 1", "key F8", "mouse 1700 50", "down", "mouse 30000 -30000", "up");
            Assert.Equal((10000f, -10000f), (Setting("X"), Setting("Y")));
            // A wheel step far beyond the range pins the scale at 3, and the opposite step pins it
            // at 0.25.
            s.Run("wheel 100");
            Assert.Equal(3f, Setting("Scale"));
            s.Run("wheel -100");
            Assert.Equal(0.25f, Setting("Scale"));
        }
    }
}
