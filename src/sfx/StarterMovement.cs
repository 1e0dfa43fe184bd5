/*
 * Plays sound effects and particles for the starter object and tracks which way it moves. Sounds
 * are requested by pushing StartSfx actions to GameCtrl, and particles come from the vote player
 * controller at the clock hand. Each frame while that controller waits for input, Update compares
 * the moving object's x with the previous frame's to set a direction.
 */
using UnityEngine;
using valdetix;
using valdetix.TouchManager;
using UI;
using Actions;


namespace sfx
{
public class StarterMovement : MonoBehaviourExtend
{

    [SerializeField]
    private VotePlayerUICtrl _votePlayerCtrl = null;

    [SerializeField]
    private GameObject _starterMovingObj = null;
    
    [SerializeField]
    private GameObject _clockHand = null;

    private int _tickSfxCounter = 0;
    private enum Direction {UNDEFINED, LEFT, RIGHT}
    private Direction _direction = Direction.UNDEFINED;
    /// <summary>
    /// Starts as the zero vector, so the first compared frame measures from the origin.
    /// </summary>
    private Vector3 _previousPosition;

    public void StartParticles()
    {
        _votePlayerCtrl.CreateStarterParticlesGOE(_clockHand);
        
    }
   
    public void SwingEvent()
    {
        // Alternates Starter_Tick_0 and Starter_Tick_1 by the counter's parity.
        GameCtrl.Push(new StartSfx("Starter_Tick_" + (_tickSfxCounter % 2)));
        ++_tickSfxCounter;
    }

    public void LidClick()
    {
        GameCtrl.Push(new StartSfx("Starter_OpenLid"));
    }

	void Update () {
        if (!_votePlayerCtrl.WaitingForInput)
        {
            return;
        }
        Vector3 currentPosition = _starterMovingObj.transform.position;
        if(_direction == Direction.UNDEFINED) {
            if(currentPosition.x > _previousPosition.x) {
                _direction = Direction.LEFT;
            } else if(currentPosition.x < _previousPosition.x){
                _direction = Direction.RIGHT;
            }
        } else {
            if(currentPosition.x > _previousPosition.x && _direction == Direction.RIGHT) {
                _direction = Direction.LEFT;
            } else if(currentPosition.x < _previousPosition.x && _direction == Direction.LEFT) {
                _direction = Direction.RIGHT;
            };
        }

        _previousPosition = _starterMovingObj.transform.position;

    }

}
}
