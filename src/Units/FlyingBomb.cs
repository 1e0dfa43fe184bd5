/*
 * Flies a player-coloured bomb along a two-point iTween path, either to a castle's bomb locator or
 * a short way ahead, and reports the impact to the castle on arrival. ExternalInit should run
 * first. It picks the player's material and counts that player's bombs in the bombs container, and
 * that count selects the castle locator and is passed to the impact handler. IsFlying stays true
 * from StartFlying until iTween calls OnMovementEnd.
 */
namespace Units
{
    using Common;
    using valdetix;
    using Playground;
    using System.Collections.Generic;
    using Units.Collectables;
    using UnityEngine;

    public class FlyingBomb : MonoBehaviourExtend
    {
        [SerializeField]
        List<Material> _playerMaterials;

        [SerializeField]
        float _speed = 2.0f;

        [SerializeField]
        Renderer _renderer;

        [SerializeField]
        List<ParticleSystem> _taleParticles;

        [SerializeField]
        List<ParticleSystem> _burnOutParticles;

        bool _isFlying;
        /// <summary>
        /// Accumulated in ExternalInit, starting from 0 on a new component.
        /// </summary>
        int _remainingBombsCount;
        Vector3 _targetPosition;
        Castle _targetedCastle;

        public bool IsFlying
        {
            get
            {
                return this._isFlying;
            }
        }

        /// <summary>
        /// Setup Flying bomb external
        /// </summary>
        public void ExternalInit(int playerId)
        {
            // playerId is used directly as an index into the material list, so the list needs an
            // entry for every player id.
            _renderer.material = _playerMaterials[playerId];
            GameObject container = GameController.Get().BombsContainer;
            Bomb[] bombs = container.GetComponentsInChildren<Bomb>();
            for (int i = 0; i < bombs.Length; i++)
            {
                if (bombs[i].PlayerId == playerId)
                {
                    _remainingBombsCount++;
                }
            }
        }

        /// <summary>
        /// Starting the fly to specified target
        /// is targetedCastle is null, then the near placd is chosen
        /// </summary>
        public void StartFlying(Castle targetedCastle)
        {
            if (_isFlying)
            {
                return;
            }
            _targetedCastle = targetedCastle;
            List<Vector3> path = new List<Vector3>();
            path.Add(transform.position);

            if (_targetedCastle != null)
            {
                // The castle picks the landing point from the bomb count.
                path.Add(_targetedCastle.ActualBombLocator(_remainingBombsCount).transform.position);
            }
            else
            {
                // An untargeted flight ends 5 units ahead horizontally and forward.y units up;
                // from (0, 2, 0) facing +z, the end point is (0, 2, 5).
                Vector3 direction = transform.forward;
                direction = Vector3.Normalize(direction);
                path.Add(new Vector3(transform.position.x + (direction.x * 5), transform.position.y + (direction.y * 1), transform.position.z + (direction.z * 5)));
            }

            // _speed is passed as iTween's duration, so a larger value makes the flight slower.
            // OnMovementEnd is called by name when the path finishes.
            iTween.MoveTo(gameObject, iTween.Hash("path", path.ToArray(), "easetype", iTween.EaseType.easeInOutSine, "time", _speed, "oncomplete", "OnMovementEnd"));
            for (int i = 0; i < _taleParticles.Count; i++)
            {
                _taleParticles[i].Play();
            }
            _isFlying = true;
        }

        void OnMovementEnd()
        {
            // An untargeted flight only clears the flag, with no impact reported.
            if (_targetedCastle != null)
            {
                _targetedCastle.ProcessBombImpact(_remainingBombsCount, this.transform.position);
            }
            _isFlying = false;
        }
    }
}
