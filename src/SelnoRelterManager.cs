/*
 * Singleton component that sets up every connection listed in a SelnoRelterDefinitions resource
 * asset. _Init reads build settings through reflection from a BuildConfig.GetData method found in
 * any loaded assembly, falling back to defaults. It then makes sure a SelnoRelWWWSpool exists,
 * loads the definitions and calls Init on each connection with those settings. Once initialised,
 * Update ticks each connection's SelnoRelter every frame; the encryption setter pushes its flag to
 * all connections, and OnDestroy destroys them. GetSelnoRelter looks connections up by name or
 * returns the first one.
 */
using UnityEngine;
using System.Reflection;

namespace EvneDor
{
    public class SelnoRelterManager : MonoBehaviour
    {
        private static SelnoRelterManager m_Instance;

        /// <summary>
        /// Set only after the definitions have loaded and every connection has run Init; while it
        /// is false, Instance and GetSelnoRelter's callers can retry.
        /// </summary>
        private bool m_Initialized = false;

        private string m_ClientBuildType;
        private string m_AppVersion;
        private bool m_Encrypt = false;
        private bool m_UseEncryption;

        private bool m_UseDevServer;

        [SerializeField]
        private SelnoRelterDefinitions m_SelnorelConnections;

        public static SelnoRelterManager Instance
        {
            get
            {
                // Finds an existing manager or creates one on a new object, whose Awake registers
                // it and runs _Init.
                if (m_Instance == null)
                    m_Instance = FindObjectOfType<SelnoRelterManager>() ?? new GameObject ("SelnoRel")
                        .AddComponent <SelnoRelterManager> ();

                // A failed initialisation, such as a missing asset, is retried on every access to
                // Instance.
                if (!m_Instance.m_Initialized)
                    m_Instance._Init();

                return m_Instance;
            }
        }

        public string ClientBuildType
        {
            get { return m_ClientBuildType; }
            private set { m_ClientBuildType = value; }
        }

        public string AppVersion
        {
            get { return m_AppVersion; }
            private set { m_AppVersion = value; }
        }

        /// <summary>
        /// During _Init this setter runs before the definitions asset is loaded, so loaded
        /// connections get the flag through their Init argument instead.
        /// </summary>
        public bool UsingEncryption
        {
            get { return m_UseEncryption; }
            set
            {
                m_UseEncryption = value;

                if (m_SelnorelConnections != null)
                {
                    for (int lIndex = 0; lIndex < m_SelnorelConnections.GetSelnoRelterCount(); lIndex++)
                    {
                        if (m_SelnorelConnections.GetSelnoRelter(lIndex).m_SelnoRelter != null)
                        {
                            m_SelnorelConnections.GetSelnoRelter(lIndex).m_SelnoRelter.EncryptionEnabled = m_UseEncryption;
                        }
                    }
                }
            }
        }

        public bool UseDevServer
        {
            get { return m_UseDevServer; }
            private set { m_UseDevServer = value; }
        }

        public string ServerType
        {
            get
            {
                return (UseDevServer ? "Dev" : "Live");
            }
        }

        /// <summary>
        /// Same lookup as GetSelnoRelter: a null or empty name gives the first connection, and an
        /// unknown name gives null.
        /// </summary>
        public AuthenticatedSelnoRelter this[string lName]
        {
            get { return GetSelnoRelter(lName); }
        }

        #region Unity_Callbacks
        private void Awake()
        {
            // The first manager to wake becomes the singleton; a later one destroys its whole
            // GameObject, including other components on it.
            if (m_Instance == null)
            {
                m_Instance = this;
                _Init();
            }
            else if (this != m_Instance)
            {
                Debug.Log("SelnoRelterManager already exists. Destroying new duplicate.");
                Destroy(this.gameObject);
            }
        }

        private void Update()
        {
            // Connections are ticked only after a successful initialisation.
            if (m_Initialized)
            {
                if (m_SelnorelConnections != null && m_SelnorelConnections.GetSelnoRelterCount() > 0)
                {
                    for (int lIndex = 0; lIndex < m_SelnorelConnections.GetSelnoRelterCount(); lIndex++)
                    {
                        m_SelnorelConnections.GetSelnoRelter(lIndex).m_SelnoRelter.Update();
                    }
                }
            }
        }

        private void OnDestroy()
        {
            Debug.LogWarning("SelnoRelterManager is being destroyed, cleaning up associated SelnoRelters.");

            // Every connection is torn down with the singleton, so a replacement manager must
            // reinitialise them rather than reuse them; a destroyed duplicate leaves the shared
            // definitions alone.
            if (this == m_Instance && m_SelnorelConnections != null && m_SelnorelConnections.GetSelnoRelterCount() > 0)
            {
                for (int lIndex = 0; lIndex < m_SelnorelConnections.GetSelnoRelterCount(); lIndex++)
                {
                    Debug.LogWarning("Destroying SelnoRelter: " + m_SelnorelConnections.GetSelnoRelter(lIndex).Name);
                    m_SelnorelConnections.GetSelnoRelter(lIndex).m_SelnoRelter.Destroy();
                }
            }
        }
        #endregion

