/*
 * Runs game actions on a scene controller. Callers hand a GCAction to the static Push, which finds
 * the object named GameController and passes the action to PushAction. Each action goes through a
 * before step, an optional coroutine step and an after step, and the controller's abstract hooks
 * and the action's Listener are told after each step. Only one coroutine-using action runs at a
 * time: its name is kept in _runningCoroutinedActionName, and later actions wait in Queue until it
 * ends. When an action ends, its first prioritized follow-up runs next; otherwise the next queued
 * action is started.
 */
namespace valdetix {
   using UnityEngine;
   using System.Collections;
   using System.Collections.Generic;
   
   //------------------------------------
   public abstract class GameCtrl : MonoBehaviourExtend {
      //--                                 
      public enum StartingSequence {
         /// <summary>
         /// Sent as an int with the COMMON_GAME_CONTROLLER_STARTED message, so listeners can tell
         /// which phase of Start they are in.
         /// </summary>
         BEFORE_INTERNAL_INIT,
         AFTER_INTERNAL_INIT,
         AFTER_STARTING_COROUTINE
      }

      /// <summary>
      /// Empty means no coroutine-using action is running. PushAction and the end of
      /// ExecuteActionCoroutine both test this before starting waiting work.
      /// </summary>
      private string _runningCoroutinedActionName = string.Empty;
      public string RunningCoroutine {
         get {return _runningCoroutinedActionName;}
      }

      /// <summary>
      /// Created on first use by the Queue property. Holds, in arrival order, the actions that
      /// PushAction could not start at once.
      /// </summary>
      private List<GCAction> _queue;
      private bool _ready;      
      public bool IsReady {
         get {return _ready;}
         protected set { _ready = value;}
      }

      /// <summary>
      /// Set only while a coroutine-using action is inside its coroutine step, and null otherwise.
      /// </summary>
      public GCAction ActualAction {get; private set;}
     
      /// <summary>
      /// Stays -1 until SetState is first called. SetState copies the old value into _previousState
      /// before replacing it.
      /// </summary>
      protected int _state = -1;
      public int State {get{return _state;}}
      protected int _previousState = -1;

      private List<GCAction> Queue {
         get { 
            if (_queue == null) { _queue = new List<GCAction>(); }
            return _queue;
         }
      }


      //------------------------------------
      public abstract class GCAction {
         /// <summary>
         /// Honoured only when UseCoroutine is false. Such an action starts at once, even if
         /// another action is running or waiting.
         /// </summary>
         public bool ExecuteImmediately;
         public bool UseCoroutine;
         public IGCListener Listener;

         private bool _markedForSkip;
         public bool MarkedForSkip {
            get {return _markedForSkip;}
            protected set {_markedForSkip = value;}
         }
         
         protected GCAction() {}

         //--
         public enum ProgressState {START, BEFORE_COROUTINE, IN_COROUTINE, AFTER_COROUTINE, END}
         private ProgressState _progressState;

         public delegate void OnCoroutineStartHandler(string name);
         public delegate void OnCoroutineEndHandler();
         private event OnCoroutineStartHandler OnCoroutineStart;
         private event OnCoroutineEndHandler OnCoroutineEnd;
         //-

         public GCResult Result {get; protected set;}

         //-- 
         private List<GCAction> _prioritizedActionsOnEnd;
         /// <summary>
         /// Follow-ups run when this action ends, ahead of the controller's queue.
         /// ExecuteActionCoroutine starts and removes only the first entry each time the action
         /// ends.
         /// </summary>
         public void AddPrioritizedActionOnEnd(GCAction action) { 
            if (_prioritizedActionsOnEnd == null) { _prioritizedActionsOnEnd = new List<GCAction>(); } 
            _prioritizedActionsOnEnd.Add(action);
         } 
         public List<GCAction> GetPrioritizedActionsOnEnd() { return _prioritizedActionsOnEnd;}
         //--
         public void SetOnCoroutineStartHandler(OnCoroutineStartHandler handler) {
            OnCoroutineStart += handler;
         }
         public void SetOnCoroutineEndHandler(OnCoroutineEndHandler handler) {
            OnCoroutineEnd += handler;
         }
         //--
         public void ProcessOnCoroutineStart() {
            if (OnCoroutineStart != null) OnCoroutineStart(this.ToString());
         }

