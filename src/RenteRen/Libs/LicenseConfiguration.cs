/*
 * Keeps the license details in static state and turns them into button enablement.
 * LoadLicenseConfiguration reads a JSON string from the current user's registry through
 * ReadJsonConfigFromRegistry and builds a Validation from the cached config and expiry. If an auth
 * token is cached, it posts the credentials to the validate endpoint, and an OK reply replaces
 * Validation and marks the state Valid. It then maps the config string to a LicenseConfig and
 * calls RefreshButtons, which asks DisallowCommand about each command. SaveJsonConfigToRegistry
 * writes the same five keys the loader reads, and HealthCheck separately records the server
 * status.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using Microsoft.Win32;
using Autodesk.Revit.UI;
using SimpleJSON;
using static LicenseClient;

namespace RenteRen.Libs
{
    public class LicenseConfiguration
    {
        /// <summary>
        /// Set only by HealthCheck; nothing else in this class reads it.
        /// </summary>
        public enum ServerStatus { Offline, Online };

        public static string Email { get; private set; }
        public static string Token { get; private set; }
        public static string AuthToken { get; private set; }
        /// <summary>
        /// Starts from the registry copy and is replaced by the server's reply when validation
        /// succeeds.
        /// </summary>
        public static Validation Validation { get; private set; }
        public static ServerStatus CurrentServerStatus { get; private set; }

        public enum LicenseConfig { Invalid, Trial, Custom, Full };
        public static LicenseConfig CurrentLicenseConfig { get; private set; }

        /// <summary>
        /// The member order is relied on: DisallowCommand treats every value below Valid as
        /// blocked, so a new member must be placed with that comparison in mind.
        /// </summary>
        public enum LicenseState: int { Invalid, Unauthorized, Authorized, Valid, };
        /// <summary>
        /// Has a public setter, but within this class it only ever becomes Valid, after an OK
        /// validate reply.
        /// </summary>
        public static LicenseState CurrentLicenseState { get; set; }

        // URL
        public static readonly string UrlPrefix = "https://licensing.example/api/v1";

        // Technically licenses should be in the AppData/User directoy, but using the registry makes
        // it easier to retreive and determine that the software has been used before.
        private static readonly string _registryKey = @"SOFTWARE\RenteRen\Revit";

        /// <summary>
        /// The method is async void, so it returns to its caller at the first await and the state
        /// and buttons change later, when the reply arrives.
        /// </summary>
        public static async void LoadLicenseConfiguration()
        {
            JSONNode config_json = JSON.Parse(ReadJsonConfigFromRegistry());
            // A missing key or value arrives here as an empty string; then nothing is loaded,
            // every static field keeps its current value and RefreshButtons is not called.
            if (null == config_json || config_json == "")
            {
                // Nothing to do here.
            }
            else
            {
                JSONObject config_object = config_json.AsObject;

                // Missing keys fall back to empty strings.
                Email = config_object.GetValueOrDefault("email", "");
                Token = config_object.GetValueOrDefault("token", "");
                AuthToken = config_object.GetValueOrDefault("authToken", "");

                JSONNode config = config_object.GetValueOrDefault("config", "");
                JSONNode expires_at = config_object.GetValueOrDefault("expiresAt", "");

                // The cached expiry is parsed with US English date rules; this Validation is the
                // one kept whenever the server check does not succeed.
                Validation = new Validation(config, Convert.ToDateTime(expires_at, new CultureInfo("en-US")));

                // First validate what has been cached, since that will be the fastest.
                if (AuthToken != null && AuthToken != "")
                {
                    // Any failure in the request or in reading the reply is logged, and the cached
                    // Validation and current state remain.
                    try
                    {
                        // The body carries the same three credentials stored in the registry.
                        JSONObject req = new JSONObject();
                        req.Add("email", new JSONString(Email));
                        req.Add("token", new JSONString(Token));
                        req.Add("authToken", new JSONString(AuthToken));

                        HttpClient httpClient = new HttpClient();
                        HttpResponseMessage response = await httpClient.PostAsync($"{UrlPrefix}/validate", new StringContent(req.ToString()));

                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            string content = await response.Content.ReadAsStringAsync();
                            JSONNode rspJson = JSON.Parse(content);

                            JSONNode cfg = rspJson.AsObject.GetValueOrDefault("config", "");
                            // Unlike the cached value, this expiry is parsed with the current
                            // culture.
                            JSONNode expiresAtString = rspJson.AsObject.GetValueOrDefault("expiresAt", "0");

                            DateTime expiresAtDT = DateTime.Parse(expiresAtString);

                            Validation = new Validation(cfg, expiresAtDT);
                            // This is the only path that makes the state Valid; a non-OK status
                            // leaves it unchanged.
                            CurrentLicenseState = LicenseState.Valid;
                        }
                        else
                        {
                            // Only logged; nothing else changes for a non-OK status.
                            Util.Log($"License Validation Failed With Status Code: {response.StatusCode.ToString()}");
                        }
                    }
                    catch (Exception exception)
                    {
                        Util.LogException(exception);
                    }
                }

                // Runs whether or not the check succeeded. If no reply arrived and the state was
                // not already Valid, RefreshButtons disables every command except licensing.
                SetCurrentLicenseConfig(Validation.Config);
                LicenseConfiguration.RefreshButtons();
            }
        }

        #region Helper functions

        public static string DISALLOW_COMMAND_MESSGE
        {
            get => "Current license key does not allow user to access this command. To validate or upgrade your license, run the Licensing command.";
        }

        /// <summary>
        /// Returns an empty string when the key or its Config value is absent; the key is closed
        /// before returning.
        /// </summary>
        private static string ReadJsonConfigFromRegistry()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(_registryKey);
            if (key != null)
            {
                var value = key.GetValue("Config", null);
                key.Close();
                return value != null ? value.ToString() : "";
            } else
            {
                return "";
            }
        }

        /// <summary>
        /// Writes the same keys LoadLicenseConfiguration reads. A null validation stores empty
        /// config and expiry strings. The expiry is written with ToLongDateString, which follows
        /// the current culture.
        /// </summary>
        public static void SaveJsonConfigToRegistry(string email, string token, string authToken, Validation validation)
        {
            JSONObject config = new JSONObject();
            config.Add("email", new JSONString(email));
            config.Add("token", new JSONString(token));
            config.Add("authToken", new JSONString(authToken));

            if (validation != null)
            {
                config.Add("config", new JSONString(validation.Config));

                DateTime expiresAt = validation.ExpiresAt;
                string expiresAtString = expiresAt.ToLongDateString();
                config.Add("expiresAt", new JSONString(expiresAtString));
            } else
            {
                config.Add("config", new JSONString(""));
                config.Add("expiresAt", new JSONString(""));
            }

            // A failed registry write is only logged and does not reach the caller.
            try
            {
                RegistryKey key = Registry.CurrentUser.CreateSubKey(_registryKey);
                key.SetValue("Config", config.ToString(), RegistryValueKind.String);
                key.Close();
            } catch (Exception exception)
            {
                Util.LogException(exception);
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "TRIAL" gives Trial, while "trial", an empty
        /// string or null falls to Invalid.
        /// </summary>
        public static void SetCurrentLicenseConfig(string config)
        {
            switch (config)
            {
                case "TRIAL":
                    CurrentLicenseConfig = LicenseConfig.Trial;
                    break;
                case "CUSTOM":
                    CurrentLicenseConfig = LicenseConfig.Custom;
                    break;
                case "FULL":
                    CurrentLicenseConfig = LicenseConfig.Full;
                    break;
                default:
                    CurrentLicenseConfig = LicenseConfig.Invalid;
                    break;
            }
        }

        // This function is a little different. It's more to just report back
        // the status of the license server to the user. We don't really care
        // if the server responds, right now. If the server doesn't respond, it
        // means that the user needs to contact us because the server is offline
        // for some unknown reason.
        public static void HealthCheck()
        {
            LicenseClient lc = new LicenseClient(UrlPrefix);
            string res = lc.HealthCheck();
            // Only a result equal to the text "null" counts as Online; every other result,
            // including an empty string, gives Offline.
            if (res == "null")
            {
                CurrentServerStatus = ServerStatus.Online;
            }
            else
            {
                CurrentServerStatus = ServerStatus.Offline;
            }
        }

        /// <summary>
        /// Trace: "LicensingCommand" is always allowed. Any other command is blocked while the
        /// state is below Valid. At Valid, Trial and Full allow it, and Invalid and Custom block
        /// it. For example, the state Valid with the config Custom blocks "Numbering".
        /// </summary>
        public static bool DisallowCommand(string command)
        {
            if (command == "LicensingCommand")
            {
                return false;
            }

            if (CurrentLicenseState < LicenseState.Valid)
            {
                return true;
            }

            switch (CurrentLicenseConfig)
            {
                // LicensingCommand has already returned above, so these two cases block every
                // command they see.
                case LicenseConfig.Invalid:
                    return command != "LicensingCommand";
                case LicenseConfig.Custom:
                    return command != "LicensingCommand";
                default:
                    return false;
            }
        }

        /// <summary>
        /// Each button is enabled exactly when DisallowCommand returns false, so this must run
        /// after the state and config are set.
        /// </summary>
        public static void RefreshButtons()
        {
            RenteRen.BatchExportButton.Enabled = !LicenseConfiguration.DisallowCommand("BatchExport");
            RenteRen.CombineStraightToFittingButton.Enabled = !LicenseConfiguration.DisallowCommand("CombineStraightToFitting");
            RenteRen.NumberingButton.Enabled = !LicenseConfiguration.DisallowCommand("Numbering");

            RenteRen.ShowAllServicesButton.Enabled = !LicenseConfiguration.DisallowCommand("ShowAllServices");
            RenteRen.HideServicesButton.Enabled = !LicenseConfiguration.DisallowCommand("HideServices");
            RenteRen.IsolateServicesButton.Enabled = !LicenseConfiguration.DisallowCommand("IsolateServices");
            RenteRen.ElementDataButton.Enabled = !LicenseConfiguration.DisallowCommand("ElementData");
            RenteRen.MatchPropertiesButton.Enabled = !LicenseConfiguration.DisallowCommand("MatchProperties");

            // The LicensingCommand must always be available
            RenteRen.LicensingCommandButton.Enabled = true;
        }

        #endregion
    }
}
