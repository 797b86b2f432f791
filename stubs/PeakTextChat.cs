// Stand-in for the PeakTextChat mod, the text chat this plug-in extends: its plug-in's fade-delay
// setting and a chat display that builds the objects the plug-in looks for and opens and closes
// as the chat does. Messages are added by the program that plays the game's part.
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeakTextChat
{
    [BepInPlugin("com.borealityy.peaktextchat", "PeakTextChat", "1.0.0")]
    public class PeakTextChatPlugin : BaseUnityPlugin
    {
        public static ConfigEntry<float> configMessageFadeDelay;

        private void Awake()
        {
            configMessageFadeDelay = Config.Bind("Display", "MessageFadeDelay", 20f, new ConfigDescription("Seconds before a message fades."));
        }
    }

    public class TextChatDisplay : MonoBehaviour
    {
        public static TextChatDisplay instance;

        public bool isBlockingInput;
        public int framesSinceInputBlocked;
        public TMP_InputField inputField;
        public int maxMessages = 50;

        private void Awake() => instance = this;

        private void Start() => SetupChatGUI();

        /// <summary>
        /// ChatLog (fixed size) holding Viewport (bottom-anchored, full width, 5000 tall, a lower
        /// centre layout group), Border and Shadow beside it, and the input field.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetupChatGUI()
        {
            RectTransform log = (RectTransform)new GameObject("ChatLog", typeof(RectTransform)).transform;
            log.SetParent(transform, false);
            log.sizeDelta = new Vector2(400f, 600f);

            RectTransform viewport = (RectTransform)new GameObject("Viewport", typeof(RectTransform)).transform;
            viewport.SetParent(log, false);
            viewport.anchorMin = Vector2.zero;
            viewport.anchorMax = new Vector2(1f, 0f);
            viewport.pivot = new Vector2(0.5f, 0f);
            viewport.sizeDelta = new Vector2(0f, 5000f);
            VerticalLayoutGroup layout = viewport.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.childAlignment = TextAnchor.LowerCenter;
            layout.padding = new RectOffset { left = 8, right = 8, top = 2, bottom = 2 };
            layout.spacing = 4f;

            new GameObject("Border", typeof(RectTransform), typeof(Image)).transform.SetParent(transform, false);
            new GameObject("Shadow", typeof(RectTransform), typeof(Image)).transform.SetParent(transform, false);

            GameObject input = new GameObject("InputField", typeof(RectTransform), typeof(TMP_InputField));
            input.transform.SetParent(transform, false);
            inputField = input.GetComponent<TMP_InputField>();
        }

        /// <summary>While open, counts the frames and closes once past the first unless the field is focused.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update()
        {
            if (!isBlockingInput) return;
            framesSinceInputBlocked++;
            if (framesSinceInputBlocked > 0 && !inputField.isFocused) isBlockingInput = false;
        }
    }
}
