/*
 * Shows one player's figure on the customization screen and swaps its character model and weapon
 * when products are used. Start registers two global message listeners, builds the figure from the
 * character and weapon stored for _playerId, and may announce itself as selected. Every view hears
 * each selection broadcast: the named view scales up and switches to highlight materials, and the
 * others scale down and revert. Product messages act only on the selected view, and each swap
 * reloads per-player materials and writes the new name back to AppStoreKit. _characterModel and
 * _weaponLocator are cached lookups that are re-read with forced set to true after a swap.
 */
using System.Collections;
using valdetix;
using valdetix.Sys;
using UnityEngine;

using Actions;
using Common;

namespace UI.CharacterCustomization 
{
    public class CharacterView : MonoBehaviourExtend
    {
        /// <summary>
        /// Also picks the material variants, which are child objects named after this number, such
        /// as "2" and "2_Highlight" for player 2.
        /// </summary>
        [SerializeField]
        private int _playerId = 0;
        
        [SerializeField]
        private Animator _animator = null;

        /// <summary>
        /// When set, Start broadcasts the selection with firstSelectOnStart true, so Select plays
        /// no click sound for it.
        /// </summary>
        [SerializeField]
        private bool _selectOnStart = false;
        
        [SerializeField]
        private GameObject _ItemsPickerContent = null;
        
        [SerializeField]
        private ParticleSystem _starsParticles = null;

        /// <summary>
        /// The selected target is 1.2 times the original scale. Each frame the coroutines close 10
        /// × deltaTime of the remaining gap, which is about a sixth per frame at 60 fps.
        /// </summary>
        private float _selectedScaleDelta = 1.2f;
        private float _selectedScaleLerpFactor = 10.0f;
        
        private GameObject _modelLocator = null;
        private GameObject _weaponLocator = null;
        
        /// <summary>
        /// Captured in Start from the model already in the container, before any swap; the
        /// scale-down coroutine returns to these values.
        /// </summary>
        private Vector3 _modelLocalScaleOrigin;
        private Vector3 _modelLocalPositionOrigin;
        private Vector3 _shadowLocalScaleOrigin;
        
        private GameObject _characterModel = null;
        
        /// <summary>
        /// _shadowObjOrigin is the hidden "shadow" renderer inside the character model, while
        /// _shadowObjUsed is the "shadow" under ModelLocator that the coroutines scale.
        /// </summary>
        private GameObject _shadowObjOrigin;
        private GameObject _shadowObjUsed;
        
        /// <summary>
        /// The first OnDisable is skipped, so no change messages go out for it.
        /// </summary>
        private bool _skipFirstOnDisable = true;

        public bool Selected { get; private set; }

        public int PlayerId
        {
            get
            {
                return _playerId;
            }
        }

        private bool _messagesRegistered = false;
        private bool _selectOnStartSfx = false; // adding this because of not considering selecting on start there

        private Material _characterMaterialNormal;
        private Material _characterMaterialHighlight;
        private Material _weaponMaterialNormal;
        private Material _weaponMaterialHighlight;

        public void SendSelectMessage()
        {
            SendSelectMessage( false );
        }

        /// <summary>
        /// Every listening view, this one included, gets the message and decides in
        /// CustomizationViewSelected whether it is the target.
        /// </summary>
        public void SendSelectMessage( bool firstSelectOnStart )
        {
            MessengerGlobal<CharacterView, bool>.Broadcast( "CUSTOMIZATION_CHARACTER_VIEW_SELECTED", this, firstSelectOnStart );
        }

