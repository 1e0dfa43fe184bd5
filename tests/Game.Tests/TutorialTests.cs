/*
 * Loads the tutorial level through the game's start and presses its next and previous buttons.
 * After each slide it checks which segment's tiles, pieces and page dot are shown, how the tile
 * container moves, and whether the energy panel and clock follow the segment. Each test loads the
 * level afresh with Tutorial() and waits out every slide before pressing again, because a press
 * during a slide is refused. The helpers read the how-to controller's private fields
 * _movementInProgress, _charactersObjects and _bombsObjects by name through Example.World.Get, so
 * renaming those fields breaks these tests.
 */
using System.Collections.Generic;
using Common;
using Example;
using Tutorial;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The tests assume five segments, 0 to 4: previous on segment 0 lands on 4, and next on 4
    /// lands on 0.
    /// </summary>
    public class TutorialTests
    {
        /// <summary>
        /// Path prefix of the how-to-play UI under the canvas; button and dot names are appended to
        /// it.
        /// </summary>
        private const string Ui = "UI/Canvas/HowToPlayUI/";

        [Fact]
        public void NextAndPreviousWrapAndMoveTheDotsOnlyWhenTheSegmentChanges()
        {
            Tutorial();
            PagesDotsCtrl dots = GameObject.Find(Ui + "PageDots").GetComponent<PagesDotsCtrl>();
            AssertSegment(0, dots);

            // Previous from segment 0 wraps to the last segment, 4. The dot index changes at the
            // press rather than when the slide ends, so the check below already sees 4.
            Assert.True(Example.World.Press(Ui + "PreviousButton"));
            // A request during the slide is refused and leaves the dots where they are.
            Assert.True(Example.World.Press(Ui + "NextButton"));
            // Still 4, not 0, because the second press came while the slide was running.
            Assert.Equal(4, dots.ActualPageIndex);
            WaitForSlide();
            AssertSegment(4, dots);

            // Next from the last segment wraps back to 0, and the press after that moves on to 1.
            Assert.True(Example.World.Press(Ui + "NextButton"));
            WaitForSlide();
            AssertSegment(0, dots);
            Assert.True(Example.World.Press(Ui + "NextButton"));
            WaitForSlide();
            AssertSegment(1, dots);
        }

        [Fact]
        public void TheSlideCarriesTheTilesOutAndBackAndShowsOnlyTheSegmentsPieces()
        {
            Tutorial();
            Transform container = GameObject.Find("HowToPlay/TutorialHexagons").transform;
            Vector3 origin = container.position;
            Dictionary<GameObject, Vector3> places = new Dictionary<GameObject, Vector3>();
            foreach (GameObject piece in Pieces())
            {
                places[piece] = piece.transform.position;
            }
            // Only segment 0's piece is active at the start.
            Assert.Equal(new[] { "HowToBomb_0" }, ActivePieceNames());

            Assert.True(Example.World.Press(Ui + "NextButton"));
            List<float> xs = new List<float>();
            List<bool> offScreen = new List<bool>();
            // The lambda runs on each poll, recording the container's x and whether every tile is
            // off screen, so index k of xs and offScreen belong to the same sample; polling stops
            // once the slide flag clears, or fails after the limit of 10.
            Assert.True(Play.Until(() =>
            {
                xs.Add(container.position.x);
                offScreen.Add(TilesOffScreen(container));
                return !Sliding();
            }, 10f));
            // Out to one side until every tile is off screen, over to the other side, and back to the middle.
            int turn = xs.FindIndex(x => x < origin.x);
            // turn is the first sample left of the origin, so the container first moves right;
            // turn must be at least 2 so the two samples before it exist.
            Assert.True(turn > 1);
            // The sample two before the turn still had a tile on screen and the one just before
            // had none, so the jump comes on the first sample after the last tile leaves.
            Assert.False(offScreen[turn - 2]);
            Assert.True(offScreen[turn - 1]);
            // The jump mirrors the container about its middle; the slide back starts from there.
            Assert.InRange(xs[turn], 2f * origin.x - xs[turn - 1], 2f * origin.x - xs[turn - 1] + 1f);
            // With origin.x at 0 and the last sample before the turn at 12, the range check above
            // needs xs[turn] between -12 and -11: the mirrored point plus at most one unit of
            // return. From the turn on, no sample passes the middle, and the slide ends at the
            // origin.
            Assert.True(xs.GetRange(turn, xs.Count - turn).TrueForAll(x => x <= origin.x));
            Assert.Equal(origin, container.position);

            Assert.Equal(new[] { "HowToKnight_1_0" }, ActivePieceNames());
            // Each piece ends at the world position it had before the slide.
            foreach (GameObject piece in Pieces())
            {
                Assert.Equal(places[piece], piece.transform.position);
            }

            Assert.True(Example.World.Press(Ui + "NextButton"));
            WaitForSlide();
            // Segment 2 shows a knight and a bomb; the knight comes first because Pieces() lists
            // characters before bombs.
            Assert.Equal(new[] { "HowToKnight_2_0", "HowToBomb_2" }, ActivePieceNames());
            Assert.True(Example.World.Press(Ui + "NextButton"));
            WaitForSlide();
            Assert.Equal(new[] { "HowToKnight_3_0", "HowToKnight_3_1" }, ActivePieceNames());
            foreach (GameObject piece in Pieces())
            {
                Assert.Equal(places[piece], piece.transform.position);
            }
        }

        [Fact]
        public void ThePiecesSlideWithTheTilesOnBothSidesOfTheJump()
        {
            Tutorial();
            Transform container = GameObject.Find("HowToPlay/TutorialHexagons").transform;
            Dictionary<GameObject, float> offsets = new Dictionary<GameObject, float>();
            foreach (GameObject piece in Pieces())
            {
                // Each piece's x offset from the container, taken at rest; every piece must keep
                // it throughout the slide.
                offsets[piece] = piece.transform.position.x - container.position.x;
            }

            Assert.True(Example.World.Press(Ui + "NextButton"));
            float worst = 0f;
            Assert.True(Play.Until(() =>
            {
                foreach (GameObject piece in Pieces())
                {
                    // worst keeps the largest drift over all samples and pieces, including the
                    // frames around the jump, where a piece left behind would be off by the whole
                    // jump.
                    worst = Mathf.Max(worst, Mathf.Abs(piece.transform.position.x - container.position.x - offsets[piece]));
                }
                return !Sliding();
            }, 10f));
            Assert.True(worst < 0.01f, "a piece " + worst + " off its place on the tiles");
        }

        [Fact]
        public void TheEnergyBarAndTheClockFollowTheSegment()
        {
            GameController controller = Tutorial();
            EnergyPanel panel = GameObject.Find("UI/Canvas/EnergyPanel").GetComponent<EnergyPanel>();
            Timer timer = controller.GetComponent<Timer>();
            // With IsTutorial the panel does not show itself at the game's start; the game's clock runs.
            Assert.True(Config.Instance.IsTutorial);
            Assert.Equal(EnergyPanel.State.HIDE, panel.PanelState);
            Assert.Equal(Timer.State.RUNNING, timer.TimerState);

            Assert.True(Example.World.Press(Ui + "NextButton"));
            WaitForSlide();
            // Segment 1 has no energy bar: the panel stays hidden and the clock is paused.
            Assert.Equal(Timer.State.PAUSED, timer.TimerState);
            Assert.Equal(EnergyPanel.State.HIDE, panel.PanelState);

            // Segment 2 has its energy bar: shown, the clock reset when the segment came in and running.
            Assert.True(Example.World.Press(Ui + "NextButton"));
            float pressed = Time.time;
            WaitForSlide();
            Assert.True(Play.Until(() => panel.PanelState == EnergyPanel.State.SHOW, 1f));
            Assert.Equal(Timer.State.RUNNING, timer.TimerState);
            // The clock reads more than half a second less than the time since the press, so it
            // was reset when the segment came in, not at the press.
            Assert.True(timer.ActualTime < Time.time - pressed - 0.5f, "clock " + timer.ActualTime + " slide " + (Time.time - pressed));
            EngineHost.RunFrames(30);
            float before = timer.ActualTime;
            // After 30 more frames the clock is past 1, so it runs, and this reading is the
            // baseline for the reset check on segment 3.
            Assert.True(before > 1f);

            // Segment 3 too: the clock starts again from zero.
            Assert.True(Example.World.Press(Ui + "NextButton"));
            WaitForSlide();
            Assert.True(timer.ActualTime < before);
            Assert.Equal(Timer.State.RUNNING, timer.TimerState);
            Assert.Equal(EnergyPanel.State.SHOW, panel.PanelState);

            // Segment 4 has none: hidden, paused.
            Assert.True(Example.World.Press(Ui + "NextButton"));
            WaitForSlide();
            Assert.True(Play.Until(() => panel.PanelState == EnergyPanel.State.HIDE, 1f));
            Assert.Equal(Timer.State.PAUSED, timer.TimerState);
            float paused = timer.ActualTime;
            EngineHost.RunFrames(30);
            // Thirty frames later the paused clock has not moved.
            Assert.Equal(paused, timer.ActualTime);
        }

        [Fact]
        public void TheEnergyBarStillFollowsTheSegmentAfterItsObjectWasDisabledAndEnabled()
        {
            Tutorial();
            EnergyPanel panel = GameObject.Find("UI/Canvas/EnergyPanel").GetComponent<EnergyPanel>();
            // Toggling the panel's object off and on before any press runs its disable and enable
            // steps; the segment change must still reach the panel afterwards.
            panel.gameObject.SetActive(false);
            panel.gameObject.SetActive(true);

            // Segment 2 asks for its energy bar.
            Assert.True(Example.World.Press(Ui + "NextButton"));
            WaitForSlide();
            Assert.True(Example.World.Press(Ui + "NextButton"));
            WaitForSlide();
            Assert.True(Play.Until(() => panel.PanelState == EnergyPanel.State.SHOW, 1f));
        }

        // ---- helpers ----------------------------------------------------------------------------------------

        // The tutorial level as the menu loads it, through the game's start (both players human, so nothing moves).
        private static GameController Tutorial()
        {
            // Returns the GameController that Play.Level gives back; the clock test reads its
            // Timer from that object.
            return Play.Level(new[] { false, false }, Example.World.TutorialLevel);
        }

        private static HowToCtrl HowTo()
        {
            return GameObject.Find("HowToPlay").GetComponent<HowToCtrl>();
        }

        private static bool Sliding()
        {
            // Looks up HowToPlay on every call and reads the slide flag from its private field.
            return Example.World.Get<bool>(HowTo(), "_movementInProgress");
        }

        private static void WaitForSlide()
        {
            Assert.True(Play.Until(() => !Sliding(), 10f));
        }

        private static List<GameObject> Pieces()
        {
            // Copies the characters list before appending bombs, so the controller's own list is
            // left unchanged; this order, characters then bombs, is what the name checks rely on.
            List<GameObject> pieces = new List<GameObject>(Example.World.Get<List<GameObject>>(HowTo(), "_charactersObjects"));
            pieces.AddRange(Example.World.Get<List<GameObject>>(HowTo(), "_bombsObjects"));
            return pieces;
        }

        private static string[] ActivePieceNames()
        {
            // Uses activeSelf, so a piece counts as active even if a parent object is inactive.
            return Pieces().FindAll(x => x.activeSelf).ConvertAll(x => x.name).ToArray();
        }

        private static bool TilesOffScreen(Transform container)
        {
            Camera camera = GameController.GameCamera();
            for (int i = 0; i < container.childCount; i++)
            {
                Vector3 screen = camera.WorldToScreenPoint(container.GetChild(i).position);
                // Only screen x is tested: one tile whose position lies within the screen's width,
                // whatever its y, makes the result false, and a container with no children counts
                // as off screen.
                if (screen.x >= 0f && screen.x <= Screen.width)
                {
                    return false;
                }
            }
            return true;
        }

        // The segment's tiles alone are shown, and its dot alone.
        private static void AssertSegment(int segment, PagesDotsCtrl dots)
        {
            Assert.Equal(segment, dots.ActualPageIndex);
            Transform dotsT = dots.transform;
            for (int i = 0; i < dotsT.childCount; i++)
            {
                // Dot i must be active exactly when i is the segment, so exactly one dot shows.
                Assert.True(dotsT.GetChild(i).gameObject.activeSelf == (i == segment), "dot " + i);
            }
            Transform container = GameObject.Find("HowToPlay/TutorialHexagons").transform;
            for (int i = 0; i < container.childCount; i++)
            {
                Transform hex = container.GetChild(i);
                // The trailing underscore keeps segment 1 from matching tiles named Segment_10_
                // and so on; every tile of another segment must be inactive.
                Assert.True(hex.gameObject.activeSelf == hex.name.StartsWith("Segment_" + segment + "_"), hex.name);
            }
        }
    }
}
