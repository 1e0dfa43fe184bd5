// The animator controllers of the scenes and prefabs: states, clip lengths, animation events and the keyed
// values the game's scripts poll (notification bone scales, level info scale, state names).
using UnityEngine;

namespace Example
{
    public static class Animations
    {
        public static RuntimeAnimatorController Character;
        public static RuntimeAnimatorController ResultModel;
        public static RuntimeAnimatorController Detonator;
        public static RuntimeAnimatorController Castle;
        public static RuntimeAnimatorController Bridge;
        public static RuntimeAnimatorController Camera;
        public static RuntimeAnimatorController Clouds;
        public static RuntimeAnimatorController NextPlayer;
        public static RuntimeAnimatorController Starter;
        public static RuntimeAnimatorController Panel;
        public static RuntimeAnimatorController LockChain;
        public static RuntimeAnimatorController Dialog;
        public static RuntimeAnimatorController Customization;
        public static RuntimeAnimatorController Effect;
        public static RuntimeAnimatorController EffectCheckpoint;
        public static RuntimeAnimatorController EffectIdle;
        public static RuntimeAnimatorController Freeze;
        public static RuntimeAnimatorController LevelInfo;
        public static RuntimeAnimatorController Bomb;

        public const string Notification = "notification";
        /// <summary>
        /// The same bone addressed from the result model's root. Notify takes the path as given, so
        /// the result model needs the full chain while the character clips use the short name.
        /// </summary>
        public const string ResultNotification = "Root/HIPS/spine/chest/neck/head/notification";

        /// <summary>
        /// Six move directions. Each is expanded into five character clips, giving thirty states,
        /// for example ForwardLeft, ForwardLeftWithBomb, TakeBombForwardLeft,
        /// TakeBombForwardLeftWithBomb and AttackForwardLeft.
        /// </summary>
        private static readonly string[] Moves = { "ForwardNormal", "ForwardRight", "ForwardLeft", "BackwardNormal", "BackwardRight", "BackwardLeft" };
        /// <summary>
        /// Five turns, with no TurnForwardNormal among them. Each one also gets a WithBomb twin,
        /// making ten states.
        /// </summary>
        private static readonly string[] Turns = { "TurnForwardRight", "TurnForwardLeft", "TurnBackwardNormal", "TurnBackwardRight", "TurnBackwardLeft" };

        /// <summary>
        /// Builds every controller and stores each in its own static field; until this runs, all
        /// the fields above are null. Each of the four steps assigns only its own fields and reads
        /// none of the others, so their order does not matter.
        /// </summary>
        public static void Create()
        {
            CreateCharacter();
            CreateProps();
            CreateUi();
            CreateEffects();
        }

        // A clip that raises a notification bone to 2 in its middle and lowers it again before its end.
        private static AnimState Notify(AnimState state, string path, float from, float to, float peak = 2f)
        {
            Vector3 one = Vector3.one;
            Vector3 up = new Vector3(peak, peak, peak);
            // Four scale keys: one at 0, peak at from, peak at to, and one 0.1 after to. For the
            // TakeBomb clips (0.2, 0.3, length 0.5) the keys fall at 0, 0.2, 0.3 and 0.4. For
            // Attack (0.3, 0.45, length 0.7) the last key is at 0.55. Callers must keep to + 0.1
            // within the clip's length so that the bone is back to one before the clip ends.
            return state.Scale(path, 0f, one).Scale(path, from, up).Scale(path, to, up).Scale(path, to + 0.1f, one);
        }