        void Start() 
        {
            MessengerGlobal<CharacterView, bool>.AddListener( "CUSTOMIZATION_CHARACTER_VIEW_SELECTED", CustomizationViewSelected );
            MessengerGlobal<InAppProduct, bool>.AddListener( "CUSTOMIZATION_USE_PRODUCT", UseProduct );
            _messagesRegistered = true;

            // The model already under the container is read first, so its scale becomes the
            // resting size for every later model.
            GameObject modelJarvin = CharacterModel( true );
            _modelLocalScaleOrigin = modelJarvin.transform.localScale;
            _modelLocalPositionOrigin = ModelLocator().transform.localPosition;

            // Needs a picker product whose model name equals the stored name; otherwise the lookup
            // returns null and Unity's Instantiate throws.
            GameObject characterToConnect = (GameObject) Instantiate( GetModelFromItemsPicker( AppStoreKit.Instance.GetActualCharacter( _playerId ) ) );
            RemoveCloneFromName( characterToConnect );
            // Because it is forced, the new model replaces the existing one even when both carry
            // the same name.
            AttachCharacter( characterToConnect, true, false ); //true - to force attachement/copy of transform
            _shadowLocalScaleOrigin = _shadowObjUsed.transform.localScale;
                        
            GameObject weaponToConnect = (GameObject)Instantiate( GetModelFromItemsPicker( AppStoreKit.Instance.GetActualWeapon( _playerId ) ) );
            RemoveCloneFromName(weaponToConnect);
            AttachWeapon( weaponToConnect, false );

            // Waits a random 0 to 1.5 seconds before the "Start" trigger, so each view's idle
            // animation begins at its own moment.
            StartForkCoroutine( StartDelayedIdleAnimation() );

            if( _selectOnStart )
            {
                SendSelectMessage( true );
            }
        }

        private void OnDestroy()
        {
            if( _messagesRegistered )
            {
                MessengerGlobal<CharacterView, bool>.RemoveListener( "CUSTOMIZATION_CHARACTER_VIEW_SELECTED", CustomizationViewSelected );
                MessengerGlobal<InAppProduct, bool>.RemoveListener( "CUSTOMIZATION_USE_PRODUCT", UseProduct );
            }
        }

        // send data for dynamically changed character - the localizatin and parenthood not be set up again at next "Start"
        void OnDisable() 
        {
            // Later disables broadcast the names of the models now on the figure. If either model
            // is missing, the method returns before broadcasting and before StopAllCoroutines.
            if (_skipFirstOnDisable)
            {
                _skipFirstOnDisable = false;
                return;
            }

            if( WeaponModel( false) == null || CharacterModel( false) == null )
            {
                return;
            }

            string characterName = CharacterModel( false).name;
            string weaponName = WeaponModel( false).name;

            MessengerGlobal<int, string, bool>.Broadcast( "CUSTOMIZATION_CHARACTER_CHANGED", PlayerId, characterName, true ); // true - we wanna save it for real
            MessengerGlobal<int, string >.Broadcast( "CUSTOMIZATION_WEAPON_CHANGED", PlayerId, weaponName );


            StopAllCoroutines();
        }

        private IEnumerator StartDelayedIdleAnimation() 
        {
            yield return new WaitForSeconds( Random.Range( 0f, 1.5f ) );
            _animator.SetTrigger( "Start" );
        }

        /// <summary>
        /// Each view receives every product message, and only the selected one reacts.
        /// </summary>
        private void UseProduct( InAppProduct product, bool justPurchased ) 
        {
            if(!Selected)
            {
                return;
            }

            GameObject productModel = product.ProductModel();

            switch( product.GetProductType )
            {
                case InAppProduct.ProductType.CHARACTER:
                
                    // RemoveCloneFromName has to run before attaching, because the name builds the
                    // material path and is compared with the current model's name.
                    GameObject newCharacterObj = (GameObject)Instantiate( productModel );
                    RemoveCloneFromName(newCharacterObj);
                    GameCtrl.Push( new StartSfx("Button_Click") );
                    // Not forced, so a model with the same name is destroyed and the figure stays,
                    // though the sound, particles and trigger around this call still run. After a
                    // real swap, _animator points at the new model, so the trigger reaches it.
                    AttachCharacter( newCharacterObj, false, true );
                    
                    if( justPurchased )
                    {
                        _starsParticles.Play();
                    }
                    _animator.SetTrigger( "CharacterChanged" );
                    break;
                
                case InAppProduct.ProductType.WEAPON:
                
                    GameObject prevWeaponObj = WeaponModel( false );
                    GameObject newWeaponObj = (GameObject) Instantiate( productModel );
                    RemoveCloneFromName(newWeaponObj);
                    
                    // dont upgrade the same
                    if( prevWeaponObj != null && newWeaponObj.name == prevWeaponObj.name ) 
                    {
                        // A weapon with the same name as the current one is dropped at once, with
                        // no sound or trigger.
                        Destroy( newWeaponObj );
                        Resources.UnloadUnusedAssets();
                        break;
                    }

                    GameCtrl.Push( new StartSfx("Button_Click") );
                    // Uses highlight materials because only a selected view gets here. The
                    // previous weapon is destroyed only after the new one is attached.
                    AttachWeapon( newWeaponObj, true );
                    if( justPurchased )
                    {
                        _starsParticles.Play();
                    }
                    if( prevWeaponObj != null )
                    {
                        Destroy( prevWeaponObj );
                        Resources.UnloadUnusedAssets();
                    }
                    _animator.SetTrigger( "WeaponChanged" );

                    break;

                case InAppProduct.ProductType.HEAD_ITEM:
                
                    break;
            }

        }

