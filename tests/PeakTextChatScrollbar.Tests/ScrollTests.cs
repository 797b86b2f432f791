/*
 * Checks the scroll view the plugin builds around the chat's message list: the ScrollRect, content
 * and scrollbar it sets up, the order messages keep when moved into the content, wheel and
 * scrollbar scrolling, and the layout given back on unload. Added messages reach the content only
 * after a frame runs, so most tests step Engine.RunFrame before they check anything. Wheel sets
 * the scroll axis and runs one frame, which lets the plugin read that input during the frame's
 * update.
 */
using PeakTextChat;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace PeakTextChatScrollbar.Tests
{
    public class ScrollTests : WorldTest
    {
        /// <summary>
        /// Looked up on each use; after an unload the ScrollRect is gone and this returns null.
        /// </summary>
        private ScrollRect Scroll => world.ChatLog.GetComponent<ScrollRect>();

        [Fact]
        public void SetupTurnsTheViewportIntoAScrollView()
        {
            Transform content = world.Content;
            VerticalLayoutGroup layout = content.GetComponent<VerticalLayoutGroup>();
            // The content stacks messages lower left with 2 px of padding at top and bottom and 4
            // px of spacing, while the viewport loses its own VerticalLayoutGroup.
            Assert.Equal((TextAnchor.LowerLeft, 2, 2, 4f), (layout.childAlignment, layout.padding.top, layout.padding.bottom, layout.spacing));
            Assert.Null(world.Viewport.GetComponent<VerticalLayoutGroup>());
            Assert.NotNull(world.Viewport.GetComponent<Plugin.ViewportSweeper>());
            Assert.Equal(ContentSizeFitter.FitMode.PreferredSize, content.GetComponent<ContentSizeFitter>().verticalFit);
            // A scroll sensitivity of 0 stops the ScrollRect from moving on the wheel by itself,
            // so wheel movement is governed by ScrollMultiplier, as the wheel test shows.
            Assert.Equal((world.Viewport, content, 0f), (Scroll.viewport, Scroll.content, Scroll.scrollSensitivity));
            Assert.True(world.ChatLog.GetComponent<Image>().raycastTarget);
            Assert.Equal(EventTriggerType.PointerDown, Assert.Single(world.ChatLog.GetComponent<EventTrigger>().triggers).eventID);
            // A handle whose top anchor sits at 0.25 takes a quarter of the bar, which matches the
            // size of 0.25 the scrollbar returns to in the drag test.
            Assert.Equal(0.25f, ((RectTransform)world.Scrollbar.transform.Find("Sliding Area").Find("Handle")).anchorMax.y);
            Assert.NotNull(world.Scrollbar.GetComponent<Plugin.FixedSizeScrollbarHandler>());
            // The rounded sprite: clear corners, an opaque middle and an 8 px border.
            Sprite sprite = world.Scrollbar.GetComponent<Image>().sprite;
            Assert.Equal((0f, 1f, 8f), (sprite.texture.GetPixel(0, 0).a, sprite.texture.GetPixel(16, 16).a, sprite.border.x));
            // Border and Shadow no longer take raycasts while the scroll view is set up; unload
            // turns them back on.
            Assert.All(new[] { "Border", "Shadow" }, name => Assert.False(world.chat.transform.Find(name).GetComponent<Image>().raycastTarget));
            Assert.Equal(5000, world.chat.maxMessages);
        }

        [Fact]
        public void SetupKeepsTheMessagesInOrderAndNeverNests()
        {
            // Adding messages, unloading and then reloading runs a second setup over the same
            // objects, and the messages must come back in their order.
            world.AddMessages(3);
            Engine.RunFrame();
            world.Unload();
            world.LoadPlugins();
            Engine.RunFrame();
            string[] messages = { "Message 1", "Message 2", "Message 3" };
            Assert.Equal(messages, Names(world.Content));

            // A new chat display on the same object finds the scroll UI already there.
            world.chat.gameObject.AddComponent<TextChatDisplay>();
            Engine.RunFrame();
            Assert.Contains("Found stale scroll UI, rebuilding", log.ToString());
            // Rebuilding leaves exactly one ScrollContent under the viewport and one scroll view
            // under the chat log, never one nested inside another.
            Assert.Equal(new[] { "ScrollContent" }, Names(world.Viewport));
            Assert.Equal(messages, Names(world.Content));
            Assert.Equal(new[] { "Viewport", "Scrollbar Vertical" }, Names(world.ChatLog));
        }

        [Fact]
        public void NewMessagesJoinTheEndOfTheContentInTheNextFrame()
        {
            world.AddMessages(3);
            Engine.RunFrame();
            world.AddMessages(2);
            Engine.RunFrame();
            Assert.Equal(new[] { "Message 1", "Message 2", "Message 3", "Message 4", "Message 5" }, Names(world.Content));
            Assert.Equal(new[] { "ScrollContent" }, Names(world.Viewport));
            // Top padding plus five 56 px messages plus four 4 px gaps plus bottom padding: 2 +
            // 280 + 16 + 2 = 300.
            Assert.Equal(2 + 5 * 56 + 4 * 4 + 2, Scroll.content.rect.height);
        }

        [Fact]
        public void WheelMovesTheLogOnlyWhileOpenAndOverflowing()
        {
            world.OpenChat();
            Wheel(0.1f);
            // Three lines of messages do not overflow the viewport, so the wheel has nothing to
            // move.
            Assert.Equal(0f, Scroll.verticalNormalizedPosition);

            world.AddMessages(60);
            Engine.RunFrame();
            // 2 + 60 × 56 + 59 × 4 + 2 = 3600 px of content in a 600 px viewport leaves 3000 px to
            // scroll.
            Assert.Equal((3600f, 600f), (Scroll.content.rect.height, Scroll.viewport.rect.height));
            Wheel(0.1f);
            // Out of 3000 px, 0.02 is 60 px for a 0.1 step at multiplier 10; doubling the
            // multiplier to 20 doubles the next move to 0.04, which lands at 0.06.
            Assert.Equal(0.02f, Scroll.verticalNormalizedPosition, 5);
            // Binding the existing key returns the plugin's live entry, so setting it changes the
            // multiplier at once.
            world.manager.GetComponent<Plugin>().Config.Bind("Shorties", "ScrollMultiplier", 0f, null).Value = 20f;
            Wheel(0.1f);
            Assert.Equal(0.06f, Scroll.verticalNormalizedPosition, 5);
            Wheel(-1f);
            // A large downward step stops at the bottom, 0, and never goes negative.
            Assert.Equal(0f, Scroll.verticalNormalizedPosition);

            // Once the chat is closed, the wheel is ignored.
            world.chat.isBlockingInput = false;
            Wheel(0.1f);
            Assert.Equal(0f, Scroll.verticalNormalizedPosition);
        }

        [Fact]
        public void ScrollbarDragMovesTheLogAndFollowsIt()
        {
            Engine.RunFrame();
            // Setting the scrollbar's value moves the ScrollRect at once, with no frame in
            // between.
            world.Scrollbar.value = 0.7f;
            Assert.Equal(0.7f, Scroll.verticalNormalizedPosition);

            // Moving the log and forcing the size to 1 are both undone in one frame: the scrollbar
            // follows to 0.3 and its size returns to the fixed 0.25.
            Scroll.verticalNormalizedPosition = 0.3f;
            world.Scrollbar.size = 1f;
            Engine.RunFrame();
            Assert.Equal((0.3f, 0.25f), (world.Scrollbar.value, world.Scrollbar.size));
        }

        [Fact]
        public void UnloadGivesTheChatItsOwnLayoutBack()
        {
            world.AddMessages(3);
            Engine.RunFrame();
            world.Unload();
            Assert.Equal(new[] { "Message 1", "Message 2", "Message 3" }, Names(world.Viewport));
            Assert.Equal(new[] { "Viewport" }, Names(world.ChatLog));
            Assert.Null(world.Viewport.GetComponent<Plugin.ViewportSweeper>());
            Assert.Null(world.ChatLog.GetComponent<ScrollRect>());
            Assert.Null(world.ChatLog.GetComponent<EventTrigger>());
            Assert.Null(world.ChatLog.GetComponent<Image>());
            VerticalLayoutGroup layout = world.Viewport.GetComponent<VerticalLayoutGroup>();
            // The viewport gets back a LowerCenter layout and is anchored across the full bottom
            // edge, with its pivot at the bottom middle and a height of 5000 px.
            Assert.Equal((TextAnchor.LowerCenter, 2, 2, 4f), (layout.childAlignment, layout.padding.top, layout.padding.bottom, layout.spacing));
            RectTransform viewport = (RectTransform)world.Viewport;
            Assert.Equal((Vector2.zero, new Vector2(1f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 5000f)),
                (viewport.anchorMin, viewport.anchorMax, viewport.pivot, viewport.sizeDelta));
            Assert.All(new[] { "Border", "Shadow" }, name => Assert.True(world.chat.transform.Find(name).GetComponent<Image>().raycastTarget));
        }

        private static void Wheel(float step)
        {
            // The axis is set before the frame runs so that the plugin reads this step during that
            // frame's update.
            Input.SetAxis("Mouse ScrollWheel", step);
            Engine.RunFrame();
        }
    }
}
