/*
 * Builds a speech balloon the way its scene holds it, then drives it through HostLoop to check how
 * it shows, types and clears a line. BuildBubble loads a scene with a LoadingManager that supplies
 * the prompt icon and a SpeechBubble wired to its sprites and text mesh; Part finds one of those
 * sprites by its child name. One test speaks a plain line and dismisses it with two Confirm
 * presses. The other speaks a line taken from a compiled ink story with input off, and clears it
 * by hand.
 */
using Ink.Runtime;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class DialogueTests : GameTest
    {
        // A story as ink compiles it: knot ENSIGN, stitch ATTACK holding one line.
        const string STORY = "{\"inkVersion\":21,\"root\":[[\"done\",null],\"done\",{\"ENSIGN\":[{\"ATTACK\":[\"^You'll never catch me!\",\"\\n\",\"done\",null]}]}],\"listDefs\":{}}";

        /// <summary>
        /// This is kept so the tests can compare the prompt's sprite with the icon the manager was
        /// given.
        /// </summary>
        static Sprite confirmIcon;

        // The balloon as a scene holds it: bubble, tail and prompt sprites and the text mesh, whose
        // undrawn event calls back OnUndrawn; the persistent LoadingManager gives the prompt's icon.
        static SpeechBubble BuildBubble()
        {
            SpeechBubble speech = null;
            confirmIcon = new Sprite();
            GameKit.LoadScene(() =>
            {
                LoadingManager manager = GameKit.Add<LoadingManager>("LoadingManager");
                GameKit.Set(manager, "buttonIcons", new[] { new LoadingManager.ButtonIcons { confirm = confirmIcon } });
                speech = GameKit.Add<SpeechBubble>("SpeechBubble");
                GameKit.Set(speech, "bubble", GameKit.Add<SpriteRenderer>("Bubble", speech.transform));
                GameKit.Set(speech, "tail", GameKit.Add<SpriteRenderer>("Tail", speech.transform));
                GameKit.Set(speech, "prompt", GameKit.Add<SpriteRenderer>("Prompt", speech.transform));
                SuperTextMesh text = GameKit.Add<SuperTextMesh>("Text", speech.transform);
                text.readDelay = 0.05f;
                text.unreadDelay = 0.02f;
                text.autoWrap = 10f;
                text.onUndrawnEvent = speech.OnUndrawn;
                GameKit.Set(speech, "dialogText", text);
            });
            return speech;
        }

        static SpriteRenderer Part(SpeechBubble speech, string name)
        {
            return speech.transform.Find(name).GetComponent<SpriteRenderer>();
        }

        // G26
        [Fact]
        public void Speak_sizes_the_balloon_types_the_line_and_hides_it_after_Confirm()
        {
            GameKit.Reset();
            SpeechBubble speech = BuildBubble();

            speech.StartCoroutine(speech.Speak("Hello there"));
            // Half a second at 0.05 per character covers about ten of the eleven characters, so
            // the line is still being typed.
            HostLoop.RunSeconds(0.5f);

            Assert.True(speech.speaking);
            Assert.True(speech.textMesh.reading);
            Assert.Equal("Hello there", speech.textMesh.Text);
            Assert.Equal(1f, Part(speech, "Bubble").color.a);
            // 11 characters half a size wide, one line: (5.5 + 1, 1 + 1 + 1) with the buffers.
            Assert.Equal(new Vector2(6.5f, 3f), Part(speech, "Bubble").size);

            // The first Confirm only finishes the typing; the balloon waits for another.
            GameKit.Press("Confirm", 10);
            Assert.False(speech.textMesh.reading);
            Assert.True(speech.typingDoneAndWaiting);
            // Once typing is done and the balloon is waiting, the prompt is fully visible and
            // shows the confirm icon.
            Assert.Equal(1f, Part(speech, "Prompt").color.a);
            Assert.Same(confirmIcon, Part(speech, "Prompt").sprite);

            GameKit.Press("Confirm");
            // Unreading 11 characters at 0.02 each takes 0.22 seconds, so one second leaves the
            // text empty and all three sprites transparent.
            HostLoop.RunSeconds(1f);
            Assert.False(speech.speaking);
            Assert.Equal("", speech.textMesh.Text);
            Assert.Equal(0f, Part(speech, "Bubble").color.a);
            Assert.Equal(0f, Part(speech, "Tail").color.a);
            Assert.Equal(0f, Part(speech, "Prompt").color.a);
        }

        [Fact]
        public void An_ink_line_spoken_without_input_stays_up_until_ClearBalloon()
        {
            GameKit.Reset();
            SpeechBubble speech = BuildBubble();
            Story story = new Story(STORY);

            // As Ensign insults: the stitch's line, left up, typed with no input.
            story.ChoosePathString("ENSIGN.ATTACK");
            // Trim drops the line break that ink puts after the line.
            speech.StartCoroutine(speech.Speak(story.Continue().Trim(), true, true, false, false));
            // The 22 characters take 1.1 seconds at 0.05 each, so three seconds is well past the
            // typing, and the balloon is still up.
            HostLoop.RunSeconds(3f);

            Assert.True(speech.speaking);
            Assert.False(speech.textMesh.reading);
            Assert.Equal("You'll never catch me!", speech.textMesh.Text);
            Assert.Equal(0f, Part(speech, "Prompt").color.a);
            // The stitch holds only one line, so the story has nothing more to continue.
            Assert.False(story.canContinue);

            // No Confirm is waited for here, so ClearBalloon is what takes the balloon down.
            speech.ClearBalloon(false);
            HostLoop.RunSeconds(1f);
            Assert.False(speech.speaking);
            Assert.Equal("", speech.textMesh.Text);
            Assert.Equal(0f, Part(speech, "Bubble").color.a);
        }
    }
}
