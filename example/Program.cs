// The start. No host loads the plug-in here, so this program plays the mod loader's part (the chat
// mod, then the plug-in, and the unload) and the game's (the event system, the cursor handler, the
// chat, its messages, the player's keys, wheel, drag and clicks, and the frames).
using System.Linq;
using PeakTextChat;
using PeakTextChatScrollbar;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>What the loader and the game set up for the plug-in.</summary>
    public class World
    {
        public GameObject eventSystem;
        public GameObject cursorHandler;
        public GameObject manager;
        public TextChatDisplay chat;
        private int messages;

        public Transform ChatLog => chat.transform.Find("ChatLog");
        public Transform Viewport => ChatLog.Find("Viewport");
        public Transform Content => Viewport.Find("ScrollContent");
        public Scrollbar Scrollbar => ChatLog.Find("Scrollbar Vertical")?.GetComponent<Scrollbar>();

        /// <summary>
        /// The chat mod and then the plug-in on one manager object, as the loader orders a hard
        /// dependency; then the chat, which builds its GUI in the first frame.
        /// </summary>
        public static World Load()
        {
            World world = new World
            {
                eventSystem = new GameObject("EventSystem", typeof(EventSystem)),
                cursorHandler = new GameObject("CursorHandler", typeof(CursorHandler)),
            };
            world.LoadPlugins();
            world.chat = new GameObject("TextChat", typeof(TextChatDisplay)).GetComponent<TextChatDisplay>();
            Engine.RunFrame();
            return world;
        }

        public void LoadPlugins()
        {
            manager = new GameObject("BepInEx_Manager");
            manager.AddComponent<PeakTextChatPlugin>();
            manager.AddComponent<Plugin>();
        }

        /// <summary>The loader destroys its manager object; the engine does so at the end of the frame.</summary>
        public void Unload()
        {
            Object.Destroy(manager);
            Engine.RunFrame();
        }

        /// <summary>Messages of a fixed height, added straight to the Viewport as the chat adds them.</summary>
        public void AddMessages(int count)
        {
            for (int i = 0; i < count; i++)
            {
                GameObject message = new GameObject($"Message {++messages}", typeof(RectTransform));
                ((RectTransform)message.transform).sizeDelta = new Vector2(0f, 56f);
                message.transform.SetParent(Viewport, false);
            }
        }

        /// <summary>The player's key opens the chat: input blocked, the field selected and focused.</summary>
        public void OpenChat()
        {
            chat.isBlockingInput = true;
            chat.framesSinceInputBlocked = 0;
            EventSystem.current.SetSelectedGameObject(chat.inputField.gameObject);
            chat.inputField.ActivateInputField();
        }
    }

    public static class Program
    {
        public static void Main()
        {
            Step("Load");
            World world = World.Load();
            Plugin plugin = world.manager.GetComponent<Plugin>();
            Print($"Shorties/ScrollMultiplier = {plugin.Config.Bind("Shorties", "ScrollMultiplier", 0f, null).Value}, " +
                $"fade delay = {PeakTextChatPlugin.configMessageFadeDelay.Value}, maxMessages = {world.chat.maxMessages}");
            Print($"ChatLog holds {Names(world.ChatLog)}; Viewport holds {Names(world.Viewport)}");

            Step("Three messages and a frame");
            world.AddMessages(3);
            Engine.RunFrame();
            PrintScroll(world);

            Step("One more message added to Viewport, then a frame");
            world.AddMessages(1);
            Print($"Viewport holds {Names(world.Viewport)}");
            Engine.RunFrame();
            PrintScroll(world);

            Step("56 more messages and a frame");
            world.AddMessages(56);
            Engine.RunFrame();
            PrintScroll(world);

            Step("Chat opened, a wheel step of 0.1 and a frame");
            world.OpenChat();
            Input.SetAxis("Mouse ScrollWheel", 0.1f);
            Engine.RunFrame();
            PrintScroll(world);

            PrintChat(world);

            Step("Scrollbar dragged to 0.5, then a frame");
            world.Scrollbar.value = 0.5f;
            Engine.RunFrame();
            PrintScroll(world);

            Step("Text typed, the selection lost, then a press on the chat log and two frames");
            TMP_InputField field = world.chat.inputField;
            field.text = "hello";
            EventSystem.current.SetSelectedGameObject(null);
            world.ChatLog.GetComponent<EventTrigger>().OnPointerDown(new BaseEventData(EventSystem.current));
            Engine.RunFrame();
            Engine.RunFrame();
            Print($"selection {EventSystem.current.currentSelectedGameObject.name}, focused {field.isFocused}, " +
                $"caret {field.caretPosition}, selected from {field.selectionAnchorPosition}, select-all on focus {field.onFocusSelectAll}");

            Step("The scrollbar selected, then a frame");
            EventSystem.current.SetSelectedGameObject(world.Scrollbar.gameObject);
            Engine.RunFrame();
            PrintChat(world);

            Step("Unload");
            world.Unload();
            Print($"ChatLog holds {Names(world.ChatLog)}");
            Print($"Viewport holds {world.Viewport.childCount} messages: {Names(world.Viewport)}");

            Step("A frame with the chat open, all patches gone");
            Engine.RunFrame();
            PrintChat(world);
        }

        private static void PrintChat(World world) =>
            Print($"chat open {world.chat.isBlockingInput}, cursor {Cursor.lockState}, visible {Cursor.visible}");

        private static void PrintScroll(World world)
        {
            ScrollRect scroll = world.ChatLog.GetComponent<ScrollRect>();
            Print($"ScrollContent holds {world.Content.childCount} messages: {Names(world.Content)}");
            Print($"content height {scroll.content.rect.height}, viewport height {scroll.viewport.rect.height}, " +
                $"log position {scroll.verticalNormalizedPosition}, scrollbar size {world.Scrollbar.size} value {world.Scrollbar.value}");
        }

        private static string Names(Transform parent)
        {
            string[] names = Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i).gameObject.name).ToArray();
            return names.Length > 6 ? $"{string.Join(", ", names.Take(3))} ... {string.Join(", ", names.Skip(names.Length - 2))}" : string.Join(", ", names);
        }

        private static void Step(string name) => System.Console.WriteLine($"--- {name}");

        private static void Print(string line) => System.Console.WriteLine($"    {line}");
    }
}
