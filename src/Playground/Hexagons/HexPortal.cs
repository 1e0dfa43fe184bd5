/*
 * A portal tile that spins its effect object around the vertical axis each frame. While
 * highlighted, it plays selection particles in the colour of the current player.
 */
namespace Playground.Hexagons
{
    using Common;
    using UnityEngine;

    public class HexPortal : Hexagon
    {
        [SerializeField] private GameObject _rotatingEffect;
        [SerializeField] private ParticleSystem _defaultDarticles;
        [SerializeField] private ParticleSystem _onSelectedParticles;
        [SerializeField] private float _speed = 100;

        private Color _defaultParticlesColorTmp;

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Adds _speed degrees per second to the y angle. At 100 with a 0.02 s frame, the effect
        /// turns 2 degrees.
        /// </summary>
        private void Update()
        {
            this._rotatingEffect.transform.eulerAngles = new Vector3(
                                                this._rotatingEffect.transform.eulerAngles.x,
                                                this._rotatingEffect.transform.eulerAngles.y + this._speed * Time.deltaTime,
                                                this._rotatingEffect.transform.eulerAngles.z);
        }

        protected override void OnHighlightEnabled(valdetix.TouchManager.Selectable selectable, bool enabled)
        {
            if (enabled)
            {
                this._onSelectedParticles.Play();
                // The colour is set after Play and affects particles emitted from then on.
                this._onSelectedParticles.startColor = GameController.Get().PlayersController.GetActualPlayer.GetColor;
            }
            else
            {
                this._onSelectedParticles.Stop();
            }
        }
    }
}
