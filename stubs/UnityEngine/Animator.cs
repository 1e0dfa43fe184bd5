// Stand-in for the Unity engine's Animator (Mecanim) with a tiny state machine that hosts configure in code:
// a RuntimeAnimatorController holds AnimStates (clip length, next state, bool conditions, animation events and
// keyed local scale/position of child transforms); triggers jump to states; the animator advances once per frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly int _nameHash;

        internal AnimatorStateInfo(int nameHash)
        {
            _nameHash = nameHash;
        }

        public int nameHash
        {
            get { return _nameHash; }
        }

        public int fullPathHash
        {
            get { return _nameHash; }
        }
    }

    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimState> States = new List<AnimState>();
        internal readonly Dictionary<string, string> Triggers = new Dictionary<string, string>();
        private string _defaultState;

        public RuntimeAnimatorController(string name = "Controller")
        {
            this.name = name;
        }

        // Entered at start and when assigned; default: the first added state.
        public string DefaultState
        {
            get { return _defaultState ?? (States.Count > 0 ? States[0].Name : null); }
            set { _defaultState = value; }
        }

        // length: clip length in seconds. At the clip end the first matching NextIf or else Next is entered;
        // with neither the state stays and its keys hold their last values.
        public AnimState AddState(string name, float length = 0f, string next = null)
        {
            AnimState state = new AnimState(name, length, next);
            States.Add(state);
            return state;
        }

        // SetTrigger(trigger) enters `state` from any state.
        public RuntimeAnimatorController AddTrigger(string trigger, string state)
        {
            Triggers[trigger] = state;
            return this;
        }

        internal AnimState FindState(string name)
        {
            if (name == null)
            {
                return null;
            }
            for (int i = 0; i < States.Count; i++)
            {
                if (States[i].Name == name)
                {
                    return States[i];
                }
            }
            return null;
        }

        internal AnimState TriggerTarget(string trigger)
        {
            string state;
            // Unlike Unity, where a trigger only acts through transitions in the controller, this
            // stub enters a state named like the trigger when no AddTrigger mapping exists, so
            // SetTrigger("Idle") jumps straight to an "Idle" state.
            return FindState(Triggers.TryGetValue(trigger, out state) ? state : trigger);
        }
    }

    public class AnimState
    {
        internal class Key
        {
            public float Time;
            public Vector3 Value;
        }

        internal class Track
        {
            public string Path;
            public bool IsScale;
            public readonly List<Key> Keys = new List<Key>();
        }

        internal class AnimEvent
        {
            public float Time;
            public string Method;
            public object Argument;
        }

        internal class Condition
        {
            public string Parameter;
            public bool Value;
            public string State;
        }

        internal readonly string Name;
        internal readonly float Length;
        internal readonly string Next;
        internal readonly int Hash;
        internal readonly List<AnimEvent> Events = new List<AnimEvent>();
        internal readonly List<Track> Tracks = new List<Track>();
        internal readonly List<Condition> Conditions = new List<Condition>();

        internal AnimState(string name, float length, string next)
        {
            Name = name;
            Length = length;
            Next = next;
            Hash = Animator.StringToHash("Base Layer." + name);
        }

        // Calls `method` by name (SendMessage) on the animator's object when the clip passes `time`.
        public AnimState Event(float time, string method, object argument = null)
        {
            Events.Add(new AnimEvent { Time = time, Method = method, Argument = argument });
            return this;
        }

        // Keyed local scale of a child ("" = the animator's own transform), linear between keys.
        public AnimState Scale(string childPath, float time, Vector3 localScale)
        {
            return AddKey(childPath, true, time, localScale);
        }

        public AnimState Position(string childPath, float time, Vector3 localPosition)
        {
            return AddKey(childPath, false, time, localPosition);
        }

        // Checked at the clip end, before Next.
        public AnimState NextIf(string boolParameter, bool value, string state)
        {
            Conditions.Add(new Condition { Parameter = boolParameter, Value = value, State = state });
            return this;
        }

        private AnimState AddKey(string path, bool isScale, float time, Vector3 value)
        {
            Track track = Tracks.Find(t => t.Path == (path ?? "") && t.IsScale == isScale);
            if (track == null)
            {
                track = new Track { Path = path ?? "", IsScale = isScale };
                Tracks.Add(track);
            }
            int index = track.Keys.FindIndex(k => k.Time > time);
            track.Keys.Insert(index < 0 ? track.Keys.Count : index, new Key { Time = time, Value = value });
            return this;
        }

        internal static Vector3 Sample(Track track, float time)
        {
            List<Key> keys = track.Keys;
            if (time <= keys[0].Time)
            {
                return keys[0].Value;
            }
            for (int i = 1; i < keys.Count; i++)
            {
                if (time <= keys[i].Time)
                {
                    Key a = keys[i - 1];
                    Key b = keys[i];
                    float f = b.Time > a.Time ? (time - a.Time) / (b.Time - a.Time) : 1f;
                    return new Vector3(a.Value.x + (b.Value.x - a.Value.x) * f, a.Value.y + (b.Value.y - a.Value.y) * f,
                        a.Value.z + (b.Value.z - a.Value.z) * f);
                }
            }
            return keys[keys.Count - 1].Value;
        }
    }

    public class Animator : Behaviour, IEngineTick
    {
        private RuntimeAnimatorController _controller;
        private AnimState _state;
        private float _time;
        private float _eventTime;
        private bool _started;
        private int _lastTickFrame = -1;
        private List<string> _triggers = new List<string>();
        private Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private float _speed = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return _controller; }
            set
            {
                _controller = value;
                Restart();
            }
        }

        // 0 freezes the current state in time.
        public float speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                for (int i = 0; i < name.Length; i++)
                {
                    hash = (hash ^ name[i]) * 16777619;
                }
                return (int)hash;
            }
        }

        public void SetTrigger(string name)
        {
            if (!_triggers.Contains(name))
            {
                _triggers.Add(name);
            }
        }

        public void ResetTrigger(string name)
        {
            _triggers.Remove(name);
        }

        public void SetBool(string name, bool value)
        {
            _bools[name] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            // A parameter that was never set reads as false here without any message, whereas
            // Unity logs a warning that the parameter does not exist and then returns false.
            return _bools.TryGetValue(name, out value) && value;
        }

        // Ends Unity's recorder playback mode; the stand-in has no recorder, so there is nothing to stop.
        public void StopPlayback()
        {
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // layerIndex is ignored because the stub has a single layer; Unity returns the state
            // of the requested layer.
            EnsureStarted();
            return new AnimatorStateInfo(_state != null ? _state.Hash : 0);
        }

        protected override void OnEngineCloned()
        {
            base.OnEngineCloned();
            _triggers = new List<string>();
            _bools = new Dictionary<string, bool>();
            _lastTickFrame = -1;
            Restart();
        }

        private void Restart()
        {
            _started = false;
            _state = null;
            _triggers.Clear();
            _bools.Clear();
            EnsureStarted();
        }

        private void EnsureStarted()
        {
            if (_started || _controller == null)
            {
                return;
            }
            _started = true;
            Enter(_controller.FindState(_controller.DefaultState), 0f);
        }

        private void Enter(AnimState state, float time)
        {
            _state = state;
            _time = time;
            _eventTime = -1f;
        }

        void IEngineTick.EngineTick(float deltaTime)
        {
            // A skipped frame means the object was inactive: like Unity, come back in the default state.
            int frame = EngineHost.FrameCount;
            if (_lastTickFrame >= 0 && frame - _lastTickFrame > 1)
            {
                _started = false;
                _bools.Clear();
            }
            _lastTickFrame = frame;
            if (_controller == null)
            {
                _triggers.Clear();
                return;
            }
            EnsureStarted();
            // Each queued trigger is consumed in this tick, even one that leads to no state, and
            // the last one that resolves decides the state. In Unity a trigger stays set until a
            // transition uses it or ResetTrigger clears it.
            while (_triggers.Count > 0)
            {
                string trigger = _triggers[0];
                _triggers.RemoveAt(0);
                AnimState target = _controller.TriggerTarget(trigger);
                if (target != null)
                {
                    Enter(target, 0f);
                }
            }
            if (_state == null)
            {
                return;
            }
            _time += deltaTime * _speed;
            for (int guard = 0; guard < 100 && _state != null; guard++)
            {
                AnimState state = _state;
                bool ended = state.Length > 0f ? _time >= state.Length : _time >= 0f;
                float clipTime = ended && state.Length > 0f ? state.Length : _time;
                ApplyKeys(state, clipTime);
                if (!FireEvents(state, clipTime) || _state != state)
                {
                    return;
                }
                AnimState next = ended ? NextOf(state) : null;
                if (next == null)
                {
                    if (ended && state.Length > 0f)
                    {
                        _time = state.Length;
                    }
                    return;
                }
                Enter(next, _time - state.Length);
            }
        }

        private AnimState NextOf(AnimState state)
        {
            foreach (AnimState.Condition condition in state.Conditions)
            {
                if (GetBool(condition.Parameter) == condition.Value)
                {
                    return _controller.FindState(condition.State);
                }
            }
            return _controller.FindState(state.Next);
        }

        private void ApplyKeys(AnimState state, float time)
        {
            foreach (AnimState.Track track in state.Tracks)
            {
                if (track.Keys.Count == 0)
                {
                    continue;
                }
                Transform target = track.Path.Length == 0 ? transform : transform.Find(track.Path);
                if (target == null)
                {
                    continue;
                }
                Vector3 value = AnimState.Sample(track, time);
                if (track.IsScale)
                {
                    target.localScale = value;
                }
                else
                {
                    target.localPosition = value;
                }
            }
        }

        // Fires events in (_eventTime, time]; false when an event destroyed or deactivated this animator.
        private bool FireEvents(AnimState state, float time)
        {
            float from = _eventTime;
            _eventTime = time;
            foreach (AnimState.AnimEvent animEvent in state.Events)
            {
                if (animEvent.Time > from && animEvent.Time <= time)
                {
                    gameObject.SendMessage(animEvent.Method, animEvent.Argument, SendMessageOptions.DontRequireReceiver);
                    if (this == null || !gameObject.activeInHierarchy)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
