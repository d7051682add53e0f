using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvneDor
{
    /// <summary>
    /// The connections a game uses, loaded by SelnoRelterManager from Resources
    /// "SelnoRelterDefinitions".
    /// </summary>
    public class SelnoRelterDefinitions : ScriptableObject
    {
        [SerializeField]
        private SelnoRelterDefinition[] m_Definitions = new SelnoRelterDefinition[0];

        public int GetSelnoRelterCount()
        {
            return m_Definitions.Length;
        }

        public SelnoRelterDefinition GetSelnoRelter(int lIndex)
        {
            return m_Definitions[lIndex];
        }
    }

    /// <summary>
    /// One named connection with its dev and live endpoint lists.
    /// </summary>
    [Serializable]
    public class SelnoRelterDefinition
    {
        public string Name;

        [SerializeField]
        private List<string> m_DevEndPoints = new List<string>();

        [SerializeField]
        private List<string> m_LiveEndPoints = new List<string>();

        [NonSerialized]
        public AuthenticatedSelnoRelter m_SelnoRelter;

        /// <summary>
        /// Creates the connection on the dev or live endpoints; a connection from an earlier Init
        /// is torn down first.
        /// </summary>
        public void Init(SelnoRelterManager lManager, string lAppVersion, string lClientBuildType, bool lUseEncryption, bool lUseDevServer)
        {
            if (m_SelnoRelter != null) m_SelnoRelter.Destroy();

            m_SelnoRelter = new AuthenticatedSelnoRelter(new List<string>(lUseDevServer ? m_DevEndPoints : m_LiveEndPoints));
            m_SelnoRelter.ClientVersion = lAppVersion;
            m_SelnoRelter.ClientBuildType = lClientBuildType;
            m_SelnoRelter.EncryptionEnabled = lUseEncryption;
        }
    }
}