        /// <summary>
        /// Parents the weapon to the hand locator with a zeroed local transform. It then loads
        /// "Prefabs/Common/Materials/Weapons/" + name + "Materials" (a weapon named X loads
        /// "XMaterials") and takes the renderer materials from the children named by PlayerId.
        /// </summary>
        private void AttachWeapon( GameObject weaponObj, bool userHighlightMaterial ) 
        {
            weaponObj.transform.parent = WeaponLocator(true).transform;
            weaponObj.transform.localPosition = Vector3.zero;
            weaponObj.transform.localScale = Vector3.one;
            weaponObj.transform.localRotation = Quaternion.identity;
            
            GameObject materialObj = (GameObject)Instantiate( Resources.Load("Prefabs/Common/Materials/Weapons/" + weaponObj.name + "Materials") );
            // Renderer.material returns a per-renderer copy, so these materials stay usable after
            // materialObj is destroyed below.
            _weaponMaterialNormal = materialObj.transform.Find( "" + PlayerId ).GetComponent<Renderer>().material;
            _weaponMaterialHighlight = materialObj.transform.Find( "" + PlayerId + "_Highlight").GetComponent<Renderer>().material;
            ApplyWeaponMaterials( weaponObj, userHighlightMaterial ? _weaponMaterialHighlight : _weaponMaterialNormal );
            Destroy( materialObj );

            // Records the weapon under this player; AttachCharacter also calls this, storing the
            // same name again.
            AppStoreKit.Instance.SetActualWeapon( PlayerId, weaponObj.name );
        }

        /// <summary>
        /// Reads the current weapon and character before anything moves, because both lookups
        /// depend on the model under the container.
        /// </summary>
        private void AttachCharacter( GameObject characterObj, bool forced, bool useHighlightMaterial ) 
        {
            GameObject weaponGameObject = WeaponModel(false);
            GameObject currentCharacter = CharacterModel(false);
            if( characterObj.name == currentCharacter.name && !forced )
            {
                Destroy( characterObj );
                return;
            }

            // The new model takes the old one's parent and local transform.
            CopyTransform( currentCharacter.transform, characterObj.transform );
            // The old model leaves the container now rather than at Destroy, which Unity defers to
            // the end of the frame. That way CharacterModel(true), both inside AttachWeapon and
            // below, finds the new model as the container's first child.
            currentCharacter.transform.parent = gameObject.transform.parent;
            
            // The old model's controller is carried over, and from here the view drives the new
            // model's Animator.
            characterObj.GetComponent<Animator>().runtimeAnimatorController = currentCharacter.GetComponent<Animator>().runtimeAnimatorController;
            _animator = characterObj.GetComponent<Animator>();

            // This is ModelLocator's own "shadow", not the one inside the model; it is the object
            // the scale coroutines resize.
            _shadowObjUsed = ModelLocator().transform.Find( "shadow").gameObject;

            GameObject materialObj = (GameObject) Instantiate( Resources.Load( "Prefabs/Common/Materials/Characters/" + characterObj.name + "Materials" ) );
            _characterMaterialNormal = materialObj.transform.Find( "" + PlayerId ).GetComponent<Renderer>().material;
            _characterMaterialHighlight = materialObj.transform.Find( "" + PlayerId + "_Highlight" ).GetComponent<Renderer>().material;
            // Character material prefabs also hold a "Shadow" child, used for the model's own
            // shadow renderer.
            Material shadowMat = materialObj.transform.Find( "Shadow" ).GetComponent<Renderer>().material;

            ApplyCharacterMaterials( characterObj, useHighlightMaterial ? _characterMaterialHighlight : _characterMaterialNormal, shadowMat );

            Destroy( materialObj );


            // The old weapon moves onto the new model's hand with matching materials; if there is
            // no weapon, the new model gets none.
            if( weaponGameObject != null )
            {
                AttachWeapon( weaponGameObject, useHighlightMaterial );
            }
            
            Destroy( currentCharacter );
            Resources.UnloadUnusedAssets();

            // Refreshes both caches so that later non-forced lookups return the new model and
            // hand.
            CharacterModel( true );
            WeaponLocator( true );

            AppStoreKit.Instance.SetActualCharacter( PlayerId, characterObj.name );
        }