        public void Reinitialize()
        {
            // Clearing the flag forces BuildConfig to be read again, the asset to be reloaded and
            // Init to run again on each connection.
            m_Initialized = false;
            _Init();
        }

        private void _Init()
        {
            // DontDestroyOnLoad applies only in play mode, so it is skipped when running in the
            // editor outside play.
            if (Application.isPlaying)
            {
                DontDestroyOnLoad(this.gameObject);
            }

            if (!m_Initialized)
            {
                bool configDiscovered = false;
                Assembly[] assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
                for (int i = 0; i < assemblies.Length; i++)
                {
                    // The lookup uses a name with no namespace, so only a BuildConfig in the
                    // global namespace is found; the first assembly with one wins.
                    var type = assemblies[i].GetType("BuildConfig");
                    if (type != null)
                    {
                        var mi = type.GetMethod("GetData");
                        if (mi != null)
                        {
                            // GetData is invoked as a static method with one key string;
                            // bool.Parse throws if a returned value is null or is not "True" or
                            // "False".
                            ClientBuildType = mi.Invoke(null, new object[] { "ClientBuildType" }) as string;
                            UseDevServer = bool.Parse(mi.Invoke(null, new object[] { "SelnoRelUseDevServer" }) as string);
                            AppVersion = mi.Invoke(null, new object[] { "AppVersion" }) as string;
                            UsingEncryption = bool.Parse(mi.Invoke(null, new object[] { "SelnoRelUseEncryption" }) as string);
                            configDiscovered = true;
                            break;
                        }
                    }
                }
                if (!configDiscovered)
                {
                    Debug.LogError("Unable to locate BuildConfig.GetData in any available assembly, selnorel will initialize with default settings.");
                    // Set Defaults
                    UseDevServer = true;
                    ClientBuildType = "Default";
                    AppVersion = "0.0.0";
                }
                

                // Reuses a spool already in the scene; otherwise one is added to this object,
                // which then shares its lifetime.
                SelnoRelWWWSpool fuzzWWWSpool = FindObjectOfType<SelnoRelWWWSpool>();
                if (fuzzWWWSpool == null)
                {
                    fuzzWWWSpool = this.gameObject.AddComponent<SelnoRelWWWSpool> ();
                }

                m_SelnorelConnections = Resources.Load<SelnoRelterDefinitions>("SelnoRelterDefinitions");
                if (m_SelnorelConnections == null)
                {
                    Debug.LogError ("Error loading SelnoRelterDefinitions asset, ensure definitions asset exists in editor: Assets/SelnoRel/Resources/SelnoRelterDefinitions.asset");
                    // Returning here leaves the manager uninitialised, so GetSelnoRelter returns
                    // null and Update does nothing until a later access retries.
                    return;
                }

                for (int lIndex = 0; lIndex < m_SelnorelConnections.GetSelnoRelterCount(); lIndex++)
                {
                    // Each definition gets this manager and the settings read above.
                    m_SelnorelConnections.GetSelnoRelter(lIndex).Init(this, AppVersion, ClientBuildType, UsingEncryption, UseDevServer);
                }
                
                m_Initialized = true;
                Debug.Log("[SelnoRelterManager] Initialization complete, SelnoRelter count = " + m_SelnorelConnections.GetSelnoRelterCount());
            }
        }

        /// <summary>
        /// Returns null before initialisation and when no name matches; a null or empty name gives
        /// the first connection, and names are matched case-sensitively, with the first match
        /// winning.
        /// </summary>
        public AuthenticatedSelnoRelter GetSelnoRelter (string lName = null)
        {
            if (!m_Initialized)
            {
                Debug.LogWarning("Attempting to get SelnoRelter before they have been initialized. Wait until Initialized.");
                return null;
            }

            if (m_SelnorelConnections.GetSelnoRelterCount() > 0)
            {
                if (string.IsNullOrEmpty(lName))
                    return m_SelnorelConnections.GetSelnoRelter(0).m_SelnoRelter;

                for (int lIndex = 0; lIndex < m_SelnorelConnections.GetSelnoRelterCount(); lIndex++)
                {
                    if (m_SelnorelConnections.GetSelnoRelter(lIndex).Name.Equals(lName))
                        return m_SelnorelConnections.GetSelnoRelter(lIndex).m_SelnoRelter;
                }
            }

            return null;
        }
    }
}
