// Stand-in for the Unity engine's AudioSource and AudioClip: silent playback that only keeps time
// (isPlaying until the clip's length has passed, unless looping).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float _length;

        public AudioClip(string name, float length)
        {
            this.name = name;
            _length = length;
        }

        public float length
        {
            get { return _length; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip(name, frequency > 0 ? (float)lengthSamples / frequency : 0f);
        }
    }

    public class AudioSource : Behaviour, IEngineTick
    {
        private float _volume = 1f;
        private bool _playing;
        private bool _started;

        public AudioSource()
        {
            playOnAwake = true;
            pitch = 1f;
        }

        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public bool playOnAwake { get; set; }

        public bool mute { get; set; }

        public float pitch { get; set; }

        public float time { get; set; }

        public float volume
        {
            get { return _volume; }
            set { _volume = value < 0f ? 0f : value > 1f ? 1f : value; }
        }

        public bool isPlaying
        {
            get { return _playing; }
        }

        public void Play()
        {
            _started = true;
            _playing = clip != null;
            time = 0f;
        }

        public void Stop()
        {
            _started = true;
            _playing = false;
            time = 0f;
        }

        public void Pause()
        {
            _started = true;
            _playing = false;
        }

        protected override void OnEngineCloned()
        {
            base.OnEngineCloned();
            _started = false;
            _playing = false;
            time = 0f;
        }

        void IEngineTick.EngineTick(float deltaTime)
        {
            // playOnAwake starts playback on the first engine tick after creation or cloning, and
            // only once; Unity plays such a source each time the component is enabled.
            if (!_started)
            {
                _started = true;
                if (playOnAwake)
                {
                    Play();
                }
            }
            if (!_playing)
            {
                return;
            }
            time += deltaTime * pitch;
            float length = clip != null ? clip.length : 0f;
            if (time >= length)
            {
                if (loop && length > 0f)
                {
                    time %= length;
                }
                else
                {
                    _playing = false;
                    time = 0f;
                }
            }
        }
    }
}
