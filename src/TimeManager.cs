/*
 * Freezes and restores animations and effects as a group. Each component below adds itself to
 * PauseManager's static list in Start and removes itself in OnDestroy, so an object is only
 * affected once its Start has run. PauseManager.PauseAll and ResumeAll first set
 * DirectorInformation.Paused, then call Pause or Resume on each registered object in registration
 * order. Most wrappers pass a pause flag to a sibling component found in Start and do nothing if
 * there is none, while the Animation and particle wrappers record state themselves so Resume can
 * restore it.
 */
using System.Collections.Generic;

public class PauseAnimation : UnityEngine.MonoBehaviour, IPausable
{
    bool _isPaused = false;
    List<float> _savedSpeeds;

    void Start()
    {
        Register();
        _savedSpeeds = new List<float>();
    }

    void OnDestroy()
    {
        Unregister();
    }

    public void Pause()
    {
        // A second Pause while already paused is ignored, so the speeds saved by the first call
        // are not replaced with the zeros it set.
        if (!_isPaused)
        {
            // Speeds go into one flat list in child-then-state order, so two Animations with 2 and
            // 1 states fill indices 0, 1 and 2.
            _savedSpeeds.Clear();
            foreach (UnityEngine.Animation animation in GetComponentsInChildren<UnityEngine.Animation>())
            {
                foreach (UnityEngine.AnimationState animState in animation)
                {
                    _savedSpeeds.Add(animState.speed);
                    animState.speed = 0f;
                }
            }

            _isPaused = true;
        }
    }

    public void Resume()
    {
        if (_isPaused)
        {
            // Restores by position, walking the same child and state order as Pause, so this
            // relies on the same Animation components and states being present as when Pause ran.
            int i = 0;
            foreach (UnityEngine.Animation animation in GetComponentsInChildren<UnityEngine.Animation>())
            {
                foreach (UnityEngine.AnimationState animState in animation)
                {
                    animState.speed = _savedSpeeds[i];
                    ++i;
                }
            }

            _isPaused = false;
        }
    }

    public void Register()
    {
        PauseManager.Register(this);
    }

    public void Unregister()
    {
        PauseManager.Unregister(this);
    }
}

public class PauseLoopingScaleAnimation : UnityEngine.MonoBehaviour, IPausable
{
    LoopingScaleAnimation _loopingScaleAnimation;

    void Start()
    {
        // Registering before the component lookup means Pause and Resume can be called while the
        // field is still null, which the null checks in Pause and Resume allow for.
        Register();

        _loopingScaleAnimation = GetComponent<LoopingScaleAnimation>();
    }

    void OnDestroy()
    {
        Unregister();
    }

    public void Pause()
    {
        if (_loopingScaleAnimation != null)
        {
            _loopingScaleAnimation.TogglePause(true);
        }
    }

    public void Resume()
    {
        if (_loopingScaleAnimation != null)
        {
            _loopingScaleAnimation.TogglePause(false);
        }
    }

    public void Register()
    {
        PauseManager.Register(this);
    }

    public void Unregister()
    {
        PauseManager.Unregister(this);
    }
}

public class PauseManager
{
    /// <summary>
    /// Shared by every pausable in the scene. Register skips duplicates and Unregister skips absent
    /// entries, so repeated calls are harmless.
    /// </summary>
    public static List<IPausable> _pausableObjects = new List<IPausable>();

    public static void Register(IPausable pausableObject)
    {
        if (!_pausableObjects.Contains(pausableObject))
        {
            _pausableObjects.Add(pausableObject);
        }
    }

    public static void Unregister(IPausable pausableObject)
    {
        if (_pausableObjects.Contains(pausableObject))
        {
            _pausableObjects.Remove(pausableObject);
        }
    }

    public static void PauseAll()
    {
        // The global flag is set before any object is notified, so components that read it during
        // their own Pause already see the paused state.
        DirectorInformation.Paused = true;
        foreach (IPausable pausable in _pausableObjects)
        {
            pausable.Pause();
        }
    }

    public static void ResumeAll()
    {
        DirectorInformation.Paused = false;
        foreach (IPausable pausable in _pausableObjects)
        {
            pausable.Resume();
        }
    }
}

public class PauseParticleSystem : UnityEngine.MonoBehaviour, IPausable
{
    /// <summary>
    /// Records whether the system was playing at the last Pause, so Resume restarts only systems
    /// that were running. It starts false, so a Resume before any Pause does nothing.
    /// </summary>
    bool isPlaying;

    void Start()
    {
        Register();
    }

    void OnDestroy()
    {
        Unregister();
    }

    public void Pause()
    {
        if (particleSystem != null)
        {
            if (particleSystem.isPlaying)
            {
                isPlaying = true;
                // The true argument also pauses child particle systems, and the matching
                // Play(true) in Resume restarts them.
                particleSystem.Pause(true);
            }
            else
            {
                isPlaying = false;
            }
        }
    }

    public void Resume()
    {
        if (particleSystem != null && isPlaying)
        {
            particleSystem.Play(true);
        }
    }

    public void Register()
    {
        PauseManager.Register(this);
    }

    public void Unregister()
    {
        PauseManager.Unregister(this);
    }
}

public class PauseSpriteAnimation : UnityEngine.MonoBehaviour, IPausable
{
    SpriteAnimation _spriteAnimation;

    void Start()
    {
        Register();

        _spriteAnimation = GetComponent<SpriteAnimation>();
    }

    void OnDestroy()
    {
        Unregister();
    }

    public void Pause()
    {
        if (_spriteAnimation != null)
        {
            _spriteAnimation.TogglePause(true);
        }
    }

    public void Resume()
    {
        if (_spriteAnimation != null)
        {
            _spriteAnimation.TogglePause(false);
        }
    }

    public void Register()
    {
        PauseManager.Register(this);
    }

    public void Unregister()
    {
        PauseManager.Unregister(this);
    }
}

public class PauseUVAnimator : UnityEngine.MonoBehaviour, IPausable
{
    UVAnimator _uvAnimator;

    void Start()
    {
        Register();

        _uvAnimator = GetComponent<UVAnimator>();
    }

    void OnDestroy()
    {
        Unregister();
    }

    public void Pause()
    {
        if (_uvAnimator != null)
        {
            _uvAnimator.TogglePause(true);
        }
    }

    public void Resume()
    {
        if (_uvAnimator != null)
        {
            _uvAnimator.TogglePause(false);
        }
    }

    public void Register()
    {
        PauseManager.Register(this);
    }

    public void Unregister()
    {
        PauseManager.Unregister(this);
    }
}

public class PauseUVScroll : UnityEngine.MonoBehaviour, IPausable
{
    UVScroll _uvScroll;

    void Start()
    {
        Register();

        _uvScroll = GetComponent<UVScroll>();
    }

    void OnDestroy()
    {
        Unregister();
    }

    public void Pause()
    {
        if (_uvScroll != null)
        {
            _uvScroll.TogglePause(true);
        }
    }

    public void Resume()
    {
        if (_uvScroll != null)
        {
            _uvScroll.TogglePause(false);
        }
    }

    public void Register()
    {
        PauseManager.Register(this);
    }

    public void Unregister()
    {
        PauseManager.Unregister(this);
    }
}
