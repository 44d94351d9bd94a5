/*
 * Makes two JSON POSTs in a fixed order. The first sends login and security key to the auth URL
 * and gets back an access token and an API base URL. The second posts a task on the configured
 * form, with the account id and name as fields, authorized by that token. The new task's id, the
 * form id and the account id fill the QR template's placeholders. Any exception on the way,
 * including the one WebClient throws for an HTTP error status, is logged and turned into null.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin.Logger;

namespace Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin
{
    /// <summary>
    /// Creates this restaurant's support-chat task in the ticket service and gives the QR text that
    /// opens it.
    /// </summary>
    public class QRService
    {
        private readonly PluginLogger _logger = new PluginLogger("QRService");
        private readonly string _authUrl;
        private readonly string _login;
        private readonly string _securityKey;
        private readonly string _accountId;
        private readonly string _accountName;

        public QRService(string authUrl, string login, string securityKey, string accountId, string accountName)
        {
            _authUrl = authUrl;
            _login = login;
            _securityKey = securityKey;
            _accountId = accountId;
            _accountName = accountName;
        }

        /// <summary>
        /// Null when the task could not be created; the reason is logged.
        /// </summary>
        public string GetQR()
        {
            try
            {
                JObject auth = Post(_authUrl, null, new JObject
                {
                    ["login"] = _login,
                    ["security_key"] = _securityKey
                });
                // api_url is used as a prefix, so it has to end with a slash: a base ending in v4/
                // gives v4/tasks.
                JObject created = Post((string)auth["api_url"] + "tasks", (string)auth["access_token"], new JObject
                {
                    ["form_id"] = Consts.Settings.AssistantFormId,
                    ["fields"] = new JArray(
                        new JObject { ["name"] = Consts.Settings.AccountIdFieldName, ["value"] = _accountId },
                        new JObject { ["name"] = Consts.Settings.AccountNameFieldName, ["value"] = _accountName })
                });
                return Consts.Settings.QrTemplate
                    .Replace("{formId}", Consts.Settings.AssistantFormId.ToString())
                    .Replace("{taskId}", (string)created["task"]["id"])
                    .Replace("{crmId}", _accountId);
            }
            catch (Exception ex)
            {
                _logger.Error("Could not create the support-chat task", ex);
                return null;
            }
        }

        private static JObject Post(string url, string accessToken, JObject body)
        {
            // A new WebClient per call keeps no headers between the two requests; UTF-8 encoding
            // sends non-ASCII account names as UTF-8 bytes.
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // The auth call passes null, so it goes out with no Authorization header.
                if (accessToken != null)
                    client.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
                // UploadString sends a POST; a non-success status throws, and JObject.Parse throws
                // unless the reply is a JSON object.
                return JObject.Parse(client.UploadString(url, body.ToString()));
            }
        }
    }
}
