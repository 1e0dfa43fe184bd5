// Stand-in for the weapon-trail asset: the WeaponTrail component (on the "Prefabs/Weapons/WeaponTrail_<weapon>"
// prefabs) and Effects.TrailsCtrl, the trail controller found at "Extended/TrailsCtrl" under a character and set
// on fire balls. TrailsCtrl is not in the game's sources; it is put here with the trail asset it drives (its
// owner, the asset or the game, is not known from the callers). Written from the callers only
// (Units/Characters/Character.cs, GOE/FireBall.cs). Nothing is drawn: the trails only keep their state.
using System.Collections.Generic;
using UnityEngine;

public class WeaponTrail : MonoBehaviour
{
    private float _fadeTime;
    private float _fadeLeft;

    /// <summary>False once a fade-out has run to its end.</summary>
    public bool Emitting { get; private set; } = true;

    /// <summary>
    /// Stops the trail over the given seconds (at the next frame for 0).
    /// </summary>
    public void FadeOut(float fadeTime)
    {
        _fadeTime = fadeTime;
        _fadeLeft = fadeTime;
        if (fadeTime <= 0f)
        {
            Emitting = false;
        }
    }

    /// <summary>Starts the trail again (used by TrailsCtrl.StartTrailsWithName).</summary>
    public void StartTrail()
    {
        _fadeTime = 0f;
        _fadeLeft = 0f;
        Emitting = true;
    }

    private void Update()
    {
        if (_fadeTime > 0f && Emitting)
        {
            _fadeLeft -= Time.deltaTime;
            if (_fadeLeft <= 0f)
            {
                Emitting = false;
            }
        }
    }
}

namespace Effects
{
    public class TrailsCtrl : MonoBehaviour
    {
        private readonly List<WeaponTrail> _trails = new List<WeaponTrail>();

        /// <summary>The trails this controller looks after.</summary>
        public List<WeaponTrail> Trails
        {
            get { return _trails; }
        }

        public void AddTrail(WeaponTrail trail)
        {
            if (trail != null && !_trails.Contains(trail))
            {
                _trails.Add(trail);
            }
        }

        public void RemoveTrail(WeaponTrail trail)
        {
            _trails.Remove(trail);
        }

        /// <summary>
        /// Starts again the trails on the child objects called trailName, taking them into the list. The two
        /// numbers are the trails' timing settings (0.1 and 1 at the game's only call); nothing is drawn, so
        /// they have no effect here.
        /// </summary>
        public void StartTrailsWithName(string trailName, float firstTime, float secondTime)
        {
            foreach (WeaponTrail trail in GetComponentsInChildren<WeaponTrail>())
            {
                if (trail.gameObject.name == trailName)
                {
                    AddTrail(trail);
                    trail.StartTrail();
                }
            }
        }
    }
}
