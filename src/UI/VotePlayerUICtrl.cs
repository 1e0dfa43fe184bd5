/*
 * Runs the starter sequence that reveals which player begins. Awake deactivates the object, so
 * Start, which timestamps the input delay and shows a random hint a second later, runs only once
 * the object is activated, as StartPlayerVoteVisual does. That call records the winner, plays Show
 * and starts a coroutine that waits for ProcessInput to accept input, then sets the player-count
 * material, triggers the winner's animation, hides the hints and waits for the End state. It then
 * deactivates the object, waits for any particles made by CreateStarterParticlesGOE to stop
 * flying, clears InProgress and destroys the object.
 */
using UnityEngine;
using System.Collections;
using valdetix;
using System.Collections.Generic;
using GOE;
using Actions;
using UnityEngine.UI;
using Units.Characters;

namespace UI
{
    public class VotePlayerUICtrl : MonoBehaviourExtend
    {
        [SerializeField]
        Animator _starterAnimator;
        [SerializeField]
        GameObject _starterColoredMeshObj;
        
        [SerializeField]
        Material _starter2PlayerMat;
        [SerializeField]
        Material _starter3PlayerMat;
        [SerializeField]
        Material _starter4PlayerMat;

        [SerializeField]
        Text _hintsText;

        [SerializeField]
        GameObject _clockPivot;

        [SerializeField]
        Camera _camera;

        [SerializeField]
        Animator _hintsAnimator;

        [SerializeField]
        GameObject _hintsPanel;

        /// <summary>
        /// Seconds after Start during which ProcessInput ignores calls.
        /// </summary>
        [SerializeField]
        float _touchIgnoringDelay = 1.0f;

        float _startingTime;

        /// <summary>
        /// Hashes of full Base Layer state paths, compared with layer 0's current nameHash.
        /// </summary>
        int
            _anmIdle        = Animator.StringToHash("Base Layer.Idle"),
            _anmEndState    = Animator.StringToHash("Base Layer.End"),
            _anmEndingState = Animator.StringToHash("Base Layer.EndAnimation"),
            _anmClosingLid  = Animator.StringToHash("Base Layer.ClosingLid");

        StarterParticles _starterParticlesGOE;
        /// <summary>
        /// Starts true and is cleared only by ProcessInput; the vote coroutine waits on it.
        /// </summary>
        bool _waitingForInput = true;

        public bool InProgress { get; private set; }

        public int WinnerId { get; private set; }

        public bool WaitingForInput
        {
            get
            {
                return _waitingForInput;
            }
        }

        public bool InIdle
        {
            get
            {
                return _starterAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmIdle;
            }
        }

        /// <summary>
        /// Needs WinnerId set by StartPlayerVoteVisual; it stores the spawned StarterParticles,
        /// which StarterParticlesFinished and the vote coroutine poll.
        /// </summary>
        public void CreateStarterParticlesGOE(GameObject clockHand)
        {
            // If several characters share WinnerId, the last one wins; if none do, setting
            // EndPosition below throws.
            Character[] characters = GameObject.Find("GObjects/Characters").GetComponentsInChildren<Character>();
            Character winnerChar = null;
            for (int i = 0; i < characters.Length; i++)
            {
                if (characters[i].PlayerId == WinnerId)
                {
                    winnerChar = characters[i];
                }
            }

            StarterParticles.Data particlesData = new StarterParticles.Data();
            // Maps the clock hand from this UI camera to the main camera through viewport
            // coordinates, so the particles start where the hand appears on screen, 1.5 units in
            // front of the main camera so they sit in view.
            Vector2 relativePos = _camera.WorldToViewportPoint(clockHand.transform.position);
            Camera camera = GameObject.Find("CameraController/pivot/Main Camera").GetComponent<Camera>();
            Vector3 handPos = camera.ViewportToWorldPoint(new Vector3(relativePos.x, relativePos.y, 1.5f));
            // The camera prefab becomes a sibling of the main camera at its pose, so it moves with
            // the camera's parent.
            GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/Common/StarterParticlesCamera"));
            RemoveCloneFromName(go);
            go.transform.parent = camera.transform.parent;
            go.transform.position = camera.transform.position;
            go.transform.rotation = camera.transform.rotation;
            particlesData.StartPosition = handPos;
            particlesData.EndPosition = winnerChar.transform.position;
            particlesData.PlayerId = WinnerId;

            // Result is read right after Push, so the effect object must exist once Push returns.
            StartGOEffect startGOEffect = new StartGOEffect("GOE_StarterParticles", GameObject.Find("GObjects").transform, Vector3.zero, particlesData);
            GameCtrl.Push(startGOEffect);

            StartGOEffectResult result = startGOEffect.Result as StartGOEffectResult;
            _starterParticlesGOE = result.EffectObject.GetComponent<StarterParticles>();
        }