        private static void CreateCharacter()
        {
            RuntimeAnimatorController c = new RuntimeAnimatorController("Character");
            c.AddState("KnightIdle");
            c.AddState("IdleWithBomb");
            // Every clip ends in the idle that matches the HasBomb parameter.
            System.Func<string, float, AnimState> back = (name, length) =>
                c.AddState(name, length, "KnightIdle").NextIf("HasBomb", true, "IdleWithBomb");
            // Zero length, so it leads straight on to the right idle; the CancelSayHello and
            // CancelRandomizedIdle triggers use it for that.
            back("ToIdle", 0f);
            foreach (string move in Moves)
            {
                back(move, 0.4f);
                back(move + "WithBomb", 0.4f);
                // Both the plain and the WithBomb take-bomb variants flash the notification bone
                // at the same times, 0.2 to 0.3.
                Notify(back("TakeBomb" + move, 0.5f), Notification, 0.2f, 0.3f);
                Notify(back("TakeBomb" + move + "WithBomb", 0.5f), Notification, 0.2f, 0.3f);
                Notify(back("Attack" + move, 0.7f), Notification, 0.3f, 0.45f);
            }
            // The directionless TakeBomb, outside the loop, uses the same 0.5 s clip and
            // notification timing as the directional ones.
            Notify(back("TakeBomb", 0.5f), Notification, 0.2f, 0.3f);
            foreach (string turn in Turns)
            {
                back(turn, 0.3f);
                back(turn + "WithBomb", 0.3f);
            }
            back("Defence_0", 0.4f);
            back("Defence_0WithBomb", 0.4f);
            back("NoNo", 0.5f);
            back("NoNoWithBomb", 0.5f);
            back("JumpToGame", 0.45f);
            back("StartingVoteWin", 1.2f);
            back("StartingVoteLose", 1.2f);
            back("SayHello_0", 1.0f);
            back("PutBombToCatapult", 0.8f);
            back("HammerAbility", 1.2f);
            back("blend_idle_sit_idle", 0.3f);
            // The bound is inclusive, so there are five generic idles, IdleGeneric_0 to
            // IdleGeneric_4, each lasting 1.5 s.
            for (int i = 0; i <= 4; i++)
            {
                back("IdleGeneric_" + i, 1.5f);
            }
            // RunFromCastle does not go back to idle. It waits in WaitForDirection, which has no
            // following state, until one of the three RunFromCastle triggers below picks a jump
            // clip. Only that jump returns to idle.
            c.AddState("RunFromCastle", 0.5f, "WaitForDirection");
            c.AddState("WaitForDirection");
            back("RunFromCastleJumpLeft", 0.6f);
            back("RunFromCastleJumpCenter", 0.6f);
            back("RunFromCastleJumpRight", 0.6f);
            c.AddTrigger("SayHello", "SayHello_0")
                .AddTrigger("CancelSayHello", "ToIdle")
                .AddTrigger("CancelRandomizedIdle", "ToIdle")
                .AddTrigger("SitToIdle", "blend_idle_sit_idle")
                .AddTrigger("RemoveBomb", "KnightIdle")
                .AddTrigger("FromNormalIdleToBombIdle", "IdleWithBomb")
                .AddTrigger("RunFromCastleLeft", "RunFromCastleJumpLeft")
                .AddTrigger("RunFromCastleCenter", "RunFromCastleJumpCenter")
                .AddTrigger("RunFromCastleRight", "RunFromCastleJumpRight");
            // The controller opens in the plain idle. The IdleWithBomb branch is only reached
            // through NextIf after a clip, or through the FromNormalIdleToBombIdle trigger.
            c.DefaultState = "KnightIdle";
            Character = c;

            RuntimeAnimatorController r = new RuntimeAnimatorController("ResultCharacter");
            r.AddState("Idle");
            // AddCoins lasts 1.5 s, and its notification keys fall at 0, 0.6, 0.9 and 1.0, so the
            // bone is back to normal half a second before the clip returns to Idle.
            Notify(r.AddState("AddCoins", 1.5f, "Idle"), ResultNotification, 0.6f, 0.9f);
            r.AddState("Lose", 1.0f, "Idle");
            // ForcedEnd has zero length, so it returns to Idle at once.
            r.AddState("ForcedEnd", 0f, "Idle");
            ResultModel = r;
        }

