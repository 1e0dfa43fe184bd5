/// <summary>
/// This file enables you to use the Messenger component with Global Event listeners and event 
/// sources that don't share the same scene.  It also separates Messengers so that sets of objects can
/// broadcast and receive events between one another without sharing them with the whole scene.
/// </summary>

static public class MessengerGlobal<T> 
{
   /// <summary>
   /// One shared messenger per type argument, so listeners and broadcasters for the same T reach
   /// each other across scenes.
   /// </summary>
   private readonly static Messenger<T> _messenger = new Messenger<T>();

   static public void AddListener(string eventType, Callback<T> handler) { _messenger.AddListener(eventType, handler);}
   static public void RemoveListener(string eventType, Callback<T> handler) {_messenger.RemoveListener(eventType, handler);}
   static public void Broadcast(string eventType, T arg1) {_messenger.Broadcast(eventType, arg1);}
   /// <summary>
   /// The mode is passed unchanged to the shared messenger.
   /// </summary>
   static public void Broadcast(string eventType, T arg1, MessengerMode mode) {_messenger.Broadcast(eventType, arg1, mode);}
}

//This is the same as above but with two arguments instead of one.
static public class MessengerGlobal<T, U> 
{
   /// <summary>
   /// Separate from MessengerGlobal&lt;T&gt;, so an event name registered here is not heard by
   /// one-argument listeners.
   /// </summary>
   private readonly static Messenger<T, U> _messenger = new Messenger<T, U>();

   static public void AddListener(string eventType, Callback<T, U> handler) {_messenger.AddListener(eventType, handler);}
   static public void RemoveListener(string eventType, Callback<T, U> handler) {_messenger.RemoveListener(eventType, handler);}
   static public void Broadcast(string eventType, T arg1, U arg2) {_messenger.Broadcast(eventType, arg1, arg2);}
   static public void Broadcast(string eventType, T arg1, U arg2, MessengerMode mode) {_messenger.Broadcast(eventType, arg1, arg2, mode);}
}

//This is the same as above but with three arguments instead of two.
static public class MessengerGlobal<T, U, V> 
{
   /// <summary>
   /// The same event name used with other arities reaches a different messenger.
   /// </summary>
   private readonly static Messenger<T, U, V> _messenger = new Messenger<T, U, V>();

   static public void AddListener(string eventType, Callback<T, U, V> handler) {_messenger.AddListener(eventType, handler);}
   static public void RemoveListener(string eventType, Callback<T, U, V> handler) {_messenger.RemoveListener(eventType, handler);}
   static public void Broadcast(string eventType, T arg1, U arg2, V arg3) {_messenger.Broadcast(eventType, arg1, arg2, arg3);}
   static public void Broadcast(string eventType, T arg1, U arg2, V arg3, MessengerMode mode) {_messenger.Broadcast(eventType, arg1, arg2, arg3, mode);}
}
