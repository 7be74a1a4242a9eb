/*
 * Persists an MSAL token cache by registering before-access and after-access callbacks on an
 * ITokenCache. EnableSerialization chooses the store from the caller kind and the
 * centralized-settings flag. The three stores are an encrypted local file, the remote cache
 * service in MsalCacheServiceHandler, and a MsalCache table reached through a SQL connection. Each
 * before-access callback loads stored bytes with DeserializeMsalV3, and each after-access callback
 * writes back only when the cache reports a change. The settings are kept in a static field that
 * the callbacks read when they fire, so the last EnableSerialization call decides the settings for
 * every registered cache.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Jet.Encryption;
using GartaDex;
using Microsoft.Identity.Client;

namespace Telrirex.Data.Shared.Wrappers
{
    internal static class TokenCacheHelper
    {
        #region Static Fields
        /// <summary>
        /// Key passed to both the Encrypt and Decrypt extensions; changing it makes existing cache
        /// files unreadable.
        /// </summary>
        private const ulong CacheEncryptionKey = 8259639208301414100ul;
        /// <summary>
        /// The cache file sits in the application data folder, which CheckCreateMsalCacheFolder
        /// creates if needed.
        /// </summary>
        static readonly string CacheFilePath = EnvironmentUtility.ApplicationDataPath + "\\MsalCache.bin";
        /// <summary>
        /// Serializes cache-file reads and writes between threads of this process only.
        /// </summary>
        static readonly object FileLock = new object();
        private static JetSettingsForMsal MsalSettings = new JetSettingsForMsal();
        #endregion

        #region Internal Members
        /// <summary>
        /// Registers the token cache serialization callbacks
        /// </summary>
        /// <param name="tokenCache"></param>
        /// <param name="msalSettings"></param>
        internal static void EnableSerialization(ITokenCache tokenCache, JetSettingsForMsal msalSettings)
        {
            // Stored before registration because the service and SQL callbacks read this field
            // when they fire, not when they are registered.
            MsalSettings = msalSettings;

            // Default Jet Cache
            if (msalSettings.MsalCaller == Caller.Default && !msalSettings.UseCentralizedSettings)
            {
                tokenCache.SetBeforeAccess(BeforeAccessNotification);
                tokenCache.SetAfterAccess(AfterAccessNotification);   
            }
            // Jet Cache via WCF Service
            else if (msalSettings.MsalCaller == Caller.Default && msalSettings.UseCentralizedSettings)
            {
                tokenCache.SetBeforeAccess(BeforeAccessNotificationService);
                tokenCache.SetAfterAccess(AfterAccessNotificationService);
            }
            else if (msalSettings.MsalCaller == Caller.Jet)
            {
                // A Jet caller uses the SQL store whatever the centralized flag says. Any other
                // caller kind matches no branch and gets no callbacks, so nothing is persisted.
                tokenCache.SetBeforeAccess(BeforeAccessNotificationSQL);
                tokenCache.SetAfterAccess(AfterAccessNotificationSQL);
            }
        }
        #endregion

        #region Private Members
        #region File Cache Methods
        /// <summary>
        /// Reads the token cache from the encrypted cache file
        /// </summary>
        /// <param name="args"></param>
        private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            try
            {
                // Create the Jet Cache Folder if not exists
                CheckCreateMsalCacheFolder();

                lock (FileLock)
                {
                    if (File.Exists(CacheFilePath))
                    {
                        string encryptedCache = File.ReadAllText(CacheFilePath);
                        // The file holds encrypted base64 text. Decrypting it gives the base64
                        // string, which is then decoded to the serialized MSAL bytes.
                        string cacheData = encryptedCache.Decrypt(CacheEncryptionKey);
                        args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath) ? Convert.FromBase64String(cacheData) : null);
                    }
                    else
                        args.TokenCache.DeserializeMsalV3(null);
                }
            }
            catch (Exception)
            {
                // Any failure while reading, decrypting or decoding resets the cache to empty
                // instead of propagating the exception.
                args.TokenCache.DeserializeMsalV3(null);
            }
        }

        private static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // Reverses the read path, and only when MSAL reports a change: serialize,
            // base64-encode, encrypt, then overwrite the file.
            if (args.HasStateChanged)
                lock (FileLock)
                {
                    string base64Cache = Convert.ToBase64String(args.TokenCache.SerializeMsalV3());
                    string encryptedCache = base64Cache.Encrypt(CacheEncryptionKey);
                    File.WriteAllText(CacheFilePath, encryptedCache);
                }
        }
        #endregion

        #region Jet Cache Service Based Operations
        /// <summary>
        /// Gets the MSAL cache from the Jet Cache Service
        /// </summary>
        /// <param name="args"></param>
        private static void BeforeAccessNotificationService(TokenCacheNotificationArgs args)
        {
            // A null result leaves the token cache as it is instead of clearing it.
            byte[] cacheData = GetSetSQLCacheUsingService(args, true);
            if (cacheData != null)
                args.TokenCache.DeserializeMsalV3(cacheData);
        }

        private static void AfterAccessNotificationService(TokenCacheNotificationArgs args)
        {
            if (args.HasStateChanged)
                GetSetSQLCacheUsingService(args, false);
        }
        #endregion

        #region Jet Cache SQL Based Operations
        /// <summary>
        /// Gets the MSAL cache from the Jet database
        /// </summary>
        /// <param name="args"></param>
        private static void BeforeAccessNotificationSQL(TokenCacheNotificationArgs args)
        {
            // Same contract as the service version: when no row exists the result is null and the
            // cache is left untouched.
            byte[] cacheData = GetSetSQLCache(args, true);
            if (cacheData != null)
                args.TokenCache.DeserializeMsalV3(cacheData);
        }

        private static void AfterAccessNotificationSQL(TokenCacheNotificationArgs args)
        {
            if (args.HasStateChanged)
                GetSetSQLCache(args, false);
        }
        #endregion

        #region Cache Helper Methods
        private static byte[] GetSetSQLCacheUsingService(TokenCacheNotificationArgs args, bool getCache)
        {
            byte[] cache = null;
            // The get path blocks on Result, so an exception from the service call arrives wrapped
            // in AggregateException. The set task is started but not awaited, so this method can
            // return before the write finishes.
            if (getCache)
                cache = MsalCacheServiceHandler.GetMsalCacheAsync(MsalSettings)?.Result;
            else
                MsalCacheServiceHandler.SetMsalCacheAsync(MsalSettings, args.TokenCache.SerializeMsalV3());
            return cache;
        }

        private static byte[] GetSetSQLCache(TokenCacheNotificationArgs args, bool getCache)
        {
            byte[] cache = null;
            using (SqlConnection cn = new SqlConnection(MsalSettings.SqlConnectionString))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("", cn))
                {
                    if (getCache)
                    {
                        // Only the first row returned is read.
                        cmd.CommandText = "Select Cache FROM MsalCache";
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            if (rdr.Read())
                                cache = (byte[])rdr["Cache"];
                            rdr.Close();
                        }
                    }
                    else
                    {
                        // The parameter is built here but added only after the command text is
                        // switched, so the SELECT runs with no parameters.
                        SqlParameter paramCache = new SqlParameter("@Cache", SqlDbType.VarBinary)
                        {
                            Value = args.TokenCache.SerializeMsalV3()
                        };
                        cmd.CommandText = "SELECT TOP 1 Id FROM MsalCache";
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            // The Id of the first row decides between updating that row and
                            // inserting a new one. The reader is closed before the same command is
                            // reused for the write.
                            bool hasRow = rdr.Read();
                            cmd.CommandText = hasRow ? ("UPDATE MsalCache SET Cache = @Cache, LastUpdatedDate = GETDATE() WHERE Id = @Id") : 
                                ("INSERT INTO MsalCache (Cache,LastUpdatedDate) VALUES (@Cache,GETDATE())");
                            if (hasRow)
                                cmd.Parameters.AddWithValue("@Id", rdr["Id"]);
                            rdr.Close();
                        }
                        cmd.Parameters.Add(paramCache);
                        cmd.ExecuteNonQuery();
                    }
                }
                cn.Close();
            }
            return cache;
        }

        private static void CheckCreateMsalCacheFolder()
        {
            // Creates the application data folder so later file writes do not fail on a missing
            // directory. It then deletes any same-named cache file under the other data path and
            // ignores errors from that deletion.
            if (!Directory.Exists(EnvironmentUtility.ApplicationDataPath))
                Directory.CreateDirectory(EnvironmentUtility.ApplicationDataPath);

            try
            {
                if (File.Exists(EnvironmentUtility.BelroTiaApplicationDataPath + "\\MsalCache.bin"))
                    File.Delete(EnvironmentUtility.BelroTiaApplicationDataPath + "\\MsalCache.bin");
            }
            catch { }
        }
        #endregion
        #endregion
    }
}
