using System;
using System.Collections.Generic;

/// <summary>
/// Instance messengers behind MessengerGlobal: listeners are kept per event name, and each closed
/// generic type is its own channel. A broadcast nobody listens to does nothing, unless the mode
/// is REQUIRE_LISTENER, which throws. Removing a listener that was never added does nothing.
/// </summary>
public class Messenger<T> 
{
   /// <summary>
   /// Holds one combined delegate per event name. An entry is removed when its last handler goes,
   /// so a present key always means at least one listener.
   /// </summary>
   private readonly Dictionary<string, Callback<T>> _eventTable = new Dictionary<string, Callback<T>>();

   public void AddListener(string eventType, Callback<T> handler) {
      Callback<T> listeners;
      // On a miss, listeners stays null, and null plus a handler is that handler. Adding the same
      // handler twice makes it run twice per broadcast.
      _eventTable.TryGetValue(eventType, out listeners);
      _eventTable[eventType] = listeners + handler;
   }

   public void RemoveListener(string eventType, Callback<T> handler) {
      Callback<T> listeners;
      if (!_eventTable.TryGetValue(eventType, out listeners)) { return; }
      // Removes one occurrence of the handler. A null result means none are left.
      listeners -= handler;
      // Dropping the empty entry keeps the REQUIRE_LISTENER check in Broadcast accurate.
      if (listeners == null) { _eventTable.Remove(eventType); } else { _eventTable[eventType] = listeners; }
   }

   /// <summary>
   /// The default mode lets a broadcast with no listeners pass silently.
   /// </summary>
   public void Broadcast(string eventType, T arg1) { Broadcast(eventType, arg1, MessengerMode.DONT_REQUIRE_LISTENER); }

   public void Broadcast(string eventType, T arg1, MessengerMode mode) {
      Callback<T> listeners;
      // Handlers run in the order they were added. An exception in one stops the ones after it.
      if (_eventTable.TryGetValue(eventType, out listeners)) { listeners(arg1); }
      else if (mode == MessengerMode.REQUIRE_LISTENER) { throw new InvalidOperationException("Broadcasting message \"" + eventType + "\" but no listener found."); }
   }
}

//This is the same as above but with two arguments instead of one.
public class Messenger<T, U> 
{
   private readonly Dictionary<string, Callback<T, U>> _eventTable = new Dictionary<string, Callback<T, U>>();

   public void AddListener(string eventType, Callback<T, U> handler) {
      Callback<T, U> listeners;
      _eventTable.TryGetValue(eventType, out listeners);
      // A null listeners value on a miss works the same way as in the one-argument messenger.
      _eventTable[eventType] = listeners + handler;
   }

   public void RemoveListener(string eventType, Callback<T, U> handler) {
      Callback<T, U> listeners;
      if (!_eventTable.TryGetValue(eventType, out listeners)) { return; }
      listeners -= handler;
      if (listeners == null) { _eventTable.Remove(eventType); } else { _eventTable[eventType] = listeners; }
   }

   public void Broadcast(string eventType, T arg1, U arg2) { Broadcast(eventType, arg1, arg2, MessengerMode.DONT_REQUIRE_LISTENER); }

   public void Broadcast(string eventType, T arg1, U arg2, MessengerMode mode) {
      Callback<T, U> listeners;
      // As with one argument, handlers run in order and an exception stops the rest.
      if (_eventTable.TryGetValue(eventType, out listeners)) { listeners(arg1, arg2); }
      else if (mode == MessengerMode.REQUIRE_LISTENER) { throw new InvalidOperationException("Broadcasting message \"" + eventType + "\" but no listener found."); }
   }
}

//This is the same as above but with three arguments instead of two.
public class Messenger<T, U, V> 
{
   private readonly Dictionary<string, Callback<T, U, V>> _eventTable = new Dictionary<string, Callback<T, U, V>>();

   public void AddListener(string eventType, Callback<T, U, V> handler) {
      Callback<T, U, V> listeners;
      _eventTable.TryGetValue(eventType, out listeners);
      _eventTable[eventType] = listeners + handler;
   }

   public void RemoveListener(string eventType, Callback<T, U, V> handler) {
      Callback<T, U, V> listeners;
      if (!_eventTable.TryGetValue(eventType, out listeners)) { return; }
      listeners -= handler;
      if (listeners == null) { _eventTable.Remove(eventType); } else { _eventTable[eventType] = listeners; }
   }

   public void Broadcast(string eventType, T arg1, U arg2, V arg3) { Broadcast(eventType, arg1, arg2, arg3, MessengerMode.DONT_REQUIRE_LISTENER); }

   public void Broadcast(string eventType, T arg1, U arg2, V arg3, MessengerMode mode) {
      Callback<T, U, V> listeners;
      // As with one argument, handlers run in order and an exception stops the rest.
      if (_eventTable.TryGetValue(eventType, out listeners)) { listeners(arg1, arg2, arg3); }
      else if (mode == MessengerMode.REQUIRE_LISTENER) { throw new InvalidOperationException("Broadcasting message \"" + eventType + "\" but no listener found."); }
   }
}
