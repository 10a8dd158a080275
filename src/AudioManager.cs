/*
 * Loads background music clips from Resources under Audio/BGM/ and plays them through a
 * CS_SEPlayer, with music and sound settings read from MainManager's cache. LoadMode picks the
 * loading path: OneTimeLoading fills the player's clip list with 19 clips up front, BatchLoading
 * loads only the requested clip when PlayBGM asks for a track other than CurBGM, and any other
 * mode loads nothing here and marks IsReady at once. PlayBGM routes every request through one
 * tagged coroutine, so a newer request cancels an older one still waiting for its clip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MEC;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is null until this component has awoken.
    /// </summary>
    public static AudioManager Instance;
    [Tooltip("BGMPlayer sould be on the same gameObject with this Manager.")]
    public CS_SEPlayer BGMPlayer;     // BGM Player.
    public eBGMLoadMode LoadMode;

    /// <summary>
    /// Static, so once set it stays true across scenes; this class never sets it back to false.
    /// </summary>
    public static bool IsReady  = false;
    public eBGM CurBGM          = eBGM.None;
    
    /// <summary>
    /// True while a BatchLoading clip is loading; _latePlayBGM polls it and the load callback
    /// clears it.
    /// </summary>
    [HideInInspector]
    private bool _loadBGMWaiting;

    void Awake()
    {
        Instance = this;
        if (BGMPlayer == null)
        {
            // Falls back to a CS_SEPlayer on this same GameObject and leaves the field null when
            // there is none.
            BGMPlayer = (GetComponent<CS_SEPlayer>()) ? GetComponent<CS_SEPlayer>() : null;
        }
        if (BGMPlayer != null)
        {
            BGMPlayer.SetLoop(true);
        }
    }

    public void LoadBGMSources(Action _onComplete = null)
    {
        if (!LoadMode.Equals(eBGMLoadMode.OneTimeLoading))
        {
            IsReady = true;
            if (_onComplete != null)
            {
                _onComplete();
            }
            return;
        }
        Timing.RunCoroutine(_lateLoadBGMSources(_onComplete));
    }

    IEnumerator<float> _lateLoadBGMSources(Action _onComplete)
    {
        BGMPlayer.SEList = new List<AudioClip>();

        ResourceRequest _request                    = null;
        AudioClip _tempClip                         = null;
        string _tempStr                             = string.Empty;
        // Loads the clips one after another in enum order 0 to 18, so list position i holds the
        // clip for (eBGM)i; a clip that does not load adds null and keeps later positions aligned.
        for (int i = 0; i < 19; i++)
        {
            _tempStr = MainInfo.Instance.GetBGMName((eBGM)i);
            _request = Resources.LoadAsync<AudioClip>(string.Format("{0}{1}", "Audio/BGM/", _tempStr));
            while (!_request.isDone)
            {
                yield return 0;
            }
            _tempClip = _request.asset as AudioClip;
            BGMPlayer.SEList.Add(_tempClip);
        }
        // The callback runs before IsReady becomes true, so code inside it still sees IsReady as
        // false.
        if (_onComplete != null)
        {
            _onComplete();
        }
        IsReady = true;
        yield break;
    }

    public void CheckSetting()
    {
        // A stored 0 fades the music out; a missing key is written as 1 and leaves the music
        // playing.
        if (MainManager.Instance.MainCacheData.HasKey("MusicToggle"))
        {
            int _tempMusic = MainManager.Instance.MainCacheData.GetInt("MusicToggle");
            if (_tempMusic.Equals(0))
            {
                BGMPlayer.FadeOut();
            }
        }
        else
        {
            MainManager.Instance.MainCacheData.SetInt("MusicToggle", 1);
        }

        if (MainManager.Instance.MainCacheData.HasKey("SoundToggle"))
        {
            if (MainManager.Instance.MainCacheData.GetInt("SoundToggle").Equals(0))
            {
                // AudioListener.volume scales all game audio, so 0 mutes sound effects and music
                // alike.
                AudioListener.volume = 0.0f;
            }
            else
            {
                AudioListener.volume = 1.0f;
            }
        }
        else
        {
            MainManager.Instance.MainCacheData.SetInt("SoundToggle", 1);
        }
    }

    /// <summary>
    /// True when no music setting is stored; otherwise true only when the stored value matches the
    /// requested state, 1 for _isOn true and 0 for false, so a stored 0 with _isOn false gives
    /// true.
    /// </summary>
    public bool CheckContinue(bool _isOn)
    {
        if (!MainManager.Instance.MainCacheData.HasKey("MusicToggle"))
        {
            return true;
        }
        int _valueIndex = MainManager.Instance.MainCacheData.GetInt("MusicToggle");
        return _valueIndex.Equals((!_isOn) ? 0 : 1);
    }

    public void PlayBGM(eBGM _bgm, bool _isFade = false, AudioSetting _set = null)
    {
        // Killing the tag also stops a BatchLoading clip load begun by an earlier request, since
        // that load runs under the same tag.
        Timing.KillCoroutines("PlayBGMCoroutines");
        Timing.RunCoroutine(_latePlayBGM(_bgm, _isFade, _set), "PlayBGMCoroutines");
    }

    IEnumerator<float> _latePlayBGM(eBGM _bgm, bool _isFade = false, AudioSetting _set = null)
    {
        // Batch Mode and BGM not be assigned.
        if (LoadMode.Equals(eBGMLoadMode.BatchLoading) && !CurBGM.Equals(_bgm))
        {
            _loadBGMWaiting                         = true;
            // In BatchLoading the list is replaced by one that holds only the requested clip.
            BGMPlayer.SEList                        = new List<AudioClip>();
            Timing.RunCoroutine(_lateLoadBGMSource(_bgm, delegate (AudioClip _audioClip)
            {
                BGMPlayer.SEList.Add(_audioClip);
                _loadBGMWaiting                     = false; 
            }), "PlayBGMCoroutines");
        }
        while (_loadBGMWaiting)
        {
            // Polls five times a second until the load callback clears the flag; in the other
            // modes the flag is already false and playback starts at once.
            yield return Timing.WaitForSeconds(0.2f);
        }
        if (_set == null)
        {
            if (_isFade)
            {
                BGMPlayer.FadeIn(_bgm);
            }
            else
            {
                BGMPlayer.Play(_bgm);
            }
        }
        else
        {
            if (_isFade)
            {
                BGMPlayer.FadeIn(_bgm, _set);
            }
            else
            {
                BGMPlayer.Play(_bgm, _set);
            }
        }
    }

    IEnumerator<float> _lateLoadBGMSource(eBGM _bgm, Action<AudioClip> _onLoad)
    {
        ResourceRequest _request                    = null;
        AudioClip _tempClip                         = null;
        string _tempStr                             = string.Empty;
        _tempStr                                    = MainInfo.Instance.GetBGMName(_bgm);
        _request                                    = Resources.LoadAsync<AudioClip>(string.Format("{0}{1}", "Audio/BGM/", _tempStr));
        while (!_request.isDone)
        {
            yield return 0;
        }
        _tempClip                                   = _request.asset as AudioClip;
        // The clip is handed on even when it is null.
        _onLoad(_tempClip);
        yield break;
    }
}
