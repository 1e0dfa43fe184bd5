/*
 * Plays one background clip and eases its volume toward a stored target each frame, unless the
 * MUSIC_ENABLED preference is 0. The object persists across scene loads.
 */
using UnityEngine;
using valdetix.Sys;
using System.Collections;

public class MusicCtrl : Singleton<MusicCtrl> {
    [SerializeField]
    private AudioClip _soundClip = null;

    [SerializeField]
    private AudioSource _audioSource = null;

    private IEnumerator _volumeCoroutine = null;
    private float _expectedVolume = 1.0f;
    private float _fadeFactor = 5f;

    public void Play() {
        if (_audioSource == null) return;
        if (PlayerPrefs.HasKey("MUSIC_ENABLED") && PlayerPrefs.GetInt("MUSIC_ENABLED") == 0) return;

        _audioSource.clip = _soundClip;
        _audioSource.Play();
    }

    public void SetVolume(float volume, bool forced, float fadeFactor)
    {        
        if (PlayerPrefs.HasKey("MUSIC_ENABLED") && PlayerPrefs.GetInt("MUSIC_ENABLED") == 0) return;
        
        _expectedVolume = volume;
        _fadeFactor = fadeFactor;
        // Without forced, only Update moves the volume, and with a fadeFactor of 0 it stays where
        // it is.
        if (forced)  _audioSource.volume = _expectedVolume;  
    }

    void Update()
    {        
        if (_audioSource == null) return;
        if (_expectedVolume != _audioSource.volume)
        {
            // From 0.5 toward 1 with factor 5 and 0.02 s per frame, the volume becomes 0.55.
            _audioSource.volume = Mathf.Lerp(_audioSource.volume, _expectedVolume, _fadeFactor * Time.deltaTime);
            // Snapping within 0.05 lets the exact-equality check above stop further lerping.
            if (Mathf.Abs(_audioSource.volume - _expectedVolume) < 0.05f) _audioSource.volume = _expectedVolume;
        }
    }

    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }
}