         public void ProcessOnCoroutineEnd() {
            if (OnCoroutineEnd != null) OnCoroutineEnd();
         }

         public ProgressState Progress {get {return _progressState;}}         

         /// <summary>
         /// The returned result is not read by the controller. A listener receives the Result
         /// property instead, so an action that wants to report something must set Result.
         /// </summary>
         public virtual GCResult DoActionBeforeCoroutine(GameCtrl controller) { return null;}
         public virtual IEnumerator DoActionCoroutine(GameCtrl controller) { 
            bool waitOneFrame = false; //please, set as true if you want force a wait before close
            if (waitOneFrame) { yield return null;}
         }
         public virtual GCResult DoActionAfterCoroutine(GameCtrl controller) { return null;}

         public void SetActualExecuteOrder(ProgressState progress) {
            _progressState = progress;
         }
      }
      //------------------------------------
      public abstract class GCResult {
         protected GCResult() {
         }
      }
      //------------------------------------
      public interface IGCListener {
         void PerformResult(GCResult result);
      }
      //------------------------------------
      
      private static GameCtrl _controller = null;
      /// <summary>
      /// Actions marked for skip are dropped before any lookup. The controller is looked up once by
      /// the object name GameController and then cached; if no such object is found, the action is
      /// dropped without error.
      /// </summary>
      public static void Push(GCAction action) {
         if (action.MarkedForSkip) { return; }
         if (_controller == null) { var go = GameObject.Find("GameController"); if (go) _controller = go.GetComponent<GameCtrl>(); }
         if (_controller) _controller.PushAction(action);
      }
      /// <summary>
      /// Loads the prefab from Resources at Prefabs/Entities/ plus EntityName, names the copy after
      /// it, and places it under parent at world position zero.
      /// </summary>
      public GameObject InstantiateEntity(string EntityName, GameObject parent) {
         var go = (GameObject)Instantiate(Resources.Load("Prefabs/Entities/" + EntityName));
         go.name = EntityName;
         go.transform.parent = parent.transform;
         go.transform.position = Vector3.zero;
         return go;
      }
      //--
      public void SetState(int state) {
         _previousState = _state;
         _state = state;
      }

      /// <summary>
      /// Broadcasts the phase before and after the subclass's InternalInit, then starts the
      /// subclass's StartCoroutine.
      /// </summary>
      void Start() {
         MessengerGlobal<int>.Broadcast("COMMON_GAME_CONTROLLER_STARTED", (int)StartingSequence.BEFORE_INTERNAL_INIT);
         InternalInit();
         MessengerGlobal<int>.Broadcast("COMMON_GAME_CONTROLLER_STARTED", (int)StartingSequence.AFTER_INTERNAL_INIT);
         StartForkCoroutine(this.StartCoroutine());
      }

