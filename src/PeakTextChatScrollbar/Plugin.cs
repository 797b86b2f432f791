using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using PeakTextChat;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PeakTextChatScrollbar
{
    [BepInDependency("com.borealityy.peaktextchat", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin("DalriRo.PeakTextChatScrollbar", "PeakTextChatScrollbar", "1.0.2")]
    public class Plugin : BaseUnityPlugin
    {
        // Mod settings
        private static BepInEx.Configuration.ConfigEntry<float> scrollMult;

        // Mod components
        private static Harmony harmony;

        // UI components
        private static Transform viewport;
        private static Transform chatlog;
        private static RectTransform contentRect;
        private static ScrollRect activeScrollRect;
        private static Scrollbar activeScrollbar;

        // PeakTextChat display instance (tracked so the input can be refocused)
        private static TextChatDisplay chatInstance;

        // The field's select-all on focus from before RefocusInput turned it off; null when none waits
        private static bool? savedOnFocusSelectAll;

        // Cached rounded sprite for UI elements
        private static Sprite roundedSprite;

        // Tracks the chat instance we last set up
        private static TextChatDisplay lastSetup;

        public const string Id = "DalriRo.PeakTextChatScrollbar";

        internal static ManualLogSource Log { get; private set; }

        // ------------------------------------------------ Custom Unity Components
        // Moves anything added directly to the viewport into our scroll content
        public class ViewportSweeper : MonoBehaviour
        {
            /// <summary>
            /// Set only by BuildScrollUI after the content container exists; while it is null the sweeper
            /// does nothing.
            /// </summary>
            public RectTransform targetContent;

            /// <summary>
            /// Anything the chat adds straight to the viewport is moved into the scroll content
            /// each frame, so new messages land at the bottom of the scrollable list.
            /// </summary>
            private void Update()
            {
                if (targetContent == null) return;

                bool swept = false;
                for (int i = 0; i < transform.childCount; i++)
                {
                    Transform child = transform.GetChild(i);
                    if (child != targetContent)
                    {
                        // SetParent removes the child from this transform and shifts the later
                        // children down by one. The i-- re-reads the same index so no child is
                        // skipped.
                        child.SetParent(targetContent, false);
                        child.SetAsLastSibling();
                        swept = true;
                        i--;
                    }
                }

                if (swept)
                {
                    // Rebuilds the layout now so the content height, and with it the scroll range,
                    // already includes the moved messages this frame.
                    UnityEngine.Canvas.ForceUpdateCanvases();
                }
            }
        }

        /// <summary>
        /// Links the scrollbar and the ScrollRect both ways itself, since the ScrollRect is never
        /// given this scrollbar. It also holds the handle at a quarter of the track whatever the
        /// content height.
        /// </summary>
        public class FixedSizeScrollbarHandler : MonoBehaviour
        {
            public Scrollbar scrollbar;
            public ScrollRect scrollRect;

            /// <summary>
            /// Start rather than Awake because BuildScrollUI assigns the fields after AddComponent; Awake
            /// would run inside AddComponent and see them null.
            /// </summary>
            private void Start()
            {
                if (scrollbar != null)
                {
                    scrollbar.onValueChanged.AddListener(OnScrollbarChanged);
                }
            }

            private void OnDestroy()
            {
                if (scrollbar != null)
                {
                    scrollbar.onValueChanged.RemoveListener(OnScrollbarChanged);
                }
            }

            private void OnScrollbarChanged(float v)
            {
                if (scrollRect != null)
                {
                    scrollRect.verticalNormalizedPosition = Mathf.Clamp01(v);
                }
            }

            /// <summary>
            /// The handle size is set again every frame so it stays at 0.25 and matches the
            /// handle's 0.25 anchor in BuildScrollUI.
            /// </summary>
            private void Update()
            {
                if (scrollbar == null || scrollRect == null) return;

                scrollbar.size = 0.25f;
                // SetValueWithoutNotify keeps this per-frame sync from firing OnScrollbarChanged,
                // which would write the position straight back into the ScrollRect.
                scrollbar.SetValueWithoutNotify(Mathf.Clamp01(scrollRect.verticalNormalizedPosition));
            }
        }

        // ------------------------------------------------ Harmony Patches

        /// <summary>
        /// Skips EventSystem.SetSelectedGameObject while the EventSystem's private
        /// m_SelectionGuard flag is set, i.e. while another selection change is
        /// still in progress. Only applied when the field and method exist.
        /// </summary>
        [HarmonyPatch]
        private static class SelectionGuardPatch
        {
            private static readonly FieldInfo guardField =
                AccessTools.Field(typeof(EventSystem), "m_SelectionGuard");

            private static MethodBase TargetMethod() =>
                AccessTools.Method(typeof(EventSystem), "SetSelectedGameObject",
                    new System.Type[] { typeof(GameObject), typeof(BaseEventData) });

            /// <summary>
            /// If this returns false, Harmony skips the whole class, so the prefix never reads a
            /// missing field.
            /// </summary>
            private static bool Prepare() => guardField != null && TargetMethod() != null;

            [HarmonyPrefix]
            private static bool Prefix(EventSystem __instance)
            {
                // Skip while a selection change is already in progress; otherwise allow.
                return !(bool)guardField.GetValue(__instance);
            }
        }

        /// <summary>
        /// The game's CursorHandler.Update takes the cursor back every frame.
        /// Skip it while the text chat window is blocking input.
        /// </summary>
        [HarmonyPatch]
        private static class CursorPatch
        {
            [HarmonyPatch(typeof(CursorHandler), "Update")]
            [HarmonyPrefix]
            private static bool BlockCursorUpdates()
            {
                if (TextChatDisplay.instance != null && TextChatDisplay.instance.isBlockingInput)
                        return false; // skip CursorHandler.Update
                    return true; //otherwise resume cursor update
            }
        }

        /// <summary>
        /// Prefix: while chat is blocking input and the selected UI object belongs to the
        /// chat display, reset framesSinceInputBlocked to -1 so the chat stays open.
        ///
        /// Postfix: once the input field is focused, give it back the select-all on focus that
        /// RefocusInput turned off. While chat is blocking input, keep the cursor unlocked and
        /// visible and scroll the chat log with the mouse wheel.
        /// </summary>
        [HarmonyPatch]
        private static class ChatUpdatePatch
        {
            [HarmonyPatch(typeof(TextChatDisplay), "Update")]
            [HarmonyPrefix]
            private static bool Prefix(TextChatDisplay __instance)
            {
                if (__instance.isBlockingInput)
                {
                    // handle selecting messages
                    if (EventSystem.current != null)
                    {
                        GameObject current = EventSystem.current.currentSelectedGameObject;
                        if (current != null && current.transform.IsChildOf(__instance.transform))
                        {
                            __instance.framesSinceInputBlocked = -1;
                        }
                    }
                }
                return true; // always run original
            }

            [HarmonyPatch(typeof(TextChatDisplay), "Update")]
            [HarmonyPostfix]
            private static void Postfix(TextChatDisplay __instance)
            {
                // The field activates on its next update after RefocusInput; select-all on focus
                // comes back only once it is focused, so that activation selects no text.
                if (__instance.inputField != null && __instance.inputField.isFocused) RestoreOnFocusSelectAll(__instance.inputField);
                if (__instance.isBlockingInput)
                {
                    // handle locking
                    UnityEngine.Cursor.lockState = UnityEngine.CursorLockMode.None;
                    UnityEngine.Cursor.visible   = true;
                    // handle scrolling
                    float scroll = UnityEngine.Input.GetAxis("Mouse ScrollWheel");
                    if (scroll != 0f)
                    {
                        Transform chatlog = __instance.transform.Find("ChatLog");
                        ScrollRect scrollRect = chatlog != null ? chatlog.GetComponent<ScrollRect>() : null;
                        if (scrollRect != null && scrollRect.content != null && scrollRect.viewport != null)
                        {
                            // Worked example: content 3600 and viewport 600 give a scrollable
                            // height of 3000. With the default multiplier of 10 one step is 600
                            // px, so the delta is 0.2 and a wheel value of 0.1 moves the view by
                            // 0.02.
                            float viewportHeight = scrollRect.viewport.rect.height;
                            float contentHeight = scrollRect.content.rect.height;
                            float scrollableHeight = contentHeight - viewportHeight;
                            // Zero or negative means all messages fit. This check also keeps the
                            // division below from running with zero.
                            if (scrollableHeight > 0f)
                            {
                                // pixels to move per scroll step
                                float LINE_HEIGHT = 60f;
                                float pixelsPerScroll = LINE_HEIGHT * scrollMult.Value;
                                // map those px to normalized values 
                                float normalizedDelta = pixelsPerScroll / scrollableHeight;
                                // normalized values where 0 = bottom, 1 = top
                                scrollRect.verticalNormalizedPosition += scroll * normalizedDelta;
                                // The += can go past either end; the clamp keeps the position in
                                // 0..1.
                                scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition);
                            }
                        }
                    }
                }
            }
        }

        [HarmonyPatch]
        private static class ChatSetupPatch
        {
            [HarmonyPatch(typeof(TextChatDisplay), "SetupChatGUI")]
            [HarmonyPostfix]
            private static void onStart(TextChatDisplay __instance)
            {
                Log.LogInfo("SetupChatGUI postfix fired");
                // A repeat call for the instance already built would otherwise stack a second
                // scroll UI.
                if (__instance == lastSetup) return;
                // lastSetup stays unchanged on failure, so Update keeps calling TrySetup every
                // frame until it succeeds.
                if (!TrySetup(__instance)) Log.LogInfo("Chat UI not ready in postfix, will retry from Update()");
            }
        }

        // --------------- overrides
        private void Awake()
        {
            Log = Logger;
            // setup config
            scrollMult = Config.Bind("Shorties", "ScrollMultiplier", 10f, (BepInEx.Configuration.ConfigDescription)null);
            // configure PeakChatText
            PeakTextChat.PeakTextChatPlugin.configMessageFadeDelay.Value = -1f;
            // bootstrap harmony
            harmony = new Harmony(Id);
            PatchSafe(typeof(SelectionGuardPatch));
            PatchSafe(typeof(CursorPatch));
            PatchSafe(typeof(ChatUpdatePatch));
            PatchSafe(typeof(ChatSetupPatch));
            Log.LogInfo($"Plugin {Name} is loaded!");
        }

        // Patch each class separately so one failing patch doesn't stop the others.
        private static void PatchSafe(System.Type t)
        {
            try { harmony.PatchAll(t); Log.LogInfo($"Patched {t.Name}"); }
            catch (System.Exception e) { Log.LogError($"Failed to patch {t.Name}: {e}"); }
        }

        private void Update()
        {
            var inst = TextChatDisplay.instance;
            // Covers an instance that was never set up, or a new one that replaced it.
            if (inst == null || inst == lastSetup) return;
            TrySetup(inst);
        }

        private void OnDestroy()
        {
            // Undo our ScrollRect surgery
            try { Teardown(); }
            catch (System.Exception e) { Log.LogError($"Teardown failed: {e}"); }
            RestoreOnFocusSelectAll(chatInstance != null ? chatInstance.inputField : null);
            // Cleared so a later load sets the UI up again instead of treating the instance as
            // done.
            lastSetup = null;
            harmony?.UnpatchSelf();
            Log.LogInfo($"Plugin {Name} is unloaded!");
        }

        private static bool TrySetup(TextChatDisplay inst)
        {
            try
            {
                Transform cl = inst.transform.Find("ChatLog");
                Transform vp = cl != null ? cl.Find("Viewport") : null;
                if (cl == null || vp == null) return false;
                chatInstance = inst; chatlog = cl; viewport = vp;
                // A ScrollContent already under the viewport means the scroll UI was built before.
                // It is torn down first so BuildScrollUI never nests a second container.
                if (viewport.Find("ScrollContent") != null)
                {
                    Log.LogInfo("Found stale scroll UI, rebuilding");
                    Teardown();
                    chatInstance = inst; chatlog = cl; viewport = vp;
                }
                // Raised to the 5000-message history limit for the chat.
                inst.maxMessages = 5000;
                BuildScrollUI();
                lastSetup = inst;
                Log.LogInfo("Scrollbar UI built");
                return true;
            }
            catch (System.Exception e) { Log.LogError($"Scrollbar setup failed: {e}"); return false; }
        }

        /// <summary>
        /// Called when the user clicks the chat log or our scrollbar.
        /// Gives keyboard focus back to the chat input field and keeps input blocked.
        /// onFocusSelectAll is turned off while selecting and activating the field, and the
        /// caret is moved to the end of the text. The field activates on its next update, so
        /// the chat's Update restores onFocusSelectAll once the field is focused.
        /// </summary>
        private static void RefocusInput()
        {
            try
            {
                var inst = chatInstance;
                if (inst == null || inst.inputField == null || EventSystem.current == null) return;
                TMP_InputField inputField = inst.inputField;

                // Already selected and focused: nothing to restore.
                if (EventSystem.current.currentSelectedGameObject == inputField.gameObject && inputField.isFocused)
                {
                    inst.isBlockingInput = true;
                    return;
                }

                // A second press before the field activates finds it off and keeps the first value.
                savedOnFocusSelectAll = savedOnFocusSelectAll ?? inputField.onFocusSelectAll;
                // With select-all on focus left on, activating the field would highlight the typed
                // text and the next keystroke would replace it.
                inputField.onFocusSelectAll = false;
                EventSystem.current.SetSelectedGameObject(inputField.gameObject);
                inputField.ActivateInputField();
                inputField.caretPosition = inputField.text.Length;
                // Set on both paths so clicking the log or the scrollbar keeps the chat open.
                inst.isBlockingInput = true;
            }
            catch (System.Exception e) { Log.LogError($"RefocusInput failed: {e}"); }
        }

        /// <summary>Gives the field back the select-all on focus that RefocusInput turned off.</summary>
        private static void RestoreOnFocusSelectAll(TMP_InputField inputField)
        {
            if (savedOnFocusSelectAll.HasValue && inputField != null) inputField.onFocusSelectAll = savedOnFocusSelectAll.Value;
            savedOnFocusSelectAll = null;
        }

        private static void Teardown()
        {
            if (chatlog == null || viewport == null) return;
            // Lets Border and Shadow receive raycasts again after BuildScrollUI switched them off.
            SetOverlayRaycasts(true);

            Transform content = viewport.Find("ScrollContent");
            if (content != null)
            {
                VerticalLayoutGroup originalLayout = content.GetComponent<VerticalLayoutGroup>();

                // Move children back to viewport
                while (content.childCount > 0)
                {
                    Transform child = content.GetChild(0);
                    child.SetParent(viewport, false);
                    // Taking child 0 each time and appending it keeps the original message order.
                    child.SetAsLastSibling();
                }

                // Remove sweeper
                ViewportSweeper sweeper = viewport.GetComponent<ViewportSweeper>();
                if (sweeper != null) UnityEngine.Object.DestroyImmediate(sweeper);

                // Restore viewport layout
                VerticalLayoutGroup viewportLayout = viewport.GetComponent<VerticalLayoutGroup>() ?? viewport.gameObject.AddComponent<VerticalLayoutGroup>();
                viewportLayout.childControlWidth = true;
                viewportLayout.childControlHeight = false;
                viewportLayout.childForceExpandWidth = true;
                viewportLayout.childForceExpandHeight = false;
                viewportLayout.childScaleWidth = false;
                viewportLayout.childScaleHeight = false;
                viewportLayout.childAlignment = TextAnchor.LowerCenter;

                if (originalLayout != null)
                {
                    viewportLayout.padding = originalLayout.padding;
                    viewportLayout.spacing = originalLayout.spacing;
                }

                // Destroyed only after the layout settings have been copied from it.
                UnityEngine.Object.DestroyImmediate(content.gameObject);

                // Restore original viewport offsets
                if (viewport is RectTransform vRT)
                {
                    vRT.pivot = new Vector2(0.5f, 0f);
                    vRT.anchorMin = Vector2.zero;
                    vRT.anchorMax = new Vector2(1f, 0f);
                    vRT.offsetMin = Vector2.zero;
                    // Bottom-anchored, full width, pivot at the bottom edge, 5000 units tall.
                    vRT.offsetMax = new Vector2(0f, 5000f);
                }
            }

            // Remove Scrollbar
            Transform vs = chatlog.Find("Scrollbar Vertical");
            if (vs != null) UnityEngine.Object.DestroyImmediate(vs.gameObject);

            // Remove ScrollRect from chatlog
            ScrollRect scrollRect = chatlog.GetComponent<ScrollRect>();
            if (scrollRect != null) UnityEngine.Object.DestroyImmediate(scrollRect);

            // Remove EventTrigger
            EventTrigger blocker = chatlog.GetComponent<EventTrigger>();
            if (blocker != null) UnityEngine.Object.DestroyImmediate(blocker);

            // Remove raycastTarget Image from chatlog
            Image img = chatlog.GetComponent<Image>();
            if (img != null) UnityEngine.Object.DestroyImmediate(img);

            // Release references
            contentRect = null;
            activeScrollRect = null;
            activeScrollbar = null;
        }

        private static Sprite GetRoundedSprite()
        {
            // The texture is built once and shared by the track and the handle.
            if (roundedSprite != null) return roundedSprite;

            int size = 32;
            int radius = 8;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] colors = new Color[size * size];

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Distance past the inner square, which spans 8..24 on a 32 px texture. Pixel
                    // (0,0): |0 - 16 + 0.5| - 8 = 7.5 on each axis, so dist is about 10.6, which
                    // is more than 8, and the pixel is clear.
                    float dx = Mathf.Max(0, Mathf.Abs(x - size / 2f + 0.5f) - (size / 2f - radius));
                    float dy = Mathf.Max(0, Mathf.Abs(y - size / 2f + 0.5f) - (size / 2f - radius));
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    if (dist > radius)
                    {
                        colors[y * size + x] = Color.clear;
                    }
                    else
                    {
                        // Edge pixel x = 0, y = 16: dist is 7.5, so alpha = clamp(8 - 7.5 + 0.5) =
                        // 1. Alpha falls from 1 to 0 across the last unit of the radius, which
                        // smooths the edge.
                        float alpha = Mathf.Clamp01(radius - dist + 0.5f);
                        colors[y * size + x] = new Color(1, 1, 1, alpha);
                    }
                }
            }
            texture.SetPixels(colors);
            texture.Apply();

            // An 8 px border on each side lets sliced images stretch the middle and keep the
            // corners unscaled.
            Vector4 border = new Vector4(radius, radius, radius, radius);
            roundedSprite = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, border);
            return roundedSprite;
        }

        private static void SetOverlayRaycasts(bool enabled)
        {
            if (chatlog == null || chatlog.parent == null) return;
            string[] names = new[] { "Border", "Shadow" };
            foreach (var name in names)
            {
                Transform t = chatlog.parent.Find(name);
                Graphic g = t != null ? t.GetComponent<Graphic>() : null;
                if (g != null) g.raycastTarget = enabled;
            }
        }

        private static void BuildScrollUI()
        {
            // Overlay objects share the chat log's footprint; leaving them raycast-blocking
            // would keep clicks from reaching the chat log and its scrollbar underneath.
            SetOverlayRaycasts(false);

            // Normalize Viewport
            RectTransform vRT = viewport.GetComponent<RectTransform>();
            vRT.anchorMin = Vector2.zero;
            vRT.anchorMax = Vector2.one;
            vRT.offsetMin = Vector2.zero;
            vRT.offsetMax = Vector2.zero;
            // Zero offsets with anchors 0..1 make the viewport fill the chat log exactly.
            vRT.pivot = new Vector2(0f, 0f);

            // Create Content Container
            GameObject sc = new GameObject("ScrollContent", typeof(RectTransform));
            sc.transform.SetParent(viewport, false);
            contentRect = sc.GetComponent<RectTransform>();
            contentRect.anchorMin = new Vector2(0f, 0f);
            contentRect.anchorMax = new Vector2(1f, 0f);
            contentRect.pivot = new Vector2(0f, 0f);
            // Anchored and pivoted at the bottom with zero height, so the content grows upward
            // from the bottom edge as the size fitter adds height.
            contentRect.sizeDelta = new Vector2(0f, 0f);

            // Migrate the parent's layout group
            VerticalLayoutGroup originalLayout = viewport.GetComponent<VerticalLayoutGroup>();
            VerticalLayoutGroup contentLayout = sc.AddComponent<VerticalLayoutGroup>();

            if (originalLayout != null)
            {
                contentLayout.childControlWidth = true;
                contentLayout.childControlHeight = false;
                contentLayout.childForceExpandWidth = true;
                contentLayout.childForceExpandHeight = false;
                contentLayout.padding = originalLayout.padding;
                contentLayout.spacing = originalLayout.spacing;

                // Anchor content flow to the lower left
                contentLayout.childAlignment = TextAnchor.LowerLeft;

                // Destroy is deferred to the end of the frame, so the viewport still has this
                // layout group while the messages are moved below.
                Destroy(originalLayout);
            }

            // Migrate existing messages into contentRect
            for (int i = viewport.childCount - 1; i >= 0; i--)
            {
                Transform msg = null;
                for (int j = 0; j < viewport.childCount; j++)
                {
                    Transform jTransform = viewport.GetChild(j);
                    if (jTransform == contentRect)
                        continue;
                    msg = jTransform;
                    break;
                }
                if (msg == null)
                {
                    break;
                }
                msg.SetParent(contentRect, false);
                // Taking the first remaining child each time and appending it keeps the messages
                // in their original order.
                msg.SetAsLastSibling();
            }

            // Inject Persistent Viewport Sweeper
            ViewportSweeper sweeper = viewport.gameObject.GetComponent<ViewportSweeper>() ?? viewport.gameObject.AddComponent<ViewportSweeper>();
            sweeper.targetContent = contentRect;

            // Add content size scaling
            var fitter = sc.AddComponent<ContentSizeFitter>();
            // The preferred height tracks the messages, so the content height minus the viewport
            // height gives the scroll range used by the wheel code.
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

            // ScrollRect on chatlog (top-level object)
            activeScrollRect = chatlog.gameObject.GetComponent<ScrollRect>() ?? chatlog.gameObject.AddComponent<ScrollRect>();
            activeScrollRect.horizontal = false;
            activeScrollRect.vertical = true;
            // The wheel is handled in ChatUpdatePatch.Postfix. A nonzero sensitivity would let
            // ScrollRect move the content a second time on the same wheel input.
            activeScrollRect.scrollSensitivity = 0f; // Prevent native scroll framework from interfering
            activeScrollRect.viewport = vRT;
            activeScrollRect.content = contentRect;

            // Raycast target so the chat log receives pointer events
            Image mask = chatlog.gameObject.GetComponent<Image>() ?? chatlog.gameObject.AddComponent<Image>();
            // A nearly transparent fill; with raycastTarget set, clicks on empty space in the log
            // still hit the chat log.
            mask.color = new Color(0, 0, 0, 0.01f);
            mask.raycastTarget = true;

            // Click handler
            EventTrigger trigger = chatlog.gameObject.GetComponent<EventTrigger>() ?? chatlog.gameObject.AddComponent<EventTrigger>();
            // Cleared so the trigger never holds more than the one PointerDown entry added below.
            trigger.triggers.Clear();

            // event handlers for when we call RefocusInput
            EventTrigger.Entry pointerDownEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
            pointerDownEntry.callback.AddListener(delegate (BaseEventData data) { RefocusInput(); });
            trigger.triggers.Add(pointerDownEntry);

            // Create native Scrollbar Vertical
            GameObject vsObj = new GameObject("Scrollbar Vertical", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            vsObj.transform.SetParent(chatlog, false);
            RectTransform vsRT = vsObj.GetComponent<RectTransform>();
            vsRT.anchorMin = new Vector2(1f, 0f);
            vsRT.anchorMax = new Vector2(1f, 1f);
            vsRT.pivot = new Vector2(1f, 1f);
            // 8 units wide, the full height of the chat log, pinned to its right edge.
            vsRT.sizeDelta = new Vector2(8f, 0f);

            Sprite sprite = GetRoundedSprite();
            Image vsImage = vsObj.GetComponent<Image>();
            vsImage.sprite = sprite;
            vsImage.type = Image.Type.Sliced;
            vsImage.color = new Color(0f, 0f, 0f, 0.3f);
            vsImage.raycastTarget = true;

            activeScrollbar = vsObj.AddComponent<Scrollbar>();
            activeScrollbar.direction = Scrollbar.Direction.BottomToTop;
            // With navigation off, directional input never moves the selection onto the scrollbar
            // and away from the input field.
            activeScrollbar.navigation = new Navigation { mode = Navigation.Mode.None };
            activeScrollbar.transition = Selectable.Transition.None;

            EventTrigger vsTrigger = vsObj.AddComponent<EventTrigger>();

            EventTrigger.Entry vsClickEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
            vsClickEntry.callback.AddListener(delegate (BaseEventData data) { RefocusInput(); });
            vsTrigger.triggers.Add(vsClickEntry);

            // Dragging the bar can move the selection onto it. Refocusing again on release hands
            // focus back to the input field.
            EventTrigger.Entry vsReleaseEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
            vsReleaseEntry.callback.AddListener(delegate (BaseEventData data) { RefocusInput(); });
            vsTrigger.triggers.Add(vsReleaseEntry);

            // Track area
            GameObject slidingAreaObj = new GameObject("Sliding Area", typeof(RectTransform));
            slidingAreaObj.transform.SetParent(vsObj.transform, false);
            RectTransform slidingAreaRT = slidingAreaObj.GetComponent<RectTransform>();
            slidingAreaRT.anchorMin = Vector2.zero;
            slidingAreaRT.anchorMax = Vector2.one;
            slidingAreaRT.offsetMin = Vector2.zero;
            slidingAreaRT.offsetMax = Vector2.zero;

            // Handle
            GameObject handleObj = new GameObject("Handle", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            handleObj.transform.SetParent(slidingAreaObj.transform, false);
            RectTransform handleRT = handleObj.GetComponent<RectTransform>();
            handleRT.anchorMin = new Vector2(0f, 0f);
            // The handle covers a quarter of the track, the same as the 0.25 size that
            // FixedSizeScrollbarHandler keeps.
            handleRT.anchorMax = new Vector2(1f, 0.25f);
            handleRT.offsetMin = Vector2.zero;
            handleRT.offsetMax = Vector2.zero;

            Image handleImage = handleObj.GetComponent<Image>();
            handleImage.sprite = sprite;
            handleImage.type = Image.Type.Sliced;
            handleImage.color = new Color(0.9f, 0.9f, 0.9f, 0.85f);
            handleImage.raycastTarget = true;
            activeScrollbar.targetGraphic = handleImage;
            activeScrollbar.handleRect = handleRT;
            activeScrollbar.size = 0.25f;

            // Setup FixedSizeScrollbarHandler to lock bar size and manage scroll updates
            FixedSizeScrollbarHandler sbHandler = vsObj.AddComponent<FixedSizeScrollbarHandler>();
            sbHandler.scrollbar = activeScrollbar;
            sbHandler.scrollRect = activeScrollRect;
        }

        public static string Name => "PeakTextChatScrollbar";
        public static string Version => "1.0.2";
    }
}
