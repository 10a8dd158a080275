/*
 * Plays the particle system on this object and returns the object to the pool, either after a
 * delay or when a position tween ends. Awake caches the ParticleSystem and an optional child
 * TweenPosition. Play(duration) schedules Kill after lifeTime. The tween overload moves the
 * transform with DOTween, then runs the stored callback and Kill. Kill returns the object to the
 * pool only while KillWhenFinished is set.
 */
using DG.Tweening;
using UnityEngine;

public class CS_ParticleObj : MonoBehaviour
{
    [SerializeField]
    bool PlayOnAwake;

    [SerializeField]
    bool KillWhenFinished = true;

    [SerializeField]
    bool fixRot;

    [SerializeField]
    Vector3 newRot = Vector3.zero;

    [HideInInspector]
    ParticleSystem _ps;

    [HideInInspector]
    TweenPosition _localTween;

    [HideInInspector]
    System.Action onFinishFunc = null;

    public float lifeTime = 1;

    void Awake()
    {
        _ps = GetComponent<ParticleSystem>();
        _localTween = GetComponentInChildren<TweenPosition>();
    }

    void Start()
    {
        if (fixRot)
        {
            transform.eulerAngles = newRot;
        }

        if (PlayOnAwake)
        {
            // This only schedules the return to the pool; nothing here calls PlayParticle.
            Invoke("Kill", lifeTime);
        }


    }

    void Kill()
    {
        if (KillWhenFinished == false)
        {
            return;
        }
        ObjectPoolManager.DestroyPooled(gameObject);
    }

    public void PlayForward()
    {
        Play(0);
    }

    public void Play(float _duration = 0)
    {
        PlayParticle();
        if (_duration > 0)
        {
            // A positive duration permanently replaces lifeTime, so later calls reuse it: after
            // Play(3), a call to Play() also waits 3 seconds.
            lifeTime = _duration;
        }
        Invoke("Kill", lifeTime);
    }

    public void Play(Vector3 _targetPos, Ease _easeType, float _duration, System.Action _onFinished = null)
    {
        PlayParticle();

        // A null callback keeps the one stored by an earlier call, and that callback then runs
        // again when this tween completes.
        if (_onFinished != null)
            onFinishFunc = _onFinished;
        // The getter reads transform.position as the tween starts, so the move begins from
        // wherever the object currently sits.
        DOTween.To(() => transform.position, x => transform.position = x, _targetPos, _duration).SetEase(_easeType).OnComplete(() => OnFinished());

        if (_localTween)
        {
            _localTween.ResetToBeginning();
            _localTween.PlayForward();
        }
    }
    void OnFinished()
    {
        if (onFinishFunc != null)
            onFinishFunc();
        Kill();
    }

    void PlayParticle()
    {
        _ps.Play();
    }
}
