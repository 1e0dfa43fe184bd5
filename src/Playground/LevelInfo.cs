/*
 * Awake sets the alpha of the listed sprites to zero and keeps their colour channels. Each
 * LateUpdate copies the pivot's position and rotation, so SetPivot must run before the first frame
 * ends. A coroutine waits until the local scale reaches zero, then destroys the registered camera
 * object and this object.
 */
namespace Playground
{
    using Common;
    using Playground.Hexagons;
    using System.Collections.Generic;
    using UnityEngine;

    public class LevelInfo : valdetix.MonoBehaviourExtend
    {
        public GameObject _cameraObjForDestroy;
        public Transform _pivot;

        [SerializeField] private List<SpriteRenderer> _sprites;

        #region Accessors
        public void SetCameraForDestroy(GameObject cameraObj)
        {
            this._cameraObjForDestroy = cameraObj;
        }

        public void SetPivot(Transform pivot)
        {
            this._pivot = pivot;
        }
        #endregion

        #region UNITY CALLS
        private void Awake()
        {
            for (int i = 0; i < this._sprites.Count; i++)
            {
                this._sprites[i].color = new Color(
                    this._sprites[i].color.r,
                    this._sprites[i].color.g,
                    this._sprites[i].color.b,
                    0f);
            }
        }

        private void Start()
        {
            this.StartForkCoroutine(this.DelayedDestroyCoroutine());
        }

        private void LateUpdate()
        {
            this.transform.position = this._pivot.transform.position;
            this.transform.rotation = this._pivot.transform.rotation;
        }

        /// <summary>
        /// Vector3 inequality in Unity uses a small tolerance, so the wait ends once the scale is
        /// within that tolerance of zero.
        /// </summary>
        private System.Collections.IEnumerator DelayedDestroyCoroutine()
        {
            while(this.gameObject.transform.localScale != Vector3.zero)
            {
                yield return null;
            }

            Destroy(this._cameraObjForDestroy);
            Destroy(this.gameObject);
        }
        #endregion
    }
}
