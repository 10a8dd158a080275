/*
 * Wraps one AudioSource for sound effects and background music. A clip is picked either by index
 * into SEList or by matching a clip name to the name MainInfo returns for an eBGM value.
 * AudioManager.Instance.CurBGM records the current track, and most BGM starts and fades first ask
 * AudioManager.CheckContinue. Fades run DOTween's DOPitch and DOFade on the source over
 * AudioSetting.fadeTime. The source comes from the inspector, from this object in Awake, or later
 * from the "GameManager" object through FindSEPlayer.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Holds the target values for a play or fade: volume 0.5, pitch 1, and a tween length of 0.8
/// seconds by default.
/// </summary>
public class AudioSetting
{
    public float volume = 0.5f;
    public float pitch = 1.0f;
    public float fadeTime = 0.8f;
}

public class CS_SEPlayer : MonoBehaviour
{
    public List<AudioClip> SEList;
    public AudioSource SEPlayer;

    /// <summary>
    /// A BGM source ignores AudioListener.volume, so the "sound" case of SettingUpdate can silence
    /// effects while music keeps playing.
    /// </summary>
    public bool isBGM;

    private void Awake()
    {
        if (SEPlayer == null)
        {
            if (GetComponent<AudioSource>())
            {
                SEPlayer = GetComponent<AudioSource>();
            }
            else
            {
                // Returning here also skips the isBGM setup; a source found later through
                // FindSEPlayer never gets ignoreListenerVolume.
                return;
            }
        }
        if (isBGM)
            SEPlayer.ignoreListenerVolume = true;
    }

    /// <summary>
    /// Takes the AudioSource on the GameObject named "GameManager". If that object has none,
    /// SEPlayer stays null.
    /// </summary>
    void FindSEPlayer()
    {
        if (SEPlayer == null)
        {
            GameObject SEPlayerObj = GameObject.Find("GameManager");
            if (SEPlayerObj.GetComponent<AudioSource>())
            {
                SEPlayer = SEPlayerObj.GetComponent<AudioSource>();
            }
            else
            {
                return;
            }
        }
    }

    /// <summary>
    /// "music" fades the BGM in or out, and can switch the track first. "sound" sets the global
    /// listener volume to 1 or 0. Any other type changes nothing.
    /// </summary>
    public void SettingUpdate(string _type, bool _set, eBGM _bgm = eBGM.None)
    {
        switch (_type)
        {
            case "music":
                // With no track given, the current clip is kept; MainTheme is chosen only when the
                // source has no clip yet.
                if (_bgm == eBGM.None)
                {
                    if (SEPlayer.clip == null)
                    {
                        AudioManager.Instance.CurBGM = eBGM.MainTheme;
                        // If no clip name matches, List.Find yields null and the source ends up
                        // with no clip.
                        SEPlayer.clip = SEList.Find(x => x.name.Equals(MainInfo.Instance.GetBGMName(AudioManager.Instance.CurBGM)));
                    }
                }
                else
                {
                    AudioManager.Instance.CurBGM = _bgm;
                    SEPlayer.clip = SEList.Find(x => x.name.Equals(MainInfo.Instance.GetBGMName(AudioManager.Instance.CurBGM)));
                }
                if (_set)
                {
                    // FadeInWithoutChange does not call FindSEPlayer, so SEPlayer must already be
                    // set by this point.
                    FadeInWithoutChange();
                }
                else
                {
                    FadeOut();
                }
                break;
            case "sound":
                if (_set)
                {
                    AudioListener.volume = 1.0f;
                }
                else
                {
                    AudioListener.volume = 0;
                }
                break;
        }




    }

    /// <summary>
    /// An index at or past the end falls back to the first clip. For example, with 5 clips an index
    /// of 7 plays SEList[0].
    /// </summary>
    public void SEPlay(int _Idx)
    {
        if (SEPlayer == null)
        {
            FindSEPlayer();
        }

        if (_Idx >= SEList.Count)
        {
            SEPlayer.clip = SEList[0];
        }
        else
        {
            SEPlayer.clip = SEList[_Idx];
        }
        // Play replaces whatever the source was playing.
        SEPlayer.Play();
    }

    public void SEPlayOneShot(int _Idx, float _volume = 1.0f)
    {
        if (SEPlayer == null)
        {
            FindSEPlayer();
        }

        if (_Idx >= SEList.Count)
        {
            SEPlayer.clip = SEList[0];
        }
        else
        {
            SEPlayer.clip = SEList[_Idx];
        }
        // PlayOneShot layers the clip over the current playback, scaled by _volume, but the clip
        // is still assigned to the source first.
        SEPlayer.PlayOneShot(SEPlayer.clip, _volume);
    }

    public void FadeIn(eBGM _audio)
    {
        if (SEPlayer == null)
        {
            FindSEPlayer();
        }

        // When CheckContinue(true) returns false, neither the clip nor CurBGM changes.
        if (!AudioManager.Instance.CheckContinue(true))
        {
            return;
        }
        else
        {
            // The enum value is compared with the clip count. With 4 clips, value 5 falls back to
            // SEList[0], while value 4 still goes to the name lookup.
            if (_audio > (eBGM)SEList.Count)
            {
                SEPlayer.clip = SEList[0];
            }
            else if (AudioManager.Instance.CurBGM != _audio)
            {
                SEPlayer.clip = SEList.Find(x => x.name.Equals(MainInfo.Instance.GetBGMName(_audio)));
                AudioManager.Instance.CurBGM = _audio;
            }
            else
            {
                // Asking for the track that is already current returns without fading, unless the
                // out-of-range branch was taken.
                return;
            }
        }

        AudioSetting mSt = new AudioSetting();
        // Pitch and volume tween from their current values. Play is called only when the source is
        // stopped, so a track still playing, even one faded to silence, is faded back up in place
        // rather than restarted.
        SEPlayer.DOPitch(mSt.pitch, mSt.fadeTime);
        SEPlayer.DOFade(mSt.volume, mSt.fadeTime);
        if (SEPlayer.isPlaying == false)
        {
            SEPlayer.Play();
        }

        // This also records CurBGM for the out-of-range branch, which did not set it.
        AudioManager.Instance.CurBGM = _audio;
    }

    /// <summary>
    /// Same flow as FadeIn(eBGM), but the fade targets come from _set.
    /// </summary>
    public void FadeIn(eBGM _audio, AudioSetting _set)
    {
        if (SEPlayer == null)
        {
            FindSEPlayer();
        }

        if (!AudioManager.Instance.CheckContinue(true))
        {
            return;
        }
        else
        {
            if (_audio > (eBGM)SEList.Count)
            {
                SEPlayer.clip = SEList[0];
            }
            else if (AudioManager.Instance.CurBGM != _audio)
            {
                SEPlayer.clip = SEList.Find(x => x.name.Equals(MainInfo.Instance.GetBGMName(_audio)));
                AudioManager.Instance.CurBGM = _audio;
            }
            else
            {
                return;
            }
        }

        SEPlayer.DOPitch(_set.pitch, _set.fadeTime);
        SEPlayer.DOFade(_set.volume, _set.fadeTime);
        if (SEPlayer.isPlaying == false)
        {
            SEPlayer.Play();
        }

        AudioManager.Instance.CurBGM = _audio;
    }

    /// <summary>
    /// Fades the current clip back up without changing the clip or CurBGM, and without calling
    /// FindSEPlayer.
    /// </summary>
    public void FadeInWithoutChange()
    {
        if (!AudioManager.Instance.CheckContinue(true))
        {
            return;
        }

        AudioSetting mSt = new AudioSetting();
        SEPlayer.DOPitch(mSt.pitch, mSt.fadeTime);
        SEPlayer.DOFade(mSt.volume, mSt.fadeTime);

        if (SEPlayer.isPlaying == false)
        {
            SEPlayer.Play();
        }
    }

    public void FadeInWithoutChange(AudioSetting _set)
    {
        if (!AudioManager.Instance.CheckContinue(true))
        {
            return;
        }

        SEPlayer.DOPitch(_set.pitch, _set.fadeTime);
        SEPlayer.DOFade(_set.volume, _set.fadeTime);
        if (SEPlayer.isPlaying == false)
        {
            SEPlayer.Play();
        }
    }

    public void FadeOut()
    {
        if (SEPlayer == null)
        {
            FindSEPlayer();
        }

        // This is the only gate here that passes false to CheckContinue.
        if (!AudioManager.Instance.CheckContinue(false))
        {
            return;
        }

        // Pitch returns to 1 and volume goes to 0, but the source is never stopped, so isPlaying
        // stays true for the FadeIn methods.
        AudioSetting set = new AudioSetting();
        SEPlayer.DOPitch(1.0f, set.fadeTime);
        SEPlayer.DOFade(0, set.fadeTime);
    }

    public void FadeOut(AudioSetting _set)
    {
        if (SEPlayer == null)
        {
            FindSEPlayer();
        }

        // Despite the name, this tweens toward _set's volume and pitch rather than to silence, and
        // it is gated with CheckContinue(true).
        if (!AudioManager.Instance.CheckContinue(true))
        {
            return;
        }

        SEPlayer.DOPitch(_set.pitch, _set.fadeTime);
        SEPlayer.DOFade(_set.volume, _set.fadeTime);
    }

    /// <summary>
    /// Fades to silence with no CheckContinue gate. Only fadeTime is read from _set, and a null
    /// _set uses the default of 0.8 seconds.
    /// </summary>
    public void FadeOutAnyway(AudioSetting _set = null)
    {
        if (SEPlayer == null)
        {
            FindSEPlayer();
        }
        if (_set == null)
        {
            _set = new AudioSetting();
        }
        SEPlayer.DOPitch(1.0f, _set.fadeTime);
        SEPlayer.DOFade(0, _set.fadeTime);
    }

    public void Stop()
    {
        if (SEPlayer == null)
        {
            FindSEPlayer();
        }

        SEPlayer.Stop();
    }

    /// <summary>
    /// Unlike FadeIn, this sets volume and pitch at once and calls Play, which restarts the clip
    /// from the beginning.
    /// </summary>
    public void Play(eBGM _audio)
    {
        if (SEPlayer == null)
        {
            FindSEPlayer();
        }

        if (!AudioManager.Instance.CheckContinue(true))
        {
            return;
        }
        else
        {
            if (_audio > (eBGM)SEList.Count)
            {
                SEPlayer.clip = SEList[0];
            }
            else if (AudioManager.Instance.CurBGM != _audio)
            {
                SEPlayer.clip = SEList.Find(x => x.name.Equals(MainInfo.Instance.GetBGMName(_audio)));
                AudioManager.Instance.CurBGM = _audio;
            }
            else
            {
                return;
            }
        }

        AudioSetting mSt = new AudioSetting();
        SEPlayer.volume = mSt.volume;
        SEPlayer.pitch = mSt.pitch;
        SEPlayer.Play();

        AudioManager.Instance.CurBGM = _audio;
    }

    public void Play(eBGM _audio, AudioSetting _set)
    {
        if (SEPlayer == null)
        {
            FindSEPlayer();
        }

        if (!AudioManager.Instance.CheckContinue(true))
        {
            return;
        }
        else
        {
            if (_audio > (eBGM)SEList.Count)
            {
                SEPlayer.clip = SEList[0];
            }
            else if (AudioManager.Instance.CurBGM != _audio)
            {
                SEPlayer.clip = SEList.Find(x => x.name.Equals(MainInfo.Instance.GetBGMName(_audio)));
                AudioManager.Instance.CurBGM = _audio;
            }
            else
            {
                return;
            }
        }

        SEPlayer.volume = _set.volume;
        SEPlayer.pitch = _set.pitch;
        SEPlayer.Play();

        AudioManager.Instance.CurBGM = _audio;
    }

    /// <summary>
    /// Restarts the current clip at the default volume and pitch, without changing the clip or
    /// CurBGM and without calling FindSEPlayer.
    /// </summary>
    public void RePlay()
    {
        if (!AudioManager.Instance.CheckContinue(true))
        {
            return;
        }
        AudioSetting mSt = new AudioSetting();
        SEPlayer.volume = mSt.volume;
        SEPlayer.pitch = mSt.pitch;
        SEPlayer.Play();
    }

    public void SetLoop(bool _isLoop)
    {
        if (SEPlayer == null)
        {
            FindSEPlayer();
        }

        SEPlayer.loop = _isLoop;
    }
}
