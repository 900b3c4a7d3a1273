// Stand-in for the web site's database and request decoding: state seeded from the data file, sessions, one call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LanteTorSite
{
    public class Session
    {
        public string Token, TransactionId, Otp;
        public int OtpTries;
        public JsonObject User;
    }

    /// <summary>All site data (a mutable copy of the data file) and the sessions by token.</summary>
    public class SiteState
    {
        public readonly JsonObject Data;
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        int nNext = 1000;

        public SiteState(string strJson) =>
            Data = JsonNode.Parse(strJson, documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }).AsObject();

        public T Locked<T>(Func<T> fn) { lock (this) return fn(); }

        public int NextId() => ++nNext;

        public JsonArray List(string strName, JsonObject o = null) => (o ?? Data)[strName] as JsonArray ?? (JsonArray)((o ?? Data)[strName] = new JsonArray());

        public JsonObject Obj(string strName) => Data[strName] as JsonObject ?? (JsonObject)(Data[strName] = new JsonObject());

        public string Setting(string strName) => Call.Str(Obj("Settings")[strName]);

        public string Message(string strCode) => Call.Str(Obj("Messages")[strCode]) ?? strCode;

        public JsonObject FindUser(string strUserId, string strGroupId) => List("Users").OfType<JsonObject>().FirstOrDefault(u =>
            string.Equals(Call.Str(u["UserId"]), strUserId, StringComparison.OrdinalIgnoreCase) && string.Equals(Call.Str(u["GroupId"]), strGroupId, StringComparison.OrdinalIgnoreCase));

        public Session Open(JsonObject objUser)
        {
            Session o = new Session { User = objUser, Token = "T" + NextId() + Guid.NewGuid().ToString("N").Substring(0, 12), TransactionId = NextId().ToString() };
            return Sessions[o.Token] = o;
        }
    }

    /// <summary>One operation call: state, arguments, the fields of the first one and the token's session.</summary>
    public class Call
    {
        /// <summary>Key text of CommonMethods.Encrypt: AES-256-CBC, PKCS7, key = SHA-256(UTF-8 of it), Base64(IV + cipher text).</summary>
        const string REQUEST_KEY_TEXT = "IxtaVel|LanteTor|Request|Key|2012";
        public readonly SiteState S;
        public readonly JsonArray Args;
        public readonly string Root;
        /// <summary>The fields of the first argument's "key=value|.." request (decrypted when it is a CommonMethods.Encrypt text).</summary>
        public readonly Dictionary<string, string> Fields = new Dictionary<string, string>();

        public Call(SiteState s, JsonArray lstArgs, string strRoot)
        {
            S = s; Args = lstArgs; Root = strRoot;
            string strReq = Arg(0) ?? "";
            foreach (string strPart in (Decrypt(strReq) ?? strReq).Split('|'))
                if (strPart.IndexOf('=') > 0) Fields[strPart.Substring(0, strPart.IndexOf('='))] = strPart.Substring(strPart.IndexOf('=') + 1);
        }

        public string Arg(int i) => i < Args.Count ? Str(Args[i]) : null;

        public string this[string strKey] => Fields.TryGetValue(strKey, out string s) ? s : null;

        /// <summary>The session of the token (request field 7 or 4, else the plain argument: [req, token, txn] or [token, txn]); null = 109.</summary>
        public Session Session => S.Sessions.TryGetValue(this["7"] ?? this["4"] ?? Arg(Args.Count >= 3 ? 1 : 0) ?? "", out Session o) ? o : null;

        public static string Str(JsonNode n) => n == null ? null : n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString();

        public static string Decrypt(string strCipher)
        {
            try
            {
                byte[] b = Convert.FromBase64String(strCipher);
                if (b.Length < 32 || b.Length % 16 != 0) return null;
                using (Aes aes = Aes.Create())
                {
                    aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(REQUEST_KEY_TEXT));
                    return Encoding.UTF8.GetString(aes.DecryptCbc(b.AsSpan(16), b.AsSpan(0, 16), PaddingMode.PKCS7));
                }
            }
            catch (FormatException) { return null; }
            catch (CryptographicException) { return null; }
        }
    }
}
