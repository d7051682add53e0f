/*
 * Scene component that gives one static data document a name that other scripts can look up. On
 * Start it registers itself in a static, name-keyed collection and builds a
 * SelnoRelStaticDataCache for its configured document, variant and named selnorelter. It can also
 * request the latest data straight away, and OnDestroy unregisters it.
 */
using UnityEngine;
using System.Collections.Generic;

using EvneDor.StaticDataAPI.SelnoRelStaticDataCache;

namespace EvneDor.StaticDataAPI
{
  namespace StaticDataManager
  {
    public class StaticDataManager : MonoBehaviour
    {
      /// <summary>
      /// The indexer returns null for unknown names instead of throwing.
      /// </summary>
      public class ManagerCollection
      {
        private Dictionary<string, StaticDataManager> m_ActiveManagers = new Dictionary<string, StaticDataManager>();

        public StaticDataManager this[string lName]
        {
          get
          {
            if (m_ActiveManagers != null  && m_ActiveManagers.ContainsKey(lName))
              return m_ActiveManagers[lName];

            return null;
          }
        }

        public bool ContainsValue(StaticDataManager lManager)
        {
          return m_ActiveManagers.ContainsValue(lManager);
        }

        public bool ContainsKey(string lName)
        {
          return m_ActiveManagers.ContainsKey(lName);
        }

        /// <summary>
        /// A manager already present under any name is not added again; a new name is stored,
        /// replacing whatever held that key.
        /// </summary>
        public void Add(string lName, StaticDataManager lManager)
        {
          if (!m_ActiveManagers.ContainsValue(lManager))
            m_ActiveManagers[lName] = lManager;
        }

        public void Remove(string lName)
        {
          m_ActiveManagers.Remove(lName);
        }
      }

      [SerializeField] private string m_ManagerName;
      [SerializeField] private string m_DocumentName;
      [SerializeField] private string m_VariantName = "Default";
      [SerializeField] private string m_SelnoRelterName;
      [SerializeField] private bool m_UpdateRequestOnStart;

      private SelnoRelStaticDataCache.SelnoRelStaticDataCache m_Data;
      /// <summary>
      /// Static, so registrations are shared by all managers and outlive any single scene object.
      /// </summary>
      private static ManagerCollection m_Managers = new ManagerCollection();

      /// <summary>
      /// Null until Start has run.
      /// </summary>
      public SelnoRelStaticDataCache.SelnoRelStaticDataCache Data
      {
        get
        {
          return m_Data;
        }
      }

      public static ManagerCollection Managers
      {
        get
        {
          return m_Managers;
        }
      }

      private void Start()
      {
        // With a duplicate name the first manager stays registered; this one logs an error but
        // still builds its own cache.
        if (!Managers.ContainsKey(m_ManagerName))
        {
          Managers.Add(m_ManagerName, this);
        }
        else
        {
          Debug.LogError("Duplicate name detected for StaticDataManager > '" + m_ManagerName + "'. Ensure your managers have unique names or you may get the wrong manager back at runtime when requesting it.");
        }

        m_Data = new SelnoRelStaticDataCache.SelnoRelStaticDataCache(SelnoRelterManager.Instance[m_SelnoRelterName], m_DocumentName, m_VariantName);
      
        if (m_UpdateRequestOnStart)
        {
          // The result is only logged; saving newer data to PlayerPrefs happens inside
          // GetLatestStaticData.
          m_Data.GetLatestStaticData(delegate(SelnoRelError lError, EvneDor.StaticDataAPI.Core.GetStaticDataResponse lData)
          {
            if (lError == null)
              Debug.Log ("Data recieved.");
            else
              Debug.LogError ("Error getting data: " + lError.message);
          });
        }
      }

      private void OnDestroy()
      {
        // The ContainsValue check stops a manager that lost a name clash from removing the entry
        // of the manager that won.
        if (Managers.ContainsValue(this))
          Managers.Remove(m_ManagerName);
      }
    }
  }
}
