/*
 * Checks that pressing the chat log or its scrollbar hands focus back to the chat's input field,
 * that the chat stays open while one of its own objects is selected, and that the cursor stays
 * free while the chat is open. Each test acts on the shared world through Press, which fires a
 * pointer event on a target's EventTrigger. It then steps frames with Engine.RunFrame, because
 * focus and the chat's open state settle only over the frames that follow. The last test sets the
 * EventSystem's private selection guard directly to show that selection is ignored while the guard
 * is set.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace PeakTextChatScrollbar.Tests
{
    public class FocusTests : WorldTest
    {
        /// <summary>
        /// Read on each use, so it always sees the field that world.chat holds at that moment.
        /// </summary>
        private TMP_InputField Field => world.chat.inputField;

        [Fact]
        public void PressOnTheLogOrTheScrollbarRefocusesTheField()
        {
            // Five characters, so the caret and anchor checks expect 5: the press leaves the caret
            // at the end instead of selecting the text, yet onFocusSelectAll is true again by
            // then.
            Field.text = "hello";
            Press(world.ChatLog, up: false);
            // The selection moves during the press itself, while activation takes the two frames
            // after it.
            Assert.Same(Field.gameObject, EventSystem.current.currentSelectedGameObject);
            // The field activates at the end of the press's frame; the chat's next Update follows.
            Engine.RunFrame();
            Engine.RunFrame();
            Assert.Equal((true, 5, 5, true, true), (Field.isFocused, Field.caretPosition, Field.selectionAnchorPosition, Field.onFocusSelectAll, world.chat.isBlockingInput));

            // A pointer down and a pointer up on the scrollbar must each refocus the field, with
            // the scrollbar selected first as a click would leave it.
            foreach (bool up in new[] { false, true })
            {
                EventSystem.current.SetSelectedGameObject(world.Scrollbar.gameObject);
                Press(world.Scrollbar.transform, up);
                Engine.RunFrame();
                Assert.True(Field.isFocused);
            }
            // One more frame after the last press; select-all on focus must be true at that point.
            Engine.RunFrame();
            Assert.True(Field.onFocusSelectAll);
        }

        [Fact]
        public void RefocusOnlyKeepsTheChatOpenWhenFocusedAndDoesNothingWithoutEventSystemOrField()
        {
            // Focuses the field first, so the second press meets a field that is already focused:
            // it must leave the caret at 2 and only set isBlockingInput back to true.
            Press(world.ChatLog, up: false);
            Engine.RunFrame();
            Field.text = "hello";
            Field.caretPosition = 2;
            world.chat.isBlockingInput = false;
            Press(world.ChatLog, up: false);
            Assert.Equal((2, true), (Field.caretPosition, world.chat.isBlockingInput));

            world.chat.isBlockingInput = false;
            // With no EventSystem, and then with no input field, a press must neither reopen the
            // chat nor log a RefocusInput failure.
            Object.DestroyImmediate(world.eventSystem);
            Press(world.ChatLog, up: false);
            // A fresh EventSystem is put back so that only the missing field is at play in the
            // next press.
            world.eventSystem = new GameObject("EventSystem", typeof(EventSystem));
            world.chat.inputField = null;
            Press(world.ChatLog, up: false);
            Assert.False(world.chat.isBlockingInput);
            Assert.DoesNotContain("RefocusInput failed", log.ToString());
        }

        [Fact]
        public void ChatStaysOpenWhileOneOfItsElementsIsSelected()
        {
            world.OpenChat();
            // While the scrollbar is selected, two frames pass and the chat stays open with
            // framesSinceInputBlocked held at 0; selecting the EventSystem's own object, which is
            // outside the chat, closes it within one frame.
            EventSystem.current.SetSelectedGameObject(world.Scrollbar.gameObject);
            Engine.RunFrame();
            Engine.RunFrame();
            Assert.Equal((true, 0), (world.chat.isBlockingInput, world.chat.framesSinceInputBlocked));

            EventSystem.current.SetSelectedGameObject(world.eventSystem);
            Engine.RunFrame();
            Assert.False(world.chat.isBlockingInput);
        }

        [Fact]
        public void CursorStaysFreeWhileTheChatIsOpen()
        {
            world.OpenChat();
            Engine.RunFrame();
            // The game's handler may run after the chat in a frame; it is skipped as well.
            AccessTools.Method(typeof(CursorHandler), "Update").Invoke(world.cursorHandler.GetComponent<CursorHandler>(), null);
            // Unlocked and visible shows that the game's handler did not take the cursor.
            Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));

            // Once the chat closes, a single frame is enough for the cursor to be locked and
            // hidden again.
            world.chat.isBlockingInput = false;
            Engine.RunFrame();
            Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
        }

        [Fact]
        public void SelectionChangesNothingWhileTheGuardIsSet()
        {
            EventSystem events = EventSystem.current;
            // While the private m_SelectionGuard flag is true, a selection must leave
            // currentSelectedGameObject null; once it is cleared, the same call selects the chat
            // log.
            var guard = AccessTools.Field(typeof(EventSystem), "m_SelectionGuard");
            guard.SetValue(events, true);
            events.SetSelectedGameObject(world.ChatLog.gameObject);
            Assert.Null(events.currentSelectedGameObject);

            guard.SetValue(events, false);
            events.SetSelectedGameObject(world.ChatLog.gameObject);
            Assert.Same(world.ChatLog.gameObject, events.currentSelectedGameObject);
        }

        /// <summary>
        /// Calls the EventTrigger's handlers directly with a bare BaseEventData, so no raycast or
        /// pointer position is involved; up picks OnPointerUp, otherwise OnPointerDown.
        /// </summary>
        private static void Press(Transform target, bool up)
        {
            EventTrigger trigger = target.GetComponent<EventTrigger>();
            BaseEventData data = new BaseEventData(EventSystem.current);
            if (up) trigger.OnPointerUp(data);
            else trigger.OnPointerDown(data);
        }
    }
}
