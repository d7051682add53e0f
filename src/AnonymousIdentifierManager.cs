/*
 * Keeps one device-wide identifier in a static field and mirrors it into PlayerPrefs. When nothing
 * is stored, a random one is created on the first read. A generated value is saved as provisional,
 * and any value assigned through the property setter is saved as non-provisional, so the stored
 * flag shows whether the current value came from generation. Social login replaces the identifier
 * with the incoming one and social logout generates a fresh one. Both then ask the primary
 * connectivity monitor, when there is one, to refresh its session before running their callbacks.
 */
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace EvneDor
{
    public class AnonymousIdentifierManager
    {
        /// <summary>
        /// Null means PlayerPrefs has not been read yet in this run, so the getter loads it on
        /// first use and never rereads it afterwards.
        /// </summary>
        private static string _anonymousIdentifier;
        public static AnonymousIdentifierChangedCallback OnAnonymousIdentifierChanged { get; set; }

        public static string AnonymousIdentifier
        {
            get
            {
                if (_anonymousIdentifier == null)
                {
                    // The empty default makes a missing key and a stored empty string look the
                    // same, and both lead to generating a new identifier.
                    _anonymousIdentifier = PlayerPrefs.GetString("AnonymousIdentifier", "");
                    if (string.IsNullOrEmpty(_anonymousIdentifier))
                    {
                        GenerateNewAnonymousIdentifier();
                    }
                }
                return _anonymousIdentifier;
            }
            // Every assignment through this setter writes the value with the provisional flag set
            // to "false".
            private set { _SetAnonymousIdentifier(value); }
        }

        private static void _SetAnonymousIdentifier(string value, bool provisional = false)
        {
            _anonymousIdentifier = value;
            PlayerPrefs.SetString("AnonymousIdentifier", _anonymousIdentifier);
            PlayerPrefs.SetString("AnonymousIdentifierIsProvisional", (provisional == true ? "true" : "false"));
            PlayerPrefs.Save();
        }

        private static void GenerateNewAnonymousIdentifier()
        {
            // Thirty bytes is a multiple of three, so the Base64 text is exactly 40 characters
            // with no padding (10 groups of 3 bytes, each giving 4 characters).
            var identifierBytes = new byte[30];
            var RNG = new RNGCryptoServiceProvider();
            RNG.GetBytes(identifierBytes);
            RNG.Dispose();

            _anonymousIdentifier = System.Convert.ToBase64String(identifierBytes);

            // Storing with provisional true is the only path that sets the flag, so
            // AnonymousIdentifierIsProvisional reports true until a setter call overwrites it.
            _SetAnonymousIdentifier(_anonymousIdentifier, true);
        }

        public static void OnSocialNetworkLogin(string Identifier, System.Action newIdentifierProcessComplete)
        {
            // incoming is different, so we need to notify the server
            if (Identifier != AnonymousIdentifier)
            {
                // Reading AnonymousIdentifier in the comparison above may first generate and store
                // a provisional value; this assignment then overwrites it as non-provisional.
                AnonymousIdentifier = Identifier;

                // With no primary monitor there is no session to refresh, so the change and the
                // completion are reported at once.
                if (ConnectivityMonitor.Primary != null)
                {
                    // The changed-listeners and the completion action run only when RefreshSession
                    // invokes this callback, not when this method returns.
                    ConnectivityMonitor.Primary.Monitor.RefreshSession((req) =>
                    {
                        if (OnAnonymousIdentifierChanged != null)
                            OnAnonymousIdentifierChanged();

                        if (newIdentifierProcessComplete != null)
                        {
                            newIdentifierProcessComplete();
                        }
                    });
                }
                else
                {
                    if (OnAnonymousIdentifierChanged != null)
                        OnAnonymousIdentifierChanged();

                    if (newIdentifierProcessComplete != null)
                        newIdentifierProcessComplete();
                }
            }
            // identifies are equal so nothing needs to be done
            else
            {
                Debug.Log("[AnonymousIdentifier] Incoming Identifier (from Social Login) is already in place, no session refresh required!");

                if (newIdentifierProcessComplete != null)
                {
                    newIdentifierProcessComplete();
                }
            }
        }

        public static void OnSocialNetworkLogout(System.Action callback = null)
        {
            // Unlike login, logout fires no OnAnonymousIdentifierChanged, and the new value is
            // stored as provisional.
            GenerateNewAnonymousIdentifier();

            if (ConnectivityMonitor.Primary != null)
            {
                ConnectivityMonitor.Primary.Monitor.RefreshSession((req) =>
                {
                    if (callback != null)
                        callback();
                });
            }
            else
            {
                if (callback != null)
                    callback();
            }
        }

        public static bool AnonymousIdentifierIsProvisional
        {
            get
            {
                // Only the exact string "true" counts; a missing key reads as "false".
                if (PlayerPrefs.GetString("AnonymousIdentifierIsProvisional", "false") == "true")
                    return true;
                else
                    return false;
            }
        }

        public static void OnNewIdentifierProvidedByServer(string Identifier)
        {
            Debug.Log("[AnonymousIdentifier] New Identifier has been provided by server, clash must have been detected.");
            AnonymousIdentifier = Identifier;
        }

        internal static void ConfirmProvisionalIdentifier()
        {
            // Self-assignment reads the current value, generating one if none exists, and writes
            // it back through the setter, which clears the provisional flag.
            AnonymousIdentifier = AnonymousIdentifier;
        }

        public delegate void AnonymousIdentifierChangedCallback();
    }
}