        private static void CreateProps()
        {
            RuntimeAnimatorController d = new RuntimeAnimatorController("Detonator");
            d.AddState("Idle");
            // A lower peak of 1.5: the keys are 1 at 0, 1.5 at 0.3 and 0.5, and 1 again at 0.6,
            // within the 1.0 s clip.
            Notify(d.AddState("Fire", 1.0f, "Idle"), Notification, 0.3f, 0.5f, 1.5f);
            Detonator = d;

            RuntimeAnimatorController castle = new RuntimeAnimatorController("Castle");
            castle.AddState("Idle");
            // Four shot clips, shot_0 to shot_3, each returning to Idle after 0.5 s.
            for (int i = 0; i < 4; i++)
            {
                castle.AddState("shot_" + i, 0.5f, "Idle");
            }
            Castle = castle;

            RuntimeAnimatorController bridge = new RuntimeAnimatorController("CastleBridge");
            bridge.AddState("Closed");
            bridge.AddState("Opening", 0.6f, "Opened");
            bridge.AddState("Opened");
            bridge.AddState("Closing", 0.6f, "Closed");
            // ForcedOpen goes straight to Opened, skipping the 0.6 s Opening clip. Open and Close
            // always play their clips.
            bridge.AddTrigger("Open", "Opening").AddTrigger("Close", "Closing").AddTrigger("ForcedOpen", "Opened");
            Bridge = bridge;

            RuntimeAnimatorController cam = new RuntimeAnimatorController("Camera");
            cam.AddState("Start");
            cam.AddState("ToIdle", 1.0f, "Idle");
            cam.AddState("Idle");
            for (int i = 0; i < 4; i++)
            {
                cam.AddState("Attack_" + i, 1.2f, "Idle");
                cam.AddState("GoToCatapult_" + i, 1.0f, "Idle");
            }
            // Start has no following state, so the camera stays there until StartToIdle plays the
            // 1.0 s ToIdle clip.
            cam.AddTrigger("StartToIdle", "ToIdle").AddTrigger("IdleToStart", "Start");
            Camera = cam;

            RuntimeAnimatorController bomb = new RuntimeAnimatorController("Bomb");
            bomb.AddState("Idle");
            // The bomb cycles Idle, AddToHand (0.3 s), InHand, RemoveFromHand (0.3 s) and back to
            // Idle. InHand stays until another state is chosen.
            bomb.AddState("AddToHand", 0.3f, "InHand");
            bomb.AddState("InHand");
            bomb.AddState("RemoveFromHand", 0.3f, "Idle");
            bomb.AddState("JumpingHint", 1.0f, "Idle");
            Bomb = bomb;

            RuntimeAnimatorController info = new RuntimeAnimatorController("LevelInfo");
            // The empty path keys the object's own scale. It holds at one from 0 to 1.5 s and
            // reaches zero at 2.0 s, the clip's end. No following state is given, so it stays
            // shrunk.
            info.AddState("Show", 2.0f).Scale("", 0f, Vector3.one).Scale("", 1.5f, Vector3.one).Scale("", 2.0f, Vector3.zero);
            LevelInfo = info;
        }

        private static void CreateUi()
        {
            RuntimeAnimatorController clouds = new RuntimeAnimatorController("Clouds");
            clouds.AddState("Shown");
            // The events at 0 and at the clip's end carry the same argument as the trigger that
            // starts the clip, "hide" here and "show" below, so the handlers can tell the two
            // directions apart.
            clouds.AddState("Hiding", 0.8f, "Hidden").Event(0f, "OnAnimationStart", "hide").Event(0.8f, "OnAnimationEnd", "hide");
            clouds.AddState("Hidden");
            clouds.AddState("Showing", 0.8f, "Shown").Event(0f, "OnAnimationStart", "show").Event(0.8f, "OnAnimationEnd", "show");
            clouds.AddTrigger("hide", "Hiding").AddTrigger("show", "Showing");
            Clouds = clouds;

            RuntimeAnimatorController next = new RuntimeAnimatorController("NextPlayer");
            next.AddState("Idle");
            next.AddState("Show", 1.5f, "Idle").Event(0.1f, "AnimationGoingIn").Event(1.2f, "AnimationGoingOut")
                .Event(1.5f, "Deactivate", "Bg");
            NextPlayer = next;

            // The starting-player draw: it swings until the tap, then the hand stops at the winner, particles fly to
            // the winner's character, the lid closes and the clip ends in End.
            RuntimeAnimatorController starter = new RuntimeAnimatorController("Starter");
            starter.AddState("Idle");
            starter.AddState("Show", 0.5f, "Idle");
            // One state per player count (2 to 4) and winner index, giving 2 + 3 + 4 = 9 states.
            // For example, three players with player 1 winning gives Start_3players_1.
            for (int players = 2; players <= 4; players++)
            {
                for (int winner = 0; winner < players; winner++)
                {
                    starter.AddState("Start_" + players + "players_" + winner, 1.5f, "EndAnimation")
                        .Event(0.2f, "SwingEvent").Event(0.5f, "SwingEvent").Event(0.8f, "SwingEvent").Event(1.0f, "StartParticles");
                }
            }
            // The draw runs as a chain: a 1.5 s Start_ clip, EndAnimation (1.0 s, LidClick at 0.1
            // s), then ClosingLid (1.0 s), then End. That is 3.5 s after the draw starts, and End
            // has no following state.
            starter.AddState("EndAnimation", 1.0f, "ClosingLid").Event(0.1f, "LidClick");
            starter.AddState("ClosingLid", 1.0f, "End");
            starter.AddState("End");
            Starter = starter;

            RuntimeAnimatorController panel = new RuntimeAnimatorController("Panel");
            panel.AddState("Idle");
            // Show settles in Shown, while Hide, Start and Stop all return to Idle. Shown stays
            // until Hide is chosen.
            panel.AddState("Show", 0.3f, "Shown");
            panel.AddState("Shown");
            panel.AddState("Hide", 0.3f, "Idle");
            panel.AddState("Start", 0.5f, "Idle");
            panel.AddState("Stop", 0.1f, "Idle");
            Panel = panel;

            // A message panel or notice: its hide clip ends with HideAnimationFinished.
            RuntimeAnimatorController dialog = new RuntimeAnimatorController("Dialog");
            dialog.AddState("Idle");
            dialog.AddState("Show", 0.3f, "Shown");
            dialog.AddState("Shown");
            // The event time equals the clip's 0.3 s length, so it fires as the clip finishes.
            dialog.AddState("Hide", 0.3f, "Idle").Event(0.3f, "HideAnimationFinished");
            Dialog = dialog;

            RuntimeAnimatorController customization = new RuntimeAnimatorController("Customization");
            customization.AddState("Idle");
            // Both feedback clips last 1.0 s and return to Idle.
            customization.AddState("NeedCoins", 1.0f, "Idle");
            customization.AddState("PurchasedForCoins", 1.0f, "Idle");
            Customization = customization;

            RuntimeAnimatorController chain = new RuntimeAnimatorController("LockChain");
            chain.AddState("Locked");
            // Unlock ends in End, which has no following state, so an unlocked chain stays
            // unlocked.
            chain.AddState("Unlock", 1.0f, "End");
            chain.AddState("End");
            LockChain = chain;
        }

