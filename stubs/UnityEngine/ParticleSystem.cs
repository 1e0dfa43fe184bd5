// Stand-in for the Unity engine's ParticleSystem: no particles, only the playing state over time
// (startDelay + duration, endless when looping); Play/Stop act on child systems too, like Unity.
namespace UnityEngine
{
    public class ParticleSystem : Component, IEngineTick
    {
        private bool _playing;
        private bool _started;
        private float _time;

        public ParticleSystem()
        {
            duration = 5f;
            loop = true;
            playOnAwake = true;
            startColor = new Color(1f, 1f, 1f, 1f);
            startLifetime = 5f;
            startSpeed = 5f;
            startSize = 1f;
        }

        // Get-only in Unity; settable here so hosts can give a system its length.
        public float duration { get; set; }

        public bool loop { get; set; }

        public bool playOnAwake { get; set; }

        public Color startColor { get; set; }

        public float startDelay { get; set; }

        public float startLifetime { get; set; }

        public float startSpeed { get; set; }

        public float startSize { get; set; }

        public float time
        {
            get { return _time; }
            set { _time = value; }
        }

        public bool isPlaying
        {
            get { return _playing; }
        }

        public bool isStopped
        {
            get { return !_playing; }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system._started = true;
                if (!system._playing)
                {
                    system._playing = true;
                    system._time = 0f;
                }
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system._started = true;
                system._playing = false;
            }
        }

        protected override void OnEngineCloned()
        {
            base.OnEngineCloned();
            _started = false;
            _playing = false;
            _time = 0f;
        }

        private ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        void IEngineTick.EngineTick(float deltaTime)
        {
            if (!_started)
            {
                _started = true;
                _playing = playOnAwake;
                _time = 0f;
            }
            if (!_playing)
            {
                return;
            }
            _time += deltaTime;
            // Playing ends once time reaches startDelay plus duration, without adding
            // startLifetime; in Unity, isPlaying stays true until the last emitted particles have
            // died.
            if (!loop && _time >= startDelay + duration)
            {
                _playing = false;
            }
        }
    }
}
