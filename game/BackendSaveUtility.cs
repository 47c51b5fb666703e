using System.IO;
using AM.MetaSystem;
using UnityEngine;

public class BackendSaveUtility
{
    public static bool LocalSaveExists => File.Exists( MetaLocalSaveWriter.SaveFileCurrentPath );

    // nullable return if there was an error
    public static BackendSave FromLocalSave( bool hashOnly = false, bool includeMeta = true, bool includeEncodedData = true, bool includeDecodedData = true )
    {
        string[] ToChunks( string dataString, int chunkSize )
        {
            int numChunks = Mathf.CeilToInt( ((float)dataString.Length) / chunkSize );

            string[] result = new string[numChunks];
            for ( int i = 0; i < numChunks; ++i )
            {
                result[i] = dataString.Substring( i * chunkSize, Mathf.Min( chunkSize, dataString.Length - i * chunkSize ) );
            }

            return result;
        }

        if ( !LocalSaveExists || !AM.MetaSystem.MetaManager.Initialized || !MetaControllers.Initialized ) return null;

        byte[] hash = GetLocalSaveHash();
        if ( hash.Length == 0 )
        {
            throw new System.InvalidOperationException( "Local save file does not have a hash." );
        }

        string hashString = System.Convert.ToBase64String(hash);

        BackendSave result = new BackendSave();
        if ( hashOnly )
        {
            result.decoded = new BackendSave.DecodedData { hash = hash };
            result.meta = new BackendSave.Metadata
            {
                file = new BackendSave.Metadata.FileData
                {
                    hash = System.Convert.ToBase64String( hash )
                }
            };
            return result;
        }

        byte[] data = GetLocalSaveData();
        string dataString = System.Convert.ToBase64String(data);

        int chunkSize                     = 9999;
        
        
        string[] chunks = ToChunks( dataString, chunkSize );

        if ( includeMeta )
        {
            result.meta = new BackendSave.Metadata();
            result.meta.progress = new BackendSave.Metadata.ProgressData
            {
                coins = MetaControllers.Instance.Coins.Count(),
                flames = MetaControllers.Instance.Flames.Count(),
                level = MetaLevelPath.MainPath.CurrLevelNumber,
            };
            
            int           iapPurchaseCount        = (MetaModel.MetaPreferences.Instance != null ? MetaModel.MetaPreferences.Instance.IAPPurchaseCount : -1);
            var           productsController      = ProductsController.EarlyInstance;
            MetaModel.MetaIAPProduct lastPurchasedIapProduct = productsController.LastPurchasedIapProduct;
            System.DateTime? lastPurchasedIapProductDate = productsController.LastPurchasedIapProductDate;

            result.meta.monetization = new BackendSave.Metadata.MonetizationData
            {
                iapPurchaseCount = iapPurchaseCount,
                lastPurchasedIAP = lastPurchasedIapProduct != null ? lastPurchasedIapProduct.name : null,
                lastPurchasedIAPTime = lastPurchasedIapProductDate.HasValue ? lastPurchasedIapProductDate.Value.Ticks : -1,
                lastPurchasedIAPTimeString = lastPurchasedIapProductDate.HasValue ? lastPurchasedIapProductDate.Value.ToString( "yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture ) : null,
            };

            result.meta.device = new BackendSave.Metadata.DeviceData
            {
                uniqueIdentifier = SystemInfo.deviceUniqueIdentifier,
                model = SystemInfo.deviceModel,
                name = SystemInfo.deviceName,
                processor = SystemInfo.processorType,
                operatingSystem = SystemInfo.operatingSystem,
                graphicsDeviceType = SystemInfo.graphicsDeviceType.ToString(),
                graphicsDeviceVersion = SystemInfo.graphicsDeviceVersion,
            };

            result.meta.file = new BackendSave.Metadata.FileData
            {
                hash = hashString,
                chunkCount = chunks.Length,
                chunkSize = chunkSize,
                decodedSize = data.Length,
                encodedSize = dataString.Length
            };

            result.meta.timeData = new BackendSave.Metadata.TimeData
            {
                uploadTime = MetaTimeManager.Instantiated ? MetaTimeManager.EarlyInstance.utcNow.Ticks : System.DateTime.UtcNow.Ticks,
            };

            result.meta.serialization = new BackendSave.Metadata.Serialization
            {
                Version = 1
            };

#if DEVELOPMENT_BUILD
            bool isDevBuild = true;
#else 
            bool isDevBuild = false;
#endif
            result.meta.development = new BackendSave.Metadata.DevelopmentData()
            {
                isDevelopmentBuild = isDevBuild,
                isDebugBuild = Debug.isDebugBuild
            };
        }

        if ( includeEncodedData )
        {
            result.encoded = new BackendSave.EncodedData
            {
                chunks = chunks,
            };
        }

        if ( includeDecodedData )
        {
            result.decoded = new BackendSave.DecodedData
            {
                bytes = data,
                hash = hash
            };
        }

        return result;
    }

    /// <summary>
    /// The metadata and the encoded chunks (what an upload and the hash check need) are always
    /// included. includeArchive adds the decoded archive (the save file's bytes and hash, as
    /// written back to disk), includeFilters the counters the conflict rules compare (progress,
    /// monetization, device), and includeDisplayProfile the player section (the app version the
    /// newer-version check reads). Null if there was an error.
    /// </summary>
    public static BackendSave FromLocalSave( bool includeArchive, bool includeFilters, bool includeDisplayProfile )
    {
        BackendSave result = FromLocalSave( hashOnly: false, includeMeta: true, includeEncodedData: true, includeDecodedData: includeArchive );
        if ( result == null ) return null;

        if ( !includeFilters )
        {
            result.meta.progress = null;
            result.meta.monetization = null;
            result.meta.device = null;
        }

        if ( includeDisplayProfile )
        {
            result.meta.player = new BackendSave.Metadata.PlayerData
            {
                appVersion = Application.version,
            };
        }

        return result;
    }

    // nullable return if there was an error
    public static BackendSave FromDictionary( System.Collections.Generic.IDictionary<string, string> data, string prefix = "" )
    {
        if ( data == null || data.Count == 0 ) return null;

        // check for metadata
        string metaKey = string.Join(string.Empty, prefix ?? string.Empty, "Metadata");
        if ( !data.TryGetValue( metaKey, out string metaJsonEncoded ) )
        {
            return null;
        }
            
        BackendSave.Metadata metadata = BackendSave.Metadata.FromJSON( metaJsonEncoded );
        if ( metadata == null ) return null;

        BackendSave save = new BackendSave { meta = metadata };

        int chunkCount = metadata.file.chunkCount;
        string[] chunks = new string[chunkCount];

        // load chunks of data
        string encodedDataKey = string.Join(string.Empty, prefix ?? string.Empty, "EncodedData");
        for ( int i = 0; i < chunkCount; ++i )
        {
            string chunkKey = encodedDataKey + string.Format("[{0}]", i );
            if ( !data.TryGetValue( chunkKey, out string chunk ) )
                return null;

            chunks[i] = chunk;
        }

        save.encoded = new BackendSave.EncodedData
        {
            chunks = System.Linq.Enumerable.ToArray(chunks),
        };

        save.decoded = save.encoded.Decode( metadata.file.hash );

        return save;
    }

    // returns null if there was an error serializing to a dictionary
    public static System.Collections.Generic.Dictionary<string, string> ToDictionary( BackendSave save, string prefix = "" )
    {
        if ( save == null || save.meta == null ) return null;

        string metaKey = string.Join(string.Empty, prefix ?? string.Empty, "Metadata");
        string metaValue = save.meta.ToJSON();
        
        string encodedDataKey = string.Join(string.Empty, prefix ?? string.Empty, "EncodedData");
        var result = new System.Collections.Generic.Dictionary<string, string>
        {
            { metaKey, metaValue }
        };

        if ( save.encoded != null )
        {
            for (int i = 0; i < save.encoded.chunks.Length; ++i)
            {
                string chunkKey = encodedDataKey + string.Format("[{0}]", i );
                string chunkValue = save.encoded.chunks[i];
                result.Add( chunkKey, chunkValue );
            }
        }
        
        return result;
    }

    /// <summary>
    /// Keys for the parts of a save that meta names. The chunk keys run up to
    /// BackendSave.MAX_CHUNK_COUNT, since the online chunk count is only known from the metadata;
    /// keys not stored online are skipped by an optional request.
    /// </summary>
    public static System.Collections.Generic.List<string> ToRequestKeyList( BackendSave.Meta meta, string prefix = "" )
    {
        var keys = ToRequestKeyList( (meta & BackendSave.Meta.Keys) != 0 ? BackendSave.MAX_CHUNK_COUNT : 0, prefix );

        if ( (meta & BackendSave.Meta.Key) == 0 )
        {
            keys.RemoveAt( 0 );
        }

        return keys;
    }

    public static System.Collections.Generic.List<string> ToRequestKeyList( int chunkCount, string prefix = "" )
    {
        var result = new System.Collections.Generic.List<string>();
        string metaKey = string.Join(string.Empty, prefix ?? string.Empty, "Metadata");
        string encodedDataKey = string.Join(string.Empty, prefix ?? string.Empty, "EncodedData");

        result.Add( metaKey );

        if ( chunkCount > 0 )
        {
            for (int i = 0; i < chunkCount; ++i )
            {
                string chunkKey = encodedDataKey + string.Format("[{0}]", i );
                result.Add( chunkKey );
            }
        }
        
        return result;
    }

    public static bool WriteToDisk( BackendSave save, string saveFilePath, string saveFileHashPath )
    {
        if ( save == null )
        {
            Debug.LogError( "Can't write null save to disk" );
            return false;
        }

        if ( save.decoded == null )
        {
            Debug.LogError( "Can't write save with no decoded data to disk." );
            return false;
        }
        
        if ( save.decoded.bytes == null || save.decoded.bytes.Length == 0 )
        {
            Debug.LogError( "No save data to write." );
            return false;
        }

        if ( save.decoded.hash == null || save.decoded.hash.Length == 0 )
        {
            Debug.LogError( "No save hash to write." );
            return false;
        }

        if ( string.IsNullOrWhiteSpace(saveFilePath) )
        {
            Debug.LogError( "Invalid save file path to write to: " + saveFilePath );
            return false;
        }

        if ( string.IsNullOrWhiteSpace(saveFileHashPath) )
        {
            Debug.LogError( "Invalid save file path to write to: " + saveFileHashPath );
            return false;
        }

        try
        {
            string dataIOPath = Path.GetDirectoryName( saveFilePath );            
            if ( !Directory.Exists( dataIOPath ) )
            {
                Directory.CreateDirectory( dataIOPath );
            }
            
            File.WriteAllBytes( saveFilePath, save.decoded.bytes );


            dataIOPath = Path.GetDirectoryName( saveFileHashPath );            
            if ( !Directory.Exists( dataIOPath ) )
            {
                Directory.CreateDirectory( dataIOPath );
            }

            byte[] hash = save.decoded.hash;
            File.WriteAllBytes( saveFileHashPath, hash );
            
            return File.Exists( saveFilePath ) && File.Exists( saveFileHashPath );
        }
        catch ( System.Exception e )
        {
            Debug.LogException(e);
            return false;
        }
    }

    public static bool WriteToCurrentSavePath( BackendSave save )
    {
        if ( save == null )
        {
            Debug.LogError( "Can't write null save to disk." );
            return false;
        }
        
        return WriteToDisk( save, MetaLocalSaveWriter.SaveFileCurrentPath, MetaLocalSaveWriter.SaveFileCurrentHashPath );
    }

    public static bool WriteToOverrideSavePath( BackendSave save )
    {
        if ( save == null )
        {
            Debug.LogError( "Can't write null save to disk." );
            return false;
        }

        return WriteToDisk( save, MetaLocalSaveWriter.SaveFileOverridePath, MetaLocalSaveWriter.SaveFileOverrideHashPath );
    }

    private static byte[] GetLocalSaveData()
    {
        return System.IO.File.ReadAllBytes( MetaLocalSaveWriter.SaveFileCurrentPath );
    }

    private static byte[] GetLocalSaveHash()
    {
        return System.IO.File.ReadAllBytes( MetaLocalSaveWriter.SaveFileCurrentHashPath );
    }
}
