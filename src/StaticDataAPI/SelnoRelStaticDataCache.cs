/*
 * Keeps one static data document available to the game by combining a device-local copy with the
 * server's latest version. GetLatestStaticData first reads the copy saved in PlayerPrefs, or the
 * bundled pre-cache resource when nothing is saved. It then asks the server for the document's
 * timestamp and downloads the full document only when that timestamp is newer, saving it back to
 * PlayerPrefs. A network-access failure at either step falls back to the local copy, while other
 * errors reach the caller with no data. A nested editor helper fetches a document over HTTP and
 * reshapes it into the same response type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;
using UnityEngine;

using EvneDor.StaticDataAPI.Core;
using EvneDor.MiniJSON;


namespace EvneDor.StaticDataAPI
{
  namespace SelnoRelStaticDataCache
  {
    public class SelnoRelStaticDataCache
    {
      /// <summary>
      /// Sends both the timestamp request and the document request; it is set only in the
      /// constructor.
      /// </summary>
      private BasicSelnoRelter m_SelnoRelter;
      private string m_StaticDataDocumentName;
      private string m_PlayerPrefsCacheKey;
      /// <summary>
      /// Names the pre-cache resource and is compared against each server response, where a
      /// mismatch only logs a warning.
      /// </summary>
      private string m_KnownVariationName;


      private delegate void IncomingTimeStampDelegate( SelnoRelError error, long timeStamp );
      public delegate void IncomingStaticDataDelegate( SelnoRelError error, GetStaticDataResponse staticData );




      /// <summary>
      /// Resources path, without extension, of the bundled fallback JSON; for example document
      /// "Items" and variation "Default" give "PreCache/StaticDataPreCache_Items_Default".
      /// </summary>
      public static string GetPreCacheFileName(string staticDataDocumentName, string variationName)
      {
        return "PreCache/StaticDataPreCache_" + staticDataDocumentName + "_" + variationName;
      }



      public SelnoRelStaticDataCache( BasicSelnoRelter selnoRelter, string staticDataDocumentName, string knownVariationName = "Default" )
      {
        m_SelnoRelter = selnoRelter;
        m_StaticDataDocumentName = staticDataDocumentName;
        // The PlayerPrefs key depends only on the document name, so "Items" is stored under
        // "StaticDataCache_Items" whatever the variation.
        m_PlayerPrefsCacheKey = "StaticDataCache_" + m_StaticDataDocumentName;
        m_KnownVariationName = knownVariationName;
      }




      /// <summary>
      /// The local copy is read up front so that every branch of the asynchronous callbacks can
      /// fall back to it. Example: a cached TimeStamp of 100 and a server value of 120 trigger a
      /// full download, while a server value of 100 or less returns the cached copy without one.
      /// </summary>
      public void GetLatestStaticData( IncomingStaticDataDelegate callback )
      {
        GetStaticDataResponse cachedData = GetCachedStaticData();

        RequestLatestTimeStamp( delegate( SelnoRelError timeStampError, long timeStamp )
        {
          if (timeStampError != null)
          {
            // Only an unreachable server counts as recoverable; any other error reaches the caller
            // with null data instead of the cached copy.
            if (timeStampError is SelnorelNetworkAccessError)
            {
              Debug.Log("[StaticDataCache] Could not contact Selnorel, using locally cached " + m_StaticDataDocumentName);
              if (callback != null) callback(null, cachedData);
            }
            else
            {
              if (callback != null) callback(timeStampError, null);
            }

          } 
          else if (timeStamp > cachedData.TimeStamp)
          {
            RequestLatestStaticData(delegate( SelnoRelError staticDataError, GetStaticDataResponse staticData )
            {
              if (staticDataError != null)
              {
                if (staticDataError is SelnorelNetworkAccessError)
                {
                  Debug.Log("[StaticDataCache] Could not contact Selnorel, using locally cached " + m_StaticDataDocumentName);
                  if (callback != null) callback(null, cachedData);
                }
                else
                {
                  if (callback != null) callback(staticDataError, null);  
                }

              }
              else
              {
                // The cache is written before the callback, so a later call sees the new timestamp
                // and skips the download.
                UpdateCache(staticData);
                if (callback != null) callback(null, staticData);
              }
            });
          } 
          else
          {
            if (callback != null) callback(null, cachedData);
          }
        });
      }




      /// <summary>
      /// Never returns null: if neither PlayerPrefs nor the pre-cache resource yields usable JSON,
      /// the problem is logged and a freshly constructed response that was not deserialised is
      /// returned.
      /// </summary>
      public GetStaticDataResponse GetCachedStaticData()
      {
        GetStaticDataResponse cachedResponse = new GetStaticDataResponse();
        
        string clientPlayerPrefJson = PlayerPrefs.GetString( m_PlayerPrefsCacheKey, "" );

        // An empty saved string means nothing has been downloaded yet, so the bundled resource is
        // read instead.
        if ( clientPlayerPrefJson.Length == 0 )
        {
          TextAsset serverCachedJsonTextAsset = (TextAsset) Resources.Load( GetPreCacheFileName(m_StaticDataDocumentName, m_KnownVariationName) );

          if ( serverCachedJsonTextAsset != null)
          {
            clientPlayerPrefJson = serverCachedJsonTextAsset.text;
          }
          else
          {
            Debug.LogError ("No precache text file exists for static data: " + GetPreCacheFileName(m_StaticDataDocumentName, m_KnownVariationName) );
          }
        }

        // Any exception from parsing or deserialising is caught and logged here, so callers never
        // see it.
        try
        {
          Dictionary<string, System.Object> cachedData = Json.Deserialize( clientPlayerPrefJson ) as Dictionary<string, System.Object>;
          cachedResponse.Deserialise(cachedData);
        }
        catch (Exception)
        {
          Debug.LogError("[StaticDataCache] No valid cached data / no valid precached data.");
        }

        return cachedResponse;
      }



      private void UpdateCache( GetStaticDataResponse staticData )
      {
        string jsonToCache = staticData.Serialise();
        PlayerPrefs.SetString( m_PlayerPrefsCacheKey, jsonToCache );
        // Save writes PlayerPrefs to storage now rather than waiting for the application to quit.
        PlayerPrefs.Save();
      }


      /// <summary>
      /// Reports the server's timestamp for the document, or the request error together with a
      /// timestamp of 0.
      /// </summary>
      private void RequestLatestTimeStamp( IncomingTimeStampDelegate callback )
      {
        GetStaticDataTimeStampRequest req = new GetStaticDataTimeStampRequest { DocumentName = m_StaticDataDocumentName };

        // Send is called before the completion callback is attached, so this relies on completion
        // being reported after Send returns.
        m_SelnoRelter.Send( req, new BasicSelnoRelter.Options{ networkErrorAsSelnoRelError = true } );

        req.selnorelRequestCompleteCallback = delegate (SelnoRelRequest nakedRequest)
        {
          if (nakedRequest.selnorelError != null)
          {
            callback(nakedRequest.selnorelError, 0L );
            return;
          }
          
          var response = nakedRequest.selnorelResponse as GetStaticDataTimeStampResponse;

          // A variation mismatch is logged but not rejected; the timestamp is still returned and
          // compared.
          if (response.VariationName != m_KnownVariationName)
          {
            Debug.LogWarning("[StaticDataCache] WARNING Incoming timestamp variation '" + response.VariationName + "' differs from client's shipped variation '" + m_KnownVariationName + "'.");
          }

          callback( null, response.TimeStamp );
        };
      }


      /// <summary>
      /// Fetches the full document. As with the timestamp request, a differing variation only logs
      /// a warning and the response is still passed on.
      /// </summary>
      private void RequestLatestStaticData( IncomingStaticDataDelegate callback )
      {
        GetStaticDataRequest req = new GetStaticDataRequest { DocumentName = m_StaticDataDocumentName };
        
        m_SelnoRelter.Send( req, new BasicSelnoRelter.Options{ networkErrorAsSelnoRelError = true } );

        req.selnorelRequestCompleteCallback = delegate (SelnoRelRequest nakedRequest)
        {
          if (nakedRequest.selnorelError != null)
          {
            callback(nakedRequest.selnorelError, null );
            return;
          }

          var response = nakedRequest.selnorelResponse as GetStaticDataResponse;

          if (response.VariationName != m_KnownVariationName)
          {
            Debug.LogWarning("[StaticDataCache] WARNING Incoming staticdata variation '" + response.VariationName + "' differs from client's shipped variation '" + m_KnownVariationName + "'.");
          }
          
          callback( null, response );
        };

      }




      /// <summary>
      /// Editor tool not recommended for runtime usage. Downloads new static data from SelnoRel's editor API and response structure.
      /// </summary>
      public class EditorTools
      {
        /// <summary>
        /// Blocking HTTP GET to the server's web StaticDataAPI; the arguments are concatenated into
        /// the URL as given.
        /// </summary>
        public static GetStaticDataResponse DownloadEditorGetStaticDataResponse(string targetServer, string sectorName, string variationName)
        {
          HttpWebRequest request = (HttpWebRequest) WebRequest.Create("http://" + targetServer + "/web/StaticDataAPI?action=retrieveData&sector=" + sectorName + "&variation=" + variationName);
          HttpWebResponse response = (HttpWebResponse) request.GetResponse();
          Stream responseStream = response.GetResponseStream();
          StreamReader responseStreamReader = new StreamReader(responseStream, Encoding.UTF8);
          string jsonBlob = responseStreamReader.ReadToEnd();
          response.Close();
          responseStreamReader.Close();

          // The reply is a flat JSON object that is rebuilt into the layout passed to Deserialise
          // below. For example {"$timestamp": 7, "Items": [...]} becomes {"StaticData": {"Items":
          // [...]}, "VariationName": variationName, "$classname": ..., "TimeStamp": 7}.
          Dictionary<string, System.Object> serverResponse_blob = (Dictionary<string,System.Object>) Json.Deserialize(jsonBlob);
          Dictionary<string, System.Object> serverResponse_constructed = new Dictionary<string, System.Object>();
          Dictionary<string, System.Object> serverResponse_constructed_serverStaticData = new Dictionary<string, System.Object>();
          serverResponse_constructed["StaticData"] = serverResponse_constructed_serverStaticData;
          serverResponse_constructed["VariationName"] = variationName;
          serverResponse_constructed["$classname"] = "EvneDor.StaticDataAPI.Core.GetStaticDataResponse";
          foreach( string k in serverResponse_blob.Keys )
          {
            if ( k == "$timestamp")
            {
              serverResponse_constructed["TimeStamp"] = serverResponse_blob[k];
            }
            else
            {
              serverResponse_constructed_serverStaticData[k] = serverResponse_blob[k];
            }
          }

          GetStaticDataResponse parsedResponse = new GetStaticDataResponse();
          parsedResponse.Deserialise( serverResponse_constructed );

          return parsedResponse;
        }
      }

    }
  }
}
