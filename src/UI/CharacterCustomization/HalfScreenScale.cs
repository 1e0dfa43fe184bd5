/*
 * Shrinks this object according to its horizontal screen position: it is full size at the screen
 * centre and smallest at either edge.
 */
using valdetix;
using UnityEngine;

namespace UI.CharacterCustomization 
{
    public class HalfScreenScale : MonoBehaviourExtend
    {
        [SerializeField]
        private Camera _cam = null;

        private Vector3 _scaleOrigin;
        
        [SerializeField]
        private float _scaleDelta = 0.4f;

        private float _halfScreenFactor = -1f;
        public float HalfScreenFactor
        {
            get
            {
                return _halfScreenFactor;
            }
        }

        void Start() 
        {
            _scaleOrigin = gameObject.transform.localScale;
        }

        void Update() 
        {
            // Folds viewport x so both halves measure distance from the nearest edge, then doubles
            // it; for example, x 0.75 gives 0.25, then 0.5.
            float screenPosFactorTemp = _cam.WorldToViewportPoint( gameObject.transform.position ).x; // if we are on left side the value = 0, on right side = 1

            if( screenPosFactorTemp > 0.5f ) // is on the right side
            {
                screenPosFactorTemp -= 1;
                screenPosFactorTemp = Mathf.Abs( screenPosFactorTemp );
            }

            screenPosFactorTemp *= 2;

            // The initial -1 lies outside the 0 to 1 range seen on screen, so the first Update on
            // screen sets a scale. Later frames skip the work while the factor is unchanged.
            if( _halfScreenFactor == screenPosFactorTemp )
            {
                return;
            }

            // Every axis shrinks by (1 - factor) × origin.x × _scaleDelta. With an origin of 1 and
            // a delta of 0.4, a factor of 0.5 gives 0.8, and an edge gives 0.6.
            gameObject.transform.localScale = new Vector3(  _scaleOrigin.x - ( ( 1f - screenPosFactorTemp ) * ( _scaleOrigin.x * _scaleDelta ) ), 
                                                            _scaleOrigin.y - ( ( 1f - screenPosFactorTemp ) * ( _scaleOrigin.x * _scaleDelta ) ), 
                                                            _scaleOrigin.z - ( ( 1f - screenPosFactorTemp ) * ( _scaleOrigin.x * _scaleDelta ) ) );


            _halfScreenFactor = screenPosFactorTemp;
        }
    }
}
