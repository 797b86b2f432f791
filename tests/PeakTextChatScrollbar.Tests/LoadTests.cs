/*
 * Checks the plugin's load and unload cycle. On load it binds its config entries, logs each patch
 * it applies and owns a patch on each of four target methods. On unload it removes all of them,
 * and the chat falls back to its unpatched behaviour. The targets array names those methods once,
 * so the same set is checked for ownership both before and after the unload.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using PeakTextChat;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace PeakTextChatScrollbar.Tests
{
    public class LoadTests : WorldTest
    {
        /// <summary>
        /// SetSelectedGameObject is picked by its parameter types because EventSystem has more than
        /// one overload of it.
        /// </summary>
        private static readonly MethodBase[] targets =
        {
            AccessTools.Method(typeof(EventSystem), "SetSelectedGameObject", new[] { typeof(GameObject), typeof(BaseEventData) }),
            AccessTools.Method(typeof(CursorHandler), "Update"),
            AccessTools.Method(typeof(TextChatDisplay), "Update"),
            AccessTools.Method(typeof(TextChatDisplay), "SetupChatGUI"),
        };

        [Fact]
        public void LoadBindsAndPatchesAndUnloadRemovesEveryPatch()
        {
            Plugin plugin = world.manager.GetComponent<Plugin>();
            // Binding an existing section and key returns the entry already there, so the value
            // shows the plugin's 10 and not the 0 default passed here.
            Assert.Equal(10f, plugin.Config.Bind("Shorties", "ScrollMultiplier", 0f, null).Value);
            Assert.Equal(-1f, PeakTextChatPlugin.configMessageFadeDelay.Value);
            foreach (string patch in new[] { "SelectionGuardPatch", "CursorPatch", "ChatUpdatePatch", "ChatSetupPatch" })
            {
                Assert.Contains($"Patched {patch}", log.ToString());
            }
            Assert.Contains("Plugin PeakTextChatScrollbar is loaded!", log.ToString());
            // GetPatchInfo lists the owner ids of every patch on a method, and each target's list
            // must include Plugin.Id.
            Assert.All(targets, target => Assert.Contains(Plugin.Id, Harmony.GetPatchInfo(target).Owners));

            // Pressed in the frame of the unload, the field still gets its select-all on focus back.
            world.ChatLog.GetComponent<EventTrigger>().OnPointerDown(new BaseEventData(EventSystem.current));
            world.Unload();
            Assert.Contains("Plugin PeakTextChatScrollbar is unloaded!", log.ToString());
            Assert.True(world.chat.inputField.onFocusSelectAll);
            // GetPatchInfo returns null once a method has no patches left, hence the empty
            // fallback.
            Assert.All(targets, target => Assert.DoesNotContain(Plugin.Id, Harmony.GetPatchInfo(target)?.Owners ?? Enumerable.Empty<string>()));
            // Unpatched, the chat closes though one of its objects is selected, and the cursor is taken.
            world.OpenChat();
            EventSystem.current.SetSelectedGameObject(world.ChatLog.gameObject);
            Engine.RunFrame();
            Assert.False(world.chat.isBlockingInput);
            Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
        }
    }
}
