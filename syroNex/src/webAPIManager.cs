using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using x_commonLanlavia;

namespace syroNex
{
    /// <summary>
    /// The app's client for the Lanlavia server. Every request goes through the shared
    /// clsSystem.Client, whose bearer header viewLogin.Login sets after a successful login. The
    /// server's address is the string resource server_url, for example "http://localhost:5080/".
    /// </summary>
    public static class webAPIManager
    {
        #region / Public Methods

        /// <summary>
        /// Logs in with the state's username and password and the app's version. Token,
        /// IsVersionSupported and IsPasswordExpired are taken from the reply; when the server cannot
        /// be reached or its reply cannot be read, they keep their defaults and the result is false.
        /// </summary>
        public static async Task<bool> AttemptLogin()
        {
            // Cleared first, so a refusal from an earlier attempt is not reported again.
            clsSystem.IsVersionSupported = true;
            clsSystem.IsPasswordExpired = false;
            try
            {
                var request = new
                {
                    Username = clsSystem.State.Username,
                    Password = clsSystem.State.Password,
                    AppVersion = clsSystem.APP_VERSION,
                };

                using (var response = await clsSystem.Client.PostAsync(getUrl("api/login"), toJsonContent(request)))
                {
                    var reply = clsJson.Deserialize<LoginResponse>(await response.Content.ReadAsStringAsync());
                    clsSystem.Token = reply.Token;
                    clsSystem.IsVersionSupported = reply.IsVersionSupported;
                    clsSystem.IsPasswordExpired = reply.IsPasswordExpired;
                    return reply.Success;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Blocks its caller, which is the UI thread. The request runs on the thread pool, so its
        /// continuations never wait for the blocked UI thread. Empty when the request fails.
        /// </summary>
        public static LanlaviaFleetList GetFleets()
        {
            var list = Task.Run(() => getJson<LanlaviaFleetList>("api/fleets")).Result;
            return list?.Fleets != null ? list : new LanlaviaFleetList();
        }

        /// <summary>
        /// The groups of one of the user's fleets. Empty when the request fails.
        /// </summary>
        public static async Task<LanlaviaGroupList> GetGroups(int fleetId)
        {
            var list = await getJson<LanlaviaGroupList>("api/groups?fleetId=" + fleetId);
            return list?.Groups != null ? list : new LanlaviaGroupList();
        }

        /// <summary>
        /// Sends a unit command and returns whether the server accepted it. With updateServerMessage
        /// the reply's text (or the error, when the server cannot be reached) becomes
        /// clsSystem.ServerMessage; without it the current message is kept.
        /// </summary>
        public static async Task<bool> Configure(string cmd, bool updateServerMessage = true)
        {
            try
            {
                using (var response = await postUnitCommand(cmd))
                {
                    var text = await response.Content.ReadAsStringAsync();
                    if (updateServerMessage)
                        clsSystem.ServerMessage = text;

                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                if (updateServerMessage)
                    clsSystem.ServerMessage = ex.Message;

                return false;
            }
        }

        /// <summary>
        /// Sends a unit command and returns the reply's text whatever its status, or an empty
        /// string when the server cannot be reached.
        /// </summary>
        public static async Task<string> httpSendAPI(string cmd)
        {
            try
            {
                using (var response = await postUnitCommand(cmd))
                {
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        #endregion

        #region / Private Methods

        private static string getUrl(string path)
        {
            return clsApplication.AppContext.GetString(Resource.String.server_url).TrimEnd('/') + "/" + path;
        }

        private static StringContent toJsonContent(object request)
        {
            return new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Null when the request fails, the status is not a success, or the reply cannot be read.
        /// </summary>
        private static async Task<T> getJson<T>(string path) where T : class
        {
            try
            {
                using (var response = await clsSystem.Client.GetAsync(getUrl(path)))
                {
                    if (!response.IsSuccessStatusCode)
                        return null;

                    return clsJson.Deserialize<T>(await response.Content.ReadAsStringAsync());
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the unit and battery being registered and the chosen group to api/unit/{cmd}.
        /// </summary>
        private static Task<HttpResponseMessage> postUnitCommand(string cmd)
        {
            var request = new
            {
                SparatId = clsSystem.TransferSparta.SparatId,
                BatteryId = clsSystem.TransferSparta.BatteryId,
                GroupId = clsSystem.GroupId,
            };

            return clsSystem.Client.PostAsync(getUrl("api/unit/" + cmd), toJsonContent(request));
        }

        #endregion
    }
}