        private static void CreateEffects()
        {
            // A one-shot effect: the clip ends with OnEffectEnd (or OnStopEnd after Stop).
            RuntimeAnimatorController effect = new RuntimeAnimatorController("Effect");
            effect.AddState("Idle");
            // Each clip's event sits at its own length (0.5 and 0.1 s), so the end message comes
            // as the clip finishes.
            effect.AddState("Start", 0.5f, "Idle").Event(0.5f, "OnEffectEnd");
            effect.AddState("Stop", 0.1f, "Idle").Event(0.1f, "OnStopEnd");
            Effect = effect;

            RuntimeAnimatorController checkpoint = new RuntimeAnimatorController("EffectCheckpoint");
            checkpoint.AddState("Idle");
            // A mid-clip event at 0.4 s with the argument checkpoint, then OnEffectEnd at the end
            // of the 1.0 s clip.
            checkpoint.AddState("Start", 1.0f, "Idle").Event(0.4f, "OnAnimationEvent", "checkpoint").Event(1.0f, "OnEffectEnd");
            EffectCheckpoint = checkpoint;

            // A lasting effect (hints, aiming): it stays until the game removes it.
            RuntimeAnimatorController idle = new RuntimeAnimatorController("EffectIdle");
            idle.AddState("Idle");
            // Start and DelayedStart are both 0.3 s clips leading into Loop. Loop has no following
            // state.
            idle.AddState("Start", 0.3f, "Loop");
            idle.AddState("DelayedStart", 0.3f, "Loop");
            idle.AddState("Loop");
            EffectIdle = idle;

            RuntimeAnimatorController freeze = new RuntimeAnimatorController("Freeze");
            AnimState grow = freeze.AddState("Start", 0.6f, "Frozen");
            AnimState melt = freeze.AddState("Defrost", 0.6f, "End");
            for (int i = 0; i < 3; i++)
            {
                string edge = "Visual/Ice/Edge_" + i;
                // Edge i reaches full size at 0.2 × (i + 1), that is 0.2, 0.4 and 0.6 s. The last
                // edge finishes exactly at the 0.6 s clip length.
                grow.Scale(edge, 0f, Vector3.zero).Scale(edge, 0.2f * (i + 1), Vector3.one);
                // Defrost mirrors the growth: edge 0 is gone at 0.2 s and edge 2 at 0.6 s, as the
                // clip passes to End.
                melt.Scale(edge, 0f, Vector3.one).Scale(edge, 0.2f * (i + 1), Vector3.zero);
            }
            freeze.AddState("Frozen");
            freeze.AddState("End");
            // The controller begins in the growing clip, not in Frozen, so a new freeze plays
            // Start before settling.
            freeze.DefaultState = "Start";
            Freeze = freeze;
        }
    }
}