        private void CustomizationViewSelected( CharacterView characterView, bool selectOnStart )
        {
            // The flag is held only while Select runs, so the start-up selection plays no click.
            _selectOnStartSfx = selectOnStart;
            if( this == characterView ) 
            {
                Select();
            } 
            else 
            {
                Deselect();
            }
            _selectOnStartSfx = false;
        }

        /// <summary>
        /// Each renderer named "shadow" inside the model is hidden and remembered, and it receives
        /// shadow when that is non-null; all other renderers get material. GetComponentsInChildren
        /// skips inactive objects by default, so after the first call the hidden shadow is no
        /// longer found.
        /// </summary>
        private void ApplyCharacterMaterials( GameObject characterObj, Material material, Material shadow ) 
        {
            Renderer[] meshRenderers = characterObj.GetComponentsInChildren<Renderer>();
            for( int i = 0; i < meshRenderers.Length; i ++ )
            {
                if( meshRenderers[ i ].gameObject.name == "shadow" )
                {
                    _shadowObjOrigin = meshRenderers[ i ].gameObject;
                    _shadowObjOrigin.gameObject.SetActive( false );
                }
                
                if( meshRenderers[ i ].gameObject.name == "shadow" && shadow != null )
                {
                    meshRenderers[ i ].material = shadow;
                }
                else if( meshRenderers[ i ].gameObject.name != "shadow" )
                {
                    meshRenderers[ i ].material = material;
                }
            }
        }

        private void ApplyWeaponMaterials( GameObject weaponObj, Material material ) 
        {
            Renderer[] meshRenderers = weaponObj.GetComponentsInChildren<Renderer>();
            for( int i = 0; i < meshRenderers.Length; i ++) 
            {
                meshRenderers[ i ].material = material;
            }
        }

        private void Select() 
        {
            // Selecting an already selected view does nothing, so there is no second sound or
            // coroutine.
            if( Selected ) 
            {
                return;
            }


            if( !_selectOnStartSfx )
            {
                GameCtrl.Push( new StartSfx("Button_Click") );
            }

            // Selected is set before the coroutine starts, so a running scale-down loop sees it
            // and stops.
            Selected = true;
            GameObject characterObj = CharacterModel(false);
            StartForkCoroutine( CharacterModelScaleUpCoroutine() );

            _animator.SetTrigger( "CharacterSelected" );
            ApplyCharacterMaterials( characterObj, _characterMaterialHighlight, null );
            ApplyWeaponMaterials( WeaponModel(false), _weaponMaterialHighlight );
        }

        private void Deselect() 
        {
            if( !Selected ) 
            {
                return;
            }

            Selected = false;
            GameObject characterObj = CharacterModel(false);
            StartForkCoroutine( CharacterModelScaleDownCoroutine() );
            ApplyCharacterMaterials( characterObj, _characterMaterialNormal, null );
            ApplyWeaponMaterials( WeaponModel(false), _weaponMaterialNormal );
        }

        private void CopyTransform( Transform source, Transform destination ) 
        {
            // The parent is set first, so the local values that follow are read in the same space
            // as the source's.
            destination.parent = source.parent;
            destination.localPosition = source.localPosition;
            destination.localScale = source.localScale;
            destination.localRotation = source.localRotation;
        }
        
        private GameObject GetModelFromItemsPicker( string name ) 
        {
            // Only products on active objects are found. The first model with a matching name
            // wins, and null means no match.
            InAppProduct[] products = _ItemsPickerContent.GetComponentsInChildren<InAppProduct>();
            for( int i = 0; i < products.Length; i ++ ) 
            {
                if( products[ i ].ProductModel().name == name ) 
                {
                    return products[ i ].ProductModel();
                }
            }

            return null;
        }

