// Stand-in for the Prime31 Facebook plug-in for Android (namespace Prime31: FacebookAndroid, FacebookManager,
// P31Error, Utils), plus the namespaces Facebook, Facebook.MiniJSON (official Facebook SDK) and P31RestKit
// (Prime31) that the game imports without using anything from them. Written from the game's calls only
// (Common/Social/FacebookBinding.cs, UI/Result/ResultCtrl.cs).
// A plain local stand-in that reaches nothing outside this machine:
// - login opens a local session (isSessionValid becomes true) and raises sessionOpenedEvent.
// - showFacebookShareDialog records a copy of its parameters in FacebookAndroid.ShownDialogs and raises
//   dialogCompletedWithUrlEvent with "fbconnect://success?post_id=local_<n>&link=<escaped link>" (the event
//   ResultCtrl rewards).
// Events are raised synchronously, inside the call. Handlers of destroyed engine objects are not called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Prime31
{
    public static class FacebookAndroid
    {
        /// <summary>Parameters of every share dialog shown, oldest first (copies).</summary>
        public static readonly List<Dictionary<string, object>> ShownDialogs = new List<Dictionary<string, object>>();

        private static bool _sessionOpen;

        public static void init(bool printKeyHash = true)
        {
        }

        public static bool isSessionValid()
        {
            return _sessionOpen;
        }

        public static void login()
        {
            _sessionOpen = true;
            FacebookManager.RaiseSessionOpened();
        }

        public static void showFacebookShareDialog(Dictionary<string, object> parameters)
        {
            var shown = parameters != null ? new Dictionary<string, object>(parameters) : new Dictionary<string, object>();
            ShownDialogs.Add(shown);

            object link;
            string url = "fbconnect://success?post_id=local_" + ShownDialogs.Count;
            if (shown.TryGetValue("link", out link) && link != null)
            {
                url += "&link=" + Uri.EscapeDataString(link.ToString());
            }
            FacebookManager.RaiseDialogCompletedWithUrl(url);
        }

        // Used by FacebookTestSession.Clear.
        internal static void Clear()
        {
            _sessionOpen = false;
            ShownDialogs.Clear();
        }
    }

    public class FacebookManager
    {
        // Events the stand-in never raises (no failures, graph requests or composer here) are still declared for the
        // game's handlers.
#pragma warning disable CS0067
        public static event Action sessionOpenedEvent;
        public static event Action<P31Error> loginFailedEvent;
        public static event Action<string> dialogCompletedWithUrlEvent;
        public static event Action<P31Error> dialogFailedEvent;
        public static event Action<object> graphRequestCompletedEvent;
        public static event Action<P31Error> graphRequestFailedEvent;
        public static event Action<bool> facebookComposerCompletedEvent;
        public static event Action<P31Error> reauthorizationFailedEvent;
        public static event Action reauthorizationSucceededEvent;
        public static event Action<P31Error> shareDialogFailedEvent;
        public static event Action<Dictionary<string, object>> shareDialogSucceededEvent;
#pragma warning restore CS0067

        internal static void RaiseSessionOpened()
        {
            foreach (Action handler in GoogleIABManager.LiveHandlers(sessionOpenedEvent))
            {
                handler();
            }
        }

        internal static void RaiseDialogCompletedWithUrl(string url)
        {
            foreach (Action<string> handler in GoogleIABManager.LiveHandlers(dialogCompletedWithUrlEvent))
            {
                handler(url);
            }
        }
    }

    /// <summary>
    /// An error reported by the plug-in (this stand-in reports none).
    /// </summary>
    public class P31Error
    {
        public P31Error(string message)
        {
            this.message = message;
        }

        public string message { get; private set; }

        public override string ToString()
        {
            return message;
        }
    }

    public static class Utils
    {
        /// <summary>
        /// Writes an object to the log, lists and dictionaries item by item.
        /// </summary>
        public static void logObject(object obj)
        {
            var text = new StringBuilder();
            Describe(obj, text);
            Debug.Log(text.ToString());
        }

        private static void Describe(object obj, StringBuilder text)
        {
            if (obj == null)
            {
                text.Append("null");
            }
            else if (obj is string)
            {
                text.Append('"').Append(obj).Append('"');
            }
            else if (obj is IDictionary)
            {
                text.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in (IDictionary)obj)
                {
                    text.Append(first ? " " : ", ").Append(entry.Key).Append(": ");
                    Describe(entry.Value, text);
                    first = false;
                }
                text.Append(" }");
            }
            else if (obj is IEnumerable)
            {
                text.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)obj)
                {
                    text.Append(first ? " " : ", ");
                    Describe(item, text);
                    first = false;
                }
                text.Append(" ]");
            }
            else
            {
                text.Append(obj);
            }
        }
    }

    /// <summary>
    /// Test-only control of the local stand-in (not part of the plug-in).
    /// </summary>
    public static class FacebookTestSession
    {
        /// <summary>Closes the local session and forgets the shown dialogs.</summary>
        public static void Clear()
        {
            FacebookAndroid.Clear();
        }
    }
}

namespace Facebook
{
    // Only makes the namespace exist: the game imports it and uses nothing from it.
    internal class NamespacePlaceholder
    {
    }
}

namespace Facebook.MiniJSON
{
    // Only makes the namespace exist: the game imports it and uses nothing from it.
    internal class NamespacePlaceholder
    {
    }
}

namespace P31RestKit
{
    // Only makes the namespace exist: Common/GameController.cs imports it and uses nothing from it.
    internal class NamespacePlaceholder
    {
    }
}