        public void StartPlayerVoteVisual(int playersCount, int actualPlayer)
        {
            WinnerId = actualPlayer;
            gameObject.SetActive(true);
            _starterAnimator.SetTrigger("Show");
            StartForkCoroutine(StartPlayerVoteVisualCoroutine(playersCount, actualPlayer));
        }

        public bool IsInEndingAnimation()
        {
            return _starterAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmEndingState || 
                   _starterAnimator.GetCurrentAnimatorStateInfo(0).nameHash == _anmClosingLid;
        }

        /// <summary>
        /// False while no effect has been created, so it turns true only after
        /// CreateStarterParticlesGOE has run and the flying stops.
        /// </summary>
        public bool StarterParticlesFinished()
        {
            StarterParticles starterParticles = _starterParticlesGOE;
            if (starterParticles != null && 
                !starterParticles.FlyingParticlesActive)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts one call only, and none within _touchIgnoringDelay of Start: with Start at 3.0 s
        /// and a delay of 1.0, calls are dropped until timeSinceLevelLoad reaches 4.0.
        /// </summary>
        public void ProcessInput()
        {
            if (!_waitingForInput)
            {
                return;
            }

            if (_startingTime + _touchIgnoringDelay > Time.timeSinceLevelLoad)
            {
                return;
            }

            _waitingForInput = false;
        }

        void Awake()
        {
            gameObject.SetActive(false);
            _hintsPanel.SetActive(false);
        }

        void Start()
        {

            _startingTime = Time.timeSinceLevelLoad;

            StartForkCoroutine(StartHintsAnimation());
        }

        IEnumerator StartHintsAnimation()
        {
            // A scene name containing Level_ID gives the number after the first ID_, e.g.
            // Level_ID_12 gives 12, and that text must parse as an integer; other names pass -1 to
            // GetRandomHint.
            string levelName = Application.loadedLevelName;
            int level = -1;
            if (levelName.IndexOf("Level_ID") != -1)
            {
                level = int.Parse(levelName.Substring(levelName.IndexOf("ID_") + 3));
            }

            yield return new WaitForSeconds(1.0f);
            _hintsText.text = GetComponent<StarterHintsData>().GetRandomHint(level);
            _hintsPanel.SetActive(true);
            _hintsAnimator.SetTrigger("Show");
        }

        IEnumerator StartPlayerVoteVisualCoroutine(int playersCount, int actualPlayer)
        {
            InProgress = true;

            while (_waitingForInput)
            {
                yield return null;
            }

            // Only 2, 3 or 4 players change the material; other counts keep the current one while
            // the trigger still uses the count.
            Renderer renderer = _starterColoredMeshObj.GetComponent<Renderer>();
            if (playersCount == 2)
            {
                renderer.sharedMaterial = _starter2PlayerMat;
            }
            else if (playersCount == 3)
            {
                renderer.sharedMaterial = _starter3PlayerMat;
            }
            else if (playersCount == 4)
            {
                renderer.sharedMaterial = _starter4PlayerMat;
            }

            // E.g. 3 players with player 1 starting fires Start_3players_1.
            _starterAnimator.SetTrigger("Start_" + playersCount + "players_" + actualPlayer);
            _hintsAnimator.SetTrigger("Hide");

            yield return new WaitForSeconds(0.2f);
            while (_starterAnimator.GetCurrentAnimatorStateInfo(0).nameHash != _anmEndState)
            {
                yield return null;
            }
            gameObject.SetActive(false);

            // With no particle effect created, this loop ends at once.
            while (_starterParticlesGOE != null && _starterParticlesGOE.FlyingParticlesActive)
            {
                yield return null;
            }

            // InProgress stays true through the particles wait, so callers polling it see the
            // whole sequence end.
            InProgress = false;
            Destroy(gameObject);
        }
    }
}
