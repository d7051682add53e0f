/*
 * Abstract base that resolves one static data sector from three sources in priority order: data
 * freshly returned by the server, a copy saved in PlayerPrefs, and a pre-cache JSON resource
 * bundled with the build. Subclasses supply the sector name and the runtime validation that
 * decides whether server or saved data may be used. A saved copy is ignored when its ClientVersion
 * differs from the pre-cache's. GetDocument asks the server for newer data and reports through a
 * callback and the OnDocumentHasChanges event. GetDocumentSync chooses between saved and bundled
 * data without any network call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using EvneDor.MiniJSON;
using EvneDor.StaticDataAPI.Core;

namespace EvneDor.StaticDataAPI
{
  namespace StaticDataCache
  {
    public abstract class StaticDataCache
    {
      public delegate void DocumentHasChangesDelegate(Dictionary<string, object> lContent);
      public abstract string SectorName { get; }

      protected abstract bool RuntimeValidate(Dictionary<string, object> content);
      protected abstract bool BuildtimeValidate(Dictionary<string, object> content);

      public delegate void GetDocumentDelegate(SelnoRelError lError, Dictionary<string, object> lContent, bool lChangesOccurred);

      /// <summary>
      /// Raised after the GetDocument callback, and only when server data passed validation and was
      /// saved.
      /// </summary>
      public event DocumentHasChangesDelegate OnDocumentHasChanges;



      /// <summary>
      /// The pre-cache is mandatory: without it the callback gets an error and null content, and no
      /// request is sent.
      /// </summary>
      public void GetDocument(GetDocumentDelegate callback)
      {
        CacheState lCache = _GetCache();
        CacheState lPreCache = _GetPreCache();

        if (lPreCache == null)
        {
          Debug.LogError("[StaticDataCache] There is a problem with the PreCache. Please resolve by using MenuItem(Fuzzy Tools/SelnoRel/Generate StaticData PreCache).");
          callback(new SelnoRelError { message = "No pre-cache for " + SectorName }, null, false);
          return;
        }


        //Validate the cache.
        if (lCache == null || lCache.ClientVersion != lPreCache.ClientVersion)
          lCache = lPreCache;


        BasicSelnoRelter lSelnoRelter = SelnoRelterManager.Instance.GetSelnoRelter();
        GetStaticDataRequestIfNewer lRequest = new GetStaticDataRequestIfNewer();
        lRequest.DocumentName = SectorName;
        // Variation and timestamp come from whichever copy is in use, so the server can compare
        // them with its own.
        lRequest.VariationName = lCache.StaticDataResponse.VariationName;
        lRequest.TimeStamp = lCache.StaticDataResponse.TimeStamp;
        // As in SelnoRelStaticDataCache, the completion callback is attached after Send, so
        // completion must be reported after Send returns.
        lSelnoRelter.Send(lRequest);

        lRequest.selnorelRequestCompleteCallback = delegate (SelnoRelRequest req)
        {
          GetStaticDataResponse lResponse = req.selnorelResponse as GetStaticDataResponse;
          GetStaticDataTimeStampResponse lTimeStampResponse = req.selnorelResponse as GetStaticDataTimeStampResponse;

          CacheState lValid = lCache;
          bool lChangesOccurred = false;

          // Only a full GetStaticDataResponse counts as new data; any other response leaves lValid
          // on the current copy.
          if (lResponse != null)
          {
            if (RuntimeValidate(lResponse.StaticData))
            {
              lValid = new CacheState();
              lValid.StaticDataResponse = lResponse;
              // The new entry takes the pre-cache's client version, so the version check above
              // accepts it on the next run.
              lValid.ClientVersion = lPreCache.ClientVersion;
              lValid.ClientBuildType = lPreCache.ClientBuildType;
              PlayerPrefs.SetString(_GetCachePlayerPrefsKey(), lValid.Serialise());
              PlayerPrefs.Save();
              lChangesOccurred = true;
            }
            else
            {
              Debug.LogError("[StaticDataCache] StaticData from server for " + SectorName + "->" + lRequest.VariationName + " does not pass validation.  Falling back on local cache.");
            }
          }
        
          // When no server data was accepted, only a saved copy is re-validated; the bundled
          // pre-cache is the last resort and is used without validation.
          if (lValid == lCache && lCache != lPreCache)
          {
            if (!RuntimeValidate(lValid.StaticDataResponse.StaticData))
            {
              Debug.LogError("[StaticDataCache] StaticData from local cache for " + SectorName + "->" + lRequest.VariationName + " does not pass validation.  Falling back on pre cache.");
              lValid = lPreCache;
            }
          }

          // The request error, if any, is passed along together with usable content, so a caller
          // can receive both at once.
          callback(req.selnorelError, lValid.StaticDataResponse.StaticData, lChangesOccurred);

          if (lChangesOccurred && OnDocumentHasChanges != null)
          {
            OnDocumentHasChanges(lValid.StaticDataResponse.StaticData);
          }
        };
      }

      /// <summary>
      /// Makes the same choice as GetDocument without contacting the server: a saved copy of the
      /// matching client version that passes RuntimeValidate, otherwise the pre-cache; returns null
      /// only when the pre-cache is missing.
      /// </summary>
      public Dictionary<string, object> GetDocumentSync()
      {
        CacheState lCache = _GetCache();
        CacheState lPreCache = _GetPreCache();

        if (lPreCache == null)
        {
          Debug.LogError("[StaticDataCache] There is a problem with the PreCache. Please resolve by using MenuItem(Fuzzy Tools/SelnoRel/Generate StaticData PreCache).");
          return null;
        }

        if (lCache != null && lCache.ClientVersion == lPreCache.ClientVersion)
        {
          if (RuntimeValidate(lCache.StaticDataResponse.StaticData))
            return lCache.StaticDataResponse.StaticData;
          else
            Debug.LogError("[StaticDataCache] StaticData from local cache for " + SectorName + "->" + lCache.StaticDataResponse.VariationName + " does not pass validation.  Falling back on pre cache.");
        }

        return lPreCache.StaticDataResponse.StaticData;
      }

      /// <summary>
      /// Loads the resource at "PreCache/" plus SectorName; returns null when that resource is
      /// absent.
      /// </summary>
      private CacheState _GetPreCache()
      {
        TextAsset lPrecacheTextAsset = (TextAsset) Resources.Load(_GetPreCacheFileName() );

        if (lPrecacheTextAsset != null)
        {
          CacheState lResult = new CacheState();
          Dictionary<string, System.Object> response = Json.Deserialize(lPrecacheTextAsset.text) as Dictionary<string, System.Object>;
          lResult.Deserialise(response);
          return lResult;
        }
        else
        {
          Debug.LogError("[StaticDataCache] No pre-cache text file exists for static data: " + _GetPreCacheFileName());
          return null;
        }
      }

      /// <summary>
      /// Returns null when nothing is saved under the key; exceptions from parsing are not caught
      /// here.
      /// </summary>
      private CacheState _GetCache()
      {
        CacheState lResult = new CacheState();
        string json = PlayerPrefs.GetString(_GetCachePlayerPrefsKey());
        if (!String.IsNullOrEmpty(json))
        {
          Dictionary<string, System.Object> response = Json.Deserialize(json) as Dictionary<string, System.Object>;
          lResult.Deserialise(response);
          return lResult;
        }

        return null;
      }

      private String _GetPreCacheFileName()
      {
        return "PreCache/" + SectorName;
      }

      /// <summary>
      /// For sector "Items" the key is "StaticData_Items".
      /// </summary>
      private String _GetCachePlayerPrefsKey()
      {
        return "StaticData_" + SectorName;
      }
    }
  }
}
