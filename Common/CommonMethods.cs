using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using IxtaVel.Messages;

namespace IxtaVel.Common
{
    #region CommonMethods

    /// <summary>Helpers shared by the shell and the products.</summary>
    public static class CommonMethods
    {
        /// <summary>The request key is SHA-256 of this text's UTF-8 bytes; the site holds the same.</summary>
        private const string REQUEST_KEY_TEXT = "IxtaVel|LanteTor|Request|Key|2012";

        /// <summary>
        /// Encrypts a request for the site: AES-256-CBC with PKCS7 padding and a random IV;
        /// returns Base64(IV + cipher text) of the UTF-8 text.
        /// </summary>
        public static string Encrypt(string strPlainText)
        {
            using (Aes objAes = Aes.Create())
            {
                objAes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(REQUEST_KEY_TEXT));
                byte[] arrCipher = objAes.EncryptCbc(Encoding.UTF8.GetBytes(strPlainText ?? string.Empty), objAes.IV, PaddingMode.PKCS7);
                byte[] arrResult = new byte[16 + arrCipher.Length];
                objAes.IV.CopyTo(arrResult, 0);
                arrCipher.CopyTo(arrResult, 16);
                return Convert.ToBase64String(arrResult);
            }
        }

        /// <summary>
        /// On code 109 records the expiry and, on the UI thread, sends SessionExpiredMessage and operation "103" to
        /// the shell (the session-expired page). Other codes and null do nothing. Callable from any thread.
        /// </summary>
        public static void ValidateSession(WebGenericResponse objResponse)
        {
            if (objResponse == null || objResponse.ResponseCode != 109)
                return;
            User.SessionExpiryCode = 109;
            Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Messenger.Default.Send<SessionExpiredMessage>(new SessionExpiredMessage(109));
                ServiceManager.InvokeOperation("0", "103", null);
            }));
        }

        /// <summary>Site root: the application's address without "ClientBin/..." (ends with '/').</summary>
        public static string GetSiteRoot()
        {
            string strSource = Application.Current.Host.Source.AbsoluteUri;
            int iIndex = strSource.IndexOf("ClientBin/", StringComparison.OrdinalIgnoreCase);
            return strSource.Substring(0, iIndex >= 0 ? iIndex : strSource.LastIndexOf('/') + 1);
        }

        /// <summary>The sign-in page (site root) the logout and expiry pages return to.</summary>
        public static string GetIxtaVelUrl()
        {
            return GetSiteRoot();
        }

        /// <summary>Base64 of the UTF-8 text.</summary>
        public static string EncodeToBase64(string strText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(strText ?? string.Empty));
        }
    }

    #endregion

    #region ISManager

    /// <summary>One value per isolated-storage file: text as is, other types as DataContract XML.</summary>
    public static class ISManager<T>
    {
        /// <summary>The stored value; default (null) when missing or unreadable.</summary>
        public static T Retrieve(string strFileName)
        {
            try
            {
                using (IsolatedStorageFile objStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!objStore.FileExists(strFileName))
                        return default(T);
                    using (IsolatedStorageFileStream objStream = new IsolatedStorageFileStream(strFileName, FileMode.Open, objStore))
                        return typeof(T) == typeof(string) ? (T)(object)new StreamReader(objStream).ReadToEnd() : (T)new DataContractSerializer(typeof(T)).ReadObject(objStream);
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("ISManager.cs", "Retrieve", ex);
                return default(T);
            }
        }

        /// <summary>Stores a value, replacing the file.</summary>
        public static void Store(string strFileName, T objValue)
        {
            try
            {
                using (IsolatedStorageFile objStore = IsolatedStorageFile.GetUserStoreForApplication())
                using (IsolatedStorageFileStream objStream = new IsolatedStorageFileStream(strFileName, FileMode.Create, objStore))
                {
                    if (typeof(T) != typeof(string))
                        new DataContractSerializer(typeof(T)).WriteObject(objStream, objValue);
                    else
                        using (StreamWriter objWriter = new StreamWriter(objStream))
                            objWriter.Write((string)(object)objValue);
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("ISManager.cs", "Store", ex);
            }
        }
    }

    #endregion

    /// <summary>Keys of the "key=value|key=value" requests.</summary>
    public enum RequestHeader
    {
        TokenId = 7,
        FormName = 64,
        ClientId = 67,
        Password = 68,
        GroupId = 396,
        UserCode = 397,
        TemplateId = 5015
    }
}
