/*
 * Shows an ice-encasing effect whose edges each fire a sound and a particle burst when they finish
 * growing or, after Defrost, finish shrinking. Start gathers the edges and edge particles into
 * separate create and defrost lists, and Update works through whichever set matches the phase.
 * Defrost runs once: it triggers the animator, waits for its End state, hides the visual and ends
 * the effect two seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using valdetix;

namespace GOE
{
    public class Freeze : GOEffect
    {
        [SerializeField] private GameObject _visual;
        [SerializeField] private GameObject _shadow;
        [SerializeField] private ParticleSystem _defrostPrticles;
        [SerializeField] private ParticleSystem _snowParticles;
        [SerializeField] private List<ParticleSystem> _edgeParticles;
        private List<ParticleSystem> _edgeParticlesCreate;
        private List<ParticleSystem> _edgeParticlesDefrost;
        private List<GameObject> _iceEdgesCreate;
        private List<GameObject> _iceEdgesDefrost;

        /// <summary>
        /// This is a full-path hash compared against nameHash, so it must match the layer-qualified
        /// state name.
        /// </summary>
        private int _anmEndState = Animator.StringToHash("Base Layer.End");
        private bool _defrost;

        public void Defrost()
        {
            if (_defrost) return;

            _defrost = true;
            StartForkCoroutine(DefrostCoroutine());
        }

        private void Start()
        {
            _iceEdgesCreate = new List<GameObject>();
            _iceEdgesDefrost = new List<GameObject>();

            _edgeParticlesCreate = new List<ParticleSystem>();
            _edgeParticlesDefrost = new List<ParticleSystem>();

            for (var i = 0; i < _edgeParticles.Count; i++)
            {
                _edgeParticlesCreate.Add(_edgeParticles[i]);
                _edgeParticlesDefrost.Add(_edgeParticles[i]);
            }

            // Only the first child of _visual is scanned, and its direct children are taken as the
            // ice edges in hierarchy order.
            var visualModel = _visual.transform.GetChild(0).gameObject;

            for (var i = 0; i < visualModel.transform.childCount; i++)
            {
                _iceEdgesCreate.Add(visualModel.transform.GetChild(i).gameObject);
                _iceEdgesDefrost.Add(_iceEdgesCreate[i]);
            }

            _snowParticles.Play();
        }

        private void Update()
        {
            if (_defrost)
            {
                for (var i = 0; i < _iceEdgesDefrost.Count; i++)
                {
                    if (_iceEdgesDefrost[i].transform.localScale.x <= 0.011f)
                    {
                        GameCtrl.Push(new Actions.StartSfx("FreezeEdgeReached"));
                        if (_edgeParticlesDefrost.Count > 0)
                        {
                            // Particles are used in list order, not paired with the edge, so the
                            // first edge to finish gets the first particle system.
                            _edgeParticlesDefrost[0].Play();
                            _edgeParticlesDefrost.RemoveAt(0);
                        }
                        // Removing the matched edge and breaking handles at most one edge per
                        // frame. It also keeps the loop index valid after RemoveAt.
                        _iceEdgesDefrost.RemoveAt(i);
                        break;
                    }
                }
            } else
            {
                for (var i = 0; i < _iceEdgesCreate.Count; i++)
                {
                    // Unity's Vector3 == allows a tiny tolerance, so a scale that is very close to
                    // one also counts as fully grown.
                    if (_iceEdgesCreate[i].transform.localScale == Vector3.one)
                    {
                        GameCtrl.Push(new Actions.StartSfx("FreezeEdgeReached"));
                        if (_edgeParticlesCreate.Count > 0)
                        {
                            _edgeParticlesCreate[0].Play();
                            _edgeParticlesCreate.RemoveAt(0);
                        }
                        _iceEdgesCreate.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        private IEnumerator DefrostCoroutine()
        {
            _defrostPrticles.Play();
            _snowParticles.Stop();
            _animator.SetTrigger("Defrost");
            _shadow.SetActive(false);

            // Waiting a frame lets the Defrost trigger take effect before the state hash is
            // polled.
            yield return new WaitForEndOfFrame();
            while (_animator.GetCurrentAnimatorStateInfo(0).nameHash != _anmEndState)
            {
                yield return null;
            }
            _visual.SetActive(false);

            yield return new WaitForSeconds(2f);

            OnEffectEnd();
        }
    }
}
