/*
 * Tracks whose turn it is. Each Player has a move budget, and ProcessMove spends one move of the
 * current player. When the budget runs out or time is up, the turn passes to the next player in
 * list order, wrapping to the first. After every move it broadcasts a message and pushes follow-up
 * actions onto GameCtrl. StartWithPlayer must run before ProcessMove, because the current player
 * is unset until then.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Actions;
using valdetix;

namespace Common
{
    public class PlayersController : MonoBehaviourExtend
    {
        #region Variables
        public List<Player> Players;

        /// <summary>
        /// Null until StartWithPlayer assigns it.
        /// </summary>
        private Player _actualPlayer;        
        #endregion

        public Player GetActualPlayer
        {
            get
            {
                return _actualPlayer;
            }
        }

        #region Interface
        public void ProcessMove(bool timeIsUp)
        {
            // With three players and the current one at index 2 exhausted, the index becomes 3 and
            // wraps to 0. If no Id matches, -1 becomes 0.
            int playerIndex = IndexOfActualPlayer();
            bool playerChanged = false;
            Player prevPlayer = null;

            // False means the player's budget is spent and has already been refilled for their
            // next turn.
            if (_actualPlayer.ProcessMove(timeIsUp)==false) 
            {
                playerIndex++;
                if (playerIndex>=Players.Count) 
                {
                    playerIndex = 0;
                }//if
                prevPlayer = _actualPlayer;
                _actualPlayer = Players[playerIndex];
                playerChanged = true;
            }//_actualPlayer.ProcessMove
          
            // Broadcast after every move, not only when the turn changes.
            MessengerGlobal<bool, bool>.Broadcast("COMMON_MOVE_PROCESSED", playerChanged, timeIsUp);
            // Pushed in this order: mechanisms, bomb respawn, then the player-change action when
            // there is one.
            GameCtrl.Push(new StartMechanisms(playerChanged));
            GameCtrl.Push(new RespawnBombs());
            if (playerChanged == true)
            {
                GameCtrl.Push(new PlayersCtrlPlayerChanged(prevPlayer, _actualPlayer, timeIsUp));
            }//if
        }//ProcessMove()

        public Player GetPlayer(int playerId)
        {
            // Matches by Id; List.Find returns null when no player has it.
            return Players.Find(x => x.Id == playerId);
        }//GetPlayer()

        public void StartWithPlayer(int playerId)
        {
            // Takes a list index, not a match against Id; an out-of-range value throws at the
            // indexer below.
            Debug.Assert(playerId >= 0 && playerId < Players.Count, 
                                "PlayersController.StartWithPlayer() - incorrect player id (" + playerId + ")");
            _actualPlayer = Players[playerId];
        }//StartWithPlayer()
        #endregion
        #region Events
        private void Start()
        {
            InitAllPlayers();
        }//Start()
        #endregion
        #region Tools

        /// <summary>
        /// Fills each player's remaining moves with their maximum.
        /// </summary>
        private void InitAllPlayers()
        {
            for (int i = 0; i < Players.Count; i++) 
            {
                Players[i].Init();
            }
        }//InitAllPlayers(

        private int IndexOfActualPlayer()
        {
            // Takes the first player whose Id matches the current one; -1 if none.
            return Players.FindIndex( delegate(Player item)
                                                {
                                                  return item.Id == _actualPlayer.Id;
                                                });
        }

        #endregion

        #region Helping classes
        [Serializable]
        public class Player
        {
            #region Serialization
            [SerializeField]
            private string _name;

            [SerializeField]
            private int _id;

            [SerializeField]
            private int _maxMovesCount;

            [SerializeField]
            private bool _isAI;

            [SerializeField]
            private Color _color;
            #endregion

            /// <summary>
            /// Not serialized; set only through Init and ReinitActualMovesCount.
            /// </summary>
            private int _actualMovesCount;

            public string Name 
            {
                get
                {
                    return _name;
                }
            }

            public int Id
            {
                get
                {
                    return _id;
                }
            }

            public Color GetColor
            {
                get
                {
                    return _color;
                }
            }

            public int MaxMovesCount
            {
                get
                {
                    return _maxMovesCount;
                }
            }

            public int ActualMovesCount
            {
                get
                {
                    return _actualMovesCount;
                }
            }

            public bool IsAI
            {
                get
                {
                    return _isAI;
                }
            }

            public void Init()
            {
                ReinitActualMovesCount();
            }

            /// <summary>
            ///         Return true when player can continue
            /// </summary>
            /// <param name="timeIsUp"></param>
            /// <returns></returns>
            public bool ProcessMove(bool timeIsUp)
            {
                // With max 3 the count goes 3→2 and returns true, then 2→1 and true, then 1→0,
                // refills to 3 and returns false. When time is up, the count is zeroed, refilled,
                // and the call returns false. With max 0 every call returns false.
                if (timeIsUp) 
                {
                    _actualMovesCount = 0;
                }//if
                if (_actualMovesCount >0) 
                {
                    _actualMovesCount--;
                }
                if (_actualMovesCount == 0) 
                {
                    ReinitActualMovesCount();
                    return false;
                }
                return true;
            }

            public void ReinitActualMovesCount()
            {
                _actualMovesCount = _maxMovesCount;
            }

        }//class Player

        #endregion
    }//class PlayersController

} // namespace Common
