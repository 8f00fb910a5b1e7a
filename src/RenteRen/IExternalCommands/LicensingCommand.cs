/*
 * Opens a licensing window with four actions: start a trial, authorize, validate and release a
 * license. Each action POSTs a JSON body to the license server. On HTTP 200 it updates the
 * registry config, the global license state and config, the ribbon buttons and the view model. The
 * handlers go to the view model's constructor and report results through ShowDialog, which needs
 * the static _window set by Execute. The stored state becomes Unauthorized after a trial,
 * Authorized after authorize, Valid after validate and Invalid after release.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SimpleJSON;
using RenteRen.Libs;
using RenteRen.ViewModels;
using RenteRen.Views;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Windows;
using static LicenseClient;

namespace RenteRen.IExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class LicensingCommand : IExternalCommand
    {
        private static Window _window;
        private static LicensingViewModel _licensingVM;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Reloads the stored license configuration on every run, before the view model is
            // built.
            LicenseConfiguration.LoadLicenseConfiguration();

            _licensingVM = new LicensingViewModel(
                NewTrial,
                Authorize,
                Validate,
                Release)
            {
                CloseAction = CloseAction
            };

            // Topmost keeps the licensing window above Revit while it is open.
            _window = new LicensingWindow(_licensingVM)
            {
                Topmost = true
            };
            _window.ShowDialog();
            return Result.Succeeded;
        }

        /// <summary>
        /// Restores and raises the window first and shows the message after it, so the task dialog
        /// appears over a visible window.
        /// </summary>
        private void ShowDialog(string title, string message)
        {
            if (!_window.IsVisible)
                _window.Show();

            if (_window.WindowState == WindowState.Minimized)
                _window.WindowState = WindowState.Normal;

            _window.Activate();
            _window.Topmost = true;
            _window.Topmost = false;

            TaskDialog.Show(title, message);
        }

        /// <summary>
        /// async void means callers cannot await this method or see its exceptions, so every
        /// failure must be handled by the catch below.
        /// </summary>
        public async void NewTrial(string email)
        {
            try
            {
                var req = new JSONObject();
                req.Add("email", new JSONString(email));
                HttpClient httpClient = new HttpClient();
                // The request body is just {"email": ...}. The response body is parsed only for a
                // 200 status.
                HttpResponseMessage response = await httpClient.PostAsync($"{LicenseConfiguration.UrlPrefix}/trial/new", new StringContent(req.ToString()));

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var json = JSON.Parse(content);
                    // The token is null if the response has no "token" key.
                    var token = json.AsObject.GetValueOrDefault("token", null);
                    // The trial's validation is built locally: config "TRIAL", expiring 30 days
                    // from the current local time. For example, a trial created at noon on the 1st
                    // expires at noon on the 31st of a 30-day month.
                    var validation = new Validation(
                        config: "TRIAL",
                        expiresAt: DateTime.Now.AddDays(30)
                        );

                    // The authToken is stored empty because the trial has not been authorized yet.
                    LicenseConfiguration.SaveJsonConfigToRegistry(email, token, "", validation);
                    LicenseConfiguration.CurrentLicenseState = LicenseConfiguration.LicenseState.Unauthorized;
                    LicenseConfiguration.SetCurrentLicenseConfig(validation.Config);
                    LicenseConfiguration.RefreshButtons();

                    // The view model keeps this token and validation; Authorize later reuses that
                    // same Validation.
                    _licensingVM.Token = token;
                    _licensingVM.Validation = validation;
                    _licensingVM.UpdateButtons();
                    
                    ShowDialog("Success", "New Trial Successfully Created");
                }
                else
                {
                    ShowDialog("Error", $"Creating New Trial Failed With Status Code: {response.StatusCode.ToString()}");
                }
            }
            catch (Exception e)
            {
                Util.LogException(e);
                ShowDialog("Error", $"Error During New Trial Creation");

            }
        }

        /// <summary>
        /// Generates a random authToken on the client, sends it to the server with email and token,
        /// and persists it only when the server answers 200.
        /// </summary>
        public async void Authorize(string email, string token)
        {
            try
            {
                var req = new JSONObject();
                req.Add("email", new JSONString(email));
                req.Add("token", new JSONString(token));
                string authToken = LicenseClient.GenerateBase64String(64);
                req.Add("authToken", new JSONString(authToken));
                HttpClient httpClient = new HttpClient();
                HttpResponseMessage response = await httpClient.PostAsync($"{LicenseConfiguration.UrlPrefix}/authorize", new StringContent(req.ToString()));

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Saves the view model's current Validation (from a trial or an earlier
                    // validate) together with the new authToken.
                    LicenseConfiguration.SaveJsonConfigToRegistry(email, token, authToken, _licensingVM.Validation);
                    LicenseConfiguration.CurrentLicenseState = LicenseConfiguration.LicenseState.Authorized;
                    LicenseConfiguration.SetCurrentLicenseConfig(_licensingVM.Validation.Config);
                    LicenseConfiguration.RefreshButtons();

                    _licensingVM.AuthToken = authToken;
                    _licensingVM.UpdateButtons();
                    ShowDialog("Success", "License Successfully Authorized");
                }
                else
                {
                    ShowDialog("Error", $"License Authorization Failed With Status Code: {response.StatusCode.ToString()}");
                }
            }
            catch (Exception e)
            {
                // Logs the full exception, but the dialog shows only a generic message.
                Util.LogException(e);
                ShowDialog("Error", $"Error During License Authorization");
            }
        }

        /// <summary>
        /// The server response must contain "config" and "expiresAt". A missing or unparsable date
        /// makes DateTime.Parse throw, and the catch below reports that.
        /// </summary>
        public async void Validate(string email, string token, string authToken)
        {
            try
            {
                var req = new JSONObject();
                req.Add("email", new JSONString(email));
                req.Add("token", new JSONString(token));
                req.Add("authToken", new JSONString(authToken));

                HttpClient httpClient = new HttpClient();
                HttpResponseMessage response = await httpClient.PostAsync($"{LicenseConfiguration.UrlPrefix}/validate", new StringContent(req.ToString()));

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var json = JSON.Parse(content);
                    var config = json.AsObject.GetValueOrDefault("config", null);
                    var expiresAtString = json.AsObject.GetValueOrDefault("expiresAt", null);
                    // DateTime.Parse reads the string with the current culture's date rules.
                    var expiresAt = DateTime.Parse(expiresAtString);
                    Validation validation = new Validation(config, expiresAt);

                    LicenseConfiguration.SaveJsonConfigToRegistry(email, token, authToken, validation);
                    LicenseConfiguration.CurrentLicenseState = LicenseConfiguration.LicenseState.Valid;
                    LicenseConfiguration.SetCurrentLicenseConfig(validation.Config);
                    LicenseConfiguration.RefreshButtons();
                    
                    // The view model's Token, AuthToken and Validation are left as they were; only
                    // the stored config and buttons change.
                    _licensingVM.UpdateButtons();
                    ShowDialog("Success", "License Successfully Validated");
                }
                else
                {
                    ShowDialog("Error", $"License Validation Failed With Status Code: {response.StatusCode.ToString()}");
                }
            }
            catch (Exception e)
            {
                // The exception message is shown in the dialog.
                ShowDialog("Error", $"Error During License Validation: {e.Message}");
            }
        }


        /// <summary>
        /// After the server confirms, clears the local license by storing an empty authToken and a
        /// validation with an empty config and DateTime's default value.
        /// </summary>
        public async void Release(string email, string token, string authToken)
        {
            try
            {
                var req = new JSONObject();
                req.Add("email", new JSONString(email));
                req.Add("token", new JSONString(token));
                req.Add("authToken", new JSONString(authToken));

                HttpClient httpClient = new HttpClient();
                HttpResponseMessage response = await httpClient.PostAsync($"{LicenseConfiguration.UrlPrefix}/release", new StringContent(req.ToString()));

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    LicenseConfiguration.SaveJsonConfigToRegistry(email, token, "", new Validation("", new DateTime()));
                    LicenseConfiguration.CurrentLicenseState = LicenseConfiguration.LicenseState.Invalid;
                    // A null config clears the current license config used by the command gates.
                    LicenseConfiguration.SetCurrentLicenseConfig(null);
                    LicenseConfiguration.RefreshButtons();
                    
                    _licensingVM.AuthToken = "";
                    // The view model's validation config becomes null, while the stored one above
                    // is an empty string.
                    _licensingVM.Validation = new Validation(null, new DateTime());
                    _licensingVM.UpdateButtons();
                    ShowDialog("Success", $"License Successfully Released");
                }
                else
                {
                    ShowDialog("Error", $"License Validation Failed With Status Code: {response.StatusCode.ToString()}");
                }
            }
            catch (Exception e)
            {
                ShowDialog("Error", $"Error During License Release: {e.Message}");
            }
        }

        /// <summary>
        /// Hides the window by collapsing it rather than closing it. The window object survives, so
        /// ShowDialog can make it visible again.
        /// </summary>
        private void CloseAction()
        {
            if (_window != null && _window.IsVisible)
            {
                _window.Visibility = Visibility.Collapsed;
            }
        }
    }
}
