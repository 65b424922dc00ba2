/*
 * Plays a chain of intro logo textures. Intro builds one TextureState per profile, optionally
 * resizes the textures, and then steps through them. Each state times its fade-in from its own
 * Start call. UpdateCurrentState sets the texture alpha until that state has finished and NextLogo
 * has been called, and only then advances. Once the index reaches the end or a missing entry, the
 * sequence is marked finished and Update stops driving it.
 */
using UnityEngine;
using System;

public class TextureState
{
    /// <summary>
    /// Stays at -1 until Start is called, which makes currentTime report -1 so that GetAlpha
    /// returns 0.
    /// </summary>
    private float _startTime = -1f;
    private float _fadeInTime;
    private float _showTime;
    private float _fadeOutTime;
    private float _invFadeInPhase;
    private float _invFadeOutPhase;
    private float _invShowPhase;

    /// <summary>
    /// The period boundaries add up. With the defaults 1, 2 and 1, the fade-in ends at 1s, the show
    /// ends at 3s and the state finishes at 4s.
    /// </summary>
    public TextureState(IntroTextureProfile profile)
    {
        _fadeInTime = profile.fadeInPeriod;
        _showTime = profile.fadeInPeriod + profile.showPeriod;
        _fadeOutTime = _showTime + profile.fadeOutPeriod;
        _invFadeInPhase = 1f / profile.fadeInPeriod;
        _invShowPhase = 1f / profile.showPeriod;
        _invFadeOutPhase = 1f / profile.fadeOutPeriod;
    }

    public float currentTime
    {
        get { return _startTime == -1f ? -1f : Time.time - _startTime; }
    }

    public void Start()
    {
        _startTime = Time.time;
    }

    public float GetAlpha()
    {
        // During the fade-in, alpha rises linearly. With a 1s fade-in, a time of 0.5s gives an
        // alpha of 0.5.
        if (Util.InRange(currentTime, 0f, _fadeInTime))
        {
            return currentTime * _invFadeInPhase;
        }
        // After the fade-in, alpha stays at 1 through both the show and fade-out windows.
        if (currentTime > _fadeInTime)
        {
            return 1f;
        }
        return 0f;
    }

    public bool HasFinished()
    {
        return currentTime >= _fadeOutTime;
    }
}

[Serializable]
public class IntroTextureProfile
{
    public UITexture texture;
    public bool resize; 
    public float fadeInPeriod = 1f;
    public float showPeriod = 2f;
    public float fadeOutPeriod = 1f;
}

public class Intro : MonoBehaviour
{
    /// <summary>
    /// Entries may be null or have no texture. These leave a null TextureState, and reaching one
    /// ends the sequence.
    /// </summary>
    public IntroTextureProfile[] textures = new IntroTextureProfile[0];
    private float _startTime;
    private bool _logosFinished;
    private int _currentTextureIndex = -1;
    private bool _canCancel;
    private bool _cancelRequested;
    private TextureState[] _states;
    private bool _nextState;

    private TextureState currentState
    {
        // Returns null both before the first NextState, when the index is -1, and after the index
        // passes the last entry.
        get { return _currentTextureIndex >= 0 && _currentTextureIndex < _states.Length ? _states[_currentTextureIndex] : null; }
    }

    private UITexture currentTexture
    { 
        get { return _currentTextureIndex >= 0 && _currentTextureIndex < textures.Length ? textures[_currentTextureIndex].texture : null; }
    }
    
	private void Start()
	{
        // Lets OnPress receive presses anywhere on screen. OnDestroy unregisters it.
        UICamera.genericEventHandler = gameObject;

        _states = new TextureState[textures.Length];
        for (int i = 0; i < textures.Length; i++)
        {
            IntroTextureProfile profile = textures[i];
            if (profile == null || profile.texture == null) continue;
            profile.texture.alpha = 0f;
            if (profile.resize)
            {
                // Fits the texture to the screen width minus 200 and keeps its aspect ratio. For
                // example, a 1280-wide screen and a 400x200 texture give a size of 1080x540.
                float width = UIUtil.ScreenWidth() - 200f;
                float ratio = UIUtil.GetWidth(profile.texture) / UIUtil.GetHeight(profile.texture);
                UIUtil.SetSize(profile.texture, width, width / ratio);
            }
            _states[i] = new TextureState(profile);
        }

        // The first run records the preference. Only later runs set _canCancel.
        if (PlayerPrefs.GetInt("SeenLogos", 0) == 1)
        {
            _canCancel = true;
        }
        else
        {
            PlayerPrefs.SetInt("SeenLogos", 1);
        }

        // The sequence counts as finished at once when there is no first state to play.
        if (_states == null || _states.Length == 0 || _states[0] == null)
        {
            _logosFinished = true;
        }
        else
        {
            NextState();
        }
	}

    private void NextState()
    {
        // The advance request is cleared so that each logo needs its own NextLogo call. The
        // outgoing texture is hidden before the index moves on.
        _nextState = false;
        if (currentTexture != null)
        {
            currentTexture.alpha = 0f;
        }
        _currentTextureIndex++;
        if (currentState != null)
        {
            currentState.Start();
        }
    }

    public void UpdateCurrentState()
    {
        if (currentTexture != null && currentState != null)
        {
            // Advancing needs both a finished timer and a pending NextLogo request. Otherwise the
            // alpha is refreshed on every call.
            if (currentState.HasFinished() && _nextState)
            {
                NextState();
            }
            else
            {
                currentTexture.alpha = currentState.GetAlpha();
            }
        }
        // This is reached when the index has passed the end or landed on a null entry.
        if (currentState == null || currentTexture == null)
        {
            _logosFinished = true;
        }
    }

    public void OnPress(bool pressed)
    {
        if (pressed)
        {
            _cancelRequested = true;
        }
    }

    public bool IsLogoShowing()
    {
        // True only when the current logo is fully faded in and no advance is pending.
        return !_nextState && currentState != null && currentState.GetAlpha() == 1f;
    }

    public void NextLogo()
    {
        _nextState = true;
    }

    private void Update()
	{
		if(!_logosFinished)
		{
			UpdateCurrentState();
		}
		// A press request lasts only until the end of the frame it arrived in.
		_cancelRequested = false;
	}
    
    void OnDestroy()
    {
        UICamera.genericEventHandler = null;
    }
}