      protected abstract void InternalInit();
      protected abstract void ExecutedAction(GCAction action);
      protected abstract IEnumerator StartCoroutine();
      //--
      protected abstract void OnActionCoroutineStart(string name);
      protected abstract void OnActionCoroutineEnd();
      protected abstract void CorountinedActionAssigned(string corountinedAction);
      protected abstract void CorountinedActionDeassigned();
      //--
      private void PushAction(GCAction action) {
         // There are three cases. An immediate non-coroutine action starts at once. Any other
         // action starts at once only when no coroutine action is running and the queue is empty.
         // Otherwise the action is queued. For example, a coroutine action pushed while another
         // one runs waits, even if ExecuteImmediately is set.
         if (action.ExecuteImmediately && !action.UseCoroutine) { 
            StartForkCoroutine(ExecuteActionCoroutine(action));
         } else if (_runningCoroutinedActionName == string.Empty && Queue.Count == 0) {
            StartForkCoroutine(ExecuteActionCoroutine(action));
         } else {
            Queue.Add(action);
         }
      }
      //--
      private IEnumerator ExecuteActionCoroutine(GCAction action) {
         // The name is recorded before the before step, so actions pushed from inside this
         // action's steps are queued instead of started, unless they are immediate non-coroutine
         // actions.
         if (action.UseCoroutine) { 
            _runningCoroutinedActionName = action.ToString(); 
            CorountinedActionAssigned(_runningCoroutinedActionName);
         }

         ExecuteDoBeforeCoroutine(action);

         if (action.UseCoroutine) { 
            // Handlers are added on every run, so running the same action instance again adds
            // another subscription to each event.
            action.SetOnCoroutineStartHandler(this.OnActionCoroutineStart);
            action.SetOnCoroutineEndHandler(this.OnActionCoroutineEnd);
            ActualAction = action;
            action.ProcessOnCoroutineStart();

            MessengerGlobal<GCAction>.Broadcast("COMMON_ACTION_COROUTINE_STARTED", action);
            // The global start and end messages bracket the coroutine step, which finishes before
            // the after step runs.
            yield return StartChildCoroutine(ExecuteDoCoroutine(action));
            MessengerGlobal<GCAction>.Broadcast("COMMON_ACTION_COROUTINE_ENDED", action);

            action.ProcessOnCoroutineEnd();
            ActualAction = null;           
         }

         ExecuteDoAfterCoroutine(action);

         // The name is cleared only after the after step, which keeps the queue blocked until the
         // action has fully finished.
         if (action.UseCoroutine) { 
            _runningCoroutinedActionName = string.Empty; 
            CorountinedActionDeassigned();
         }
         action.SetActualExecuteOrder(GCAction.ProgressState.END);

         // A prioritized follow-up starts even if the queue has waiting actions. The yield break
         // stops this run from also taking a queued action.
         if (action.GetPrioritizedActionsOnEnd()!=null && action.GetPrioritizedActionsOnEnd().Count>0) { 
            var nextAction = action.GetPrioritizedActionsOnEnd()[0];
            StartForkCoroutine(ExecuteActionCoroutine(nextAction));
            action.GetPrioritizedActionsOnEnd().RemoveAt(0);
            yield break;
         } else if (Queue.Count>0 && _runningCoroutinedActionName == string.Empty) {
            // Queued actions are removed before they run, so the finished action is not found and
            // FindIndex gives -1; index + 1 is then 0, and the head of the queue is removed and
            // started. If the action were found at position 2, entry 3 would be taken instead; if
            // it were last, nothing would start.
            int index = Queue.FindIndex(x => x == action);
            if (index < Queue.Count - 1) {
               var nextAction = Queue[index + 1]; Queue.RemoveAt(index + 1);
               StartForkCoroutine(ExecuteActionCoroutine(nextAction));
            }
         }
      }
      //--
      private void ExecuteDoBeforeCoroutine(GCAction action) {
         // Each step sets the progress first, so ExecutedAction and the listener can read which
         // step just ran.
         action.SetActualExecuteOrder(GCAction.ProgressState.BEFORE_COROUTINE);
         action.DoActionBeforeCoroutine(GetComponent<GameCtrl>());
         FinishExecutedActionEvent(action);
      }
      //--
      private IEnumerator ExecuteDoCoroutine(GCAction action) {
         action.SetActualExecuteOrder(GCAction.ProgressState.IN_COROUTINE);
         yield return StartChildCoroutine(action.DoActionCoroutine(GetComponent<GameCtrl>()));
         FinishExecutedActionEvent(action);
      }
      //--
      private void ExecuteDoAfterCoroutine(GCAction action) {
         action.SetActualExecuteOrder(GCAction.ProgressState.AFTER_COROUTINE);
         action.DoActionAfterCoroutine(GetComponent<GameCtrl>());
         FinishExecutedActionEvent(action);
      }
      //--
      private void FinishExecutedActionEvent(GCAction action) {
         // Called after each step, so a coroutine action reports three times and a plain action
         // twice. The listener gets Result each time, which is null until the action sets it.
         ExecutedAction(action);
         if (action.Listener != null) { action.Listener.PerformResult(action.Result);} 
      }
      //--                              
   }
}
