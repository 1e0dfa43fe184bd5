/*
 * Sound effect that plays a clip from its list after an optional delay and repeats according to
 * GOEffect's LoopCount. ApplyEffectData can set the delay and a fixed clip before StartEffect.
 * FadeIn and FadeOut only set a state, and Update then moves the volume toward its target each
 * frame, snapping once within 0.05.
 */
using UnityEngine;
using valdetix;
using System.Collections;
using System.Collections.Generic;

namespace GOE.Sfx
{

  public class AudioEffect : GOEffect
  {

    public enum FadeState
    {
      IDLE,
      FADE_IN,
      FADE_OUT
    }//enum FadeState

    #region Variables
    [SerializeField]
    private AudioSource _audioSource;

    [SerializeField]
    private float  _startDelay;

    [SerializeField]
    private List<AudioClip> _clips;

    private FadeState _fadeState;
    /// <summary>
    /// Captured in Awake as the target volume for fade-in.
    /// </summary>
    private float _originVolume;
    /// <summary>
    /// With factor 5 at 60 fps, each frame covers about 8% of the remaining distance.
    /// </summary>
    private float _fadeLerpFactor;
    #endregion

    public FadeState ActualFadeState
    {
      get
      {
        return _fadeState;
      }
      private set
      {
        _fadeState = value;
      }
    }//ActualFadeState

    #region Interface
    public void FadeIn()
    {
      FadeIn(5.0f);
    }//FadeIn()

    public void FadeOut()
    {
      FadeOut(5.0f);
    }//FadeOut()

    public void FadeIn(float lerpFactor)
    {
      _fadeLerpFactor = lerpFactor;
      // Fade-in starts from silence, while fade-out starts from the current volume.
      _audioSource.volume = 0.0f;
      ActualFadeState = FadeState.FADE_IN;
    }//FadeIn()

    public void FadeOut(float lerpFactor)
    {
      _fadeLerpFactor = lerpFactor;
      ActualFadeState = FadeState.FADE_OUT;
    }//FadeOut()
   
    public override void StartEffect()
    {
      StartForkCoroutine(Play(_startDelay));
    }//StartEffect()

    public override void StopEffect()
    {
      Stop();
    }//StopEffect()

    public override void ApplyEffectData(EffectData data)
    {
      base.ApplyEffectData(data);
      Data audioData = data as Data;
      // Other EffectData types get only the base handling.
      if (audioData == null) return;
      _startDelay = audioData.Delay;      
      // An out-of-range index such as -1 leaves the current clip, so Play falls back to a random
      // one when none is set.
      if (audioData.PrefferedClipIndex >= 0 && audioData.PrefferedClipIndex < _clips.Count)
      {
        _audioSource.clip = _clips[audioData.PrefferedClipIndex];
      }//if
    }//ApplyEffectData()
    #endregion

    #region Events
    protected override void Awake()
    {
      base.Awake();
      _originVolume = _audioSource.volume;
    }//Awake()
    private void Update()
    {
      if (ActualFadeState == FadeState.FADE_IN)
      {
        // Origin 1, factor 5, deltaTime 0.02 gives t 0.1, so the volume goes 0, 0.1, 0.19… and
        // snaps once it passes 0.95. Lerp clamps t to 1, so a long frame jumps straight to the
        // target.
        _audioSource.volume = Mathf.Lerp(_audioSource.volume, _originVolume, _fadeLerpFactor * Time.deltaTime);
        if (Mathf.Abs(_audioSource.volume - _originVolume) < 0.05f)
        {
          _audioSource.volume = _originVolume;
          ActualFadeState = FadeState.IDLE;
        }
      }
      else if (ActualFadeState == FadeState.FADE_OUT)
      {
        _audioSource.volume = Mathf.Lerp(_audioSource.volume, 0.0f, _fadeLerpFactor * Time.deltaTime);
        if (Mathf.Abs(_audioSource.volume) < 0.05f)
        {
          _audioSource.volume = 0.0f;
          ActualFadeState = FadeState.IDLE;
        }
      }
    }//Update()
    
    private IEnumerator Play(float delay)
    {
      // The clip is chosen only when none is set, so a random pick happens on the first play and
      // stays for later loops.
      if (_audioSource.clip == null) 
      {
        _audioSource.clip = GetClip();
      }//if
      // With no clips, the coroutine ends without ever calling OnEffectEnd.
      if (_audioSource.clip== null) yield break;
      if (delay > 0.0f)
      {
        yield return new WaitForSeconds(delay);
      }//if
      _audioSource.Play();
      StartForkCoroutine(OnEffectEndCallCoroutine(_audioSource.clip.length));
    }//Play()

    private IEnumerator OnEffectEndCallCoroutine(float playingTime)
    {
      yield return new WaitForSeconds(playingTime);
      // LoopCount -1 repeats forever. If ActualLoopCount starts at 0, LoopCount 3 replays at
      // counts 0 and 1 and ends at 2, three plays in all, each waiting _startDelay again.
      if (LoopCount == -1 ||
        (LoopCount > 0 && ActualLoopCount < LoopCount - 1))
      {
        ActualLoopCount++;
        StartForkCoroutine(Play(_startDelay));
        yield break;
      }
      OnEffectEnd();
    }//OnEffectEndCallCouroutine()

    private void Stop()
    {
      StopAllCoroutines();
      _audioSource.Stop();
    }//Stop();
    #endregion

    #region Tools
    private AudioClip GetClip()
    {
      // Random.Range with ints excludes the upper bound, so every index is valid.
      return _clips.Count > 0 ? _clips[Random.Range(0, _clips.Count)] : null;
    }//GetClip()
    #endregion

    #region Helping classes
    public class Data : GOEffect.EffectData
    {
      public Data(float delay, int prefferedClipIndex)
      {
        Delay = delay;
        PrefferedClipIndex = prefferedClipIndex;
      }//constructor

      public float Delay
      {
        get;
        private set;
      }//Delay

      public int PrefferedClipIndex
      {
        get;
        private set;
      }//PrefferedClipIndex
    }//class Data
    #endregion
  }//class AudioEffect 
} // namespace GOE.Sfx