        private GameObject CharacterModel(bool forced) 
        {
            // Without forced, the cached model is kept even after a swap; forced re-reads the
            // first child of "3DContainer".
            if( _characterModel == null || forced ) 
            {
                _characterModel = ModelLocator().transform.Find( "3DContainer").GetChild(0).gameObject;
            }

            return _characterModel;
        }

        private GameObject ModelLocator() 
        {
            if( _modelLocator == null ) 
            {
                _modelLocator = transform.Find( "ModelLocator" ).gameObject;
            }

            return _modelLocator;
        }

        private GameObject WeaponModel(bool forced) 
        {
            Transform weaponTransform = null;
            // forced is passed on, which refreshes the character and hand caches too. The first
            // child of the hand counts as the weapon, and an empty hand gives null.
            if( WeaponLocator( forced ).transform.childCount != 0 ) 
            {
                weaponTransform = WeaponLocator( forced ).transform.GetChild( 0 );
                return weaponTransform.gameObject;
            }

            return null;
        }
        
        private GameObject WeaponLocator(bool forced) 
        {
            if( _weaponLocator == null || forced ) 
            {
                _weaponLocator = CharacterModel( forced ).transform.Find( "Root/HIPS/spine/chest/shoulders_R/arm_R/forearm_R/hand_loc_R" ).gameObject; // the wrong name should be here but well..
            }

            return _weaponLocator;
        }

        //
        // Coroutines
        //
        private IEnumerator CharacterModelScaleDownCoroutine() 
        {
            while( true ) 
            {
                // Vector3.Lerp clamps its factor to 1, so at a deltaTime of 0.1 s or more the
                // values jump straight to their targets. For example, a deltaTime of 0.02 moves
                // each value 0.2 of the way.
                CharacterModel(false).transform.localScale = Vector3.Lerp( CharacterModel(false).transform.localScale, _modelLocalScaleOrigin, _selectedScaleLerpFactor * Time.deltaTime );
                ModelLocator().transform.localPosition = Vector3.Lerp( ModelLocator().transform.localPosition, _modelLocalPositionOrigin, _selectedScaleLerpFactor * Time.deltaTime );
                _shadowObjUsed.transform.localScale = Vector3.Lerp( _shadowObjUsed.transform.localScale, _shadowLocalScaleOrigin, _selectedScaleLerpFactor * Time.deltaTime );

                // Only the model's scale decides when to stop; the position and shadow stay
                // wherever they are on that frame.
                float distance = Vector3.Distance( CharacterModel(false).transform.localScale, _modelLocalScaleOrigin );

                if( distance < 0.1f )
                {
                    break;
                }

                // A new Select ends this loop so the scale-up can take over.
                if( Selected ) 
                {
                    break;
                }
                
                yield return null;
            }
        }

        private IEnumerator CharacterModelScaleUpCoroutine() 
        {
            // The selected figure moves 150 units toward negative local z.
            Vector3 position = new Vector3( _modelLocalPositionOrigin.x, _modelLocalPositionOrigin.y, _modelLocalPositionOrigin.z - 150f );
            while( true ) 
            {
                // For example, an original scale of (1,1,1) gives a target of (1.2,1.2,1.2).
                CharacterModel(false).transform.localScale = Vector3.Lerp( CharacterModel(false).transform.localScale, _modelLocalScaleOrigin * _selectedScaleDelta, _selectedScaleLerpFactor * Time.deltaTime );
                ModelLocator().transform.localPosition = Vector3.Lerp( ModelLocator().transform.localPosition, position, _selectedScaleLerpFactor * Time.deltaTime );
                _shadowObjUsed.transform.localScale = Vector3.Lerp( _shadowObjUsed.transform.localScale, _shadowLocalScaleOrigin * _selectedScaleDelta, _selectedScaleLerpFactor * Time.deltaTime );

                // Stops when the figure's scale comes within 0.1 of the enlarged size, or when the
                // view is deselected.
                float distance = Vector3.Distance( CharacterModel(false).transform.localScale, _modelLocalScaleOrigin * _selectedScaleDelta );

                if( distance < 0.1f )
                {
                    break;
                }

                if( !Selected ) 
                {
                    break;
                }

                yield return null;
            }

            yield break;
        }
    }
}
