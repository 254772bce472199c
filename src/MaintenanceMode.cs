using syberia.Helpers;
using syberia.Model;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace syberia.MaintenanceModeChecker
{
    public static class MaintenanceMode
    {
        /// <summary>
        /// Negative minute offsets: DateTime.Now.AddMinutes(-1) marks the point before which a
        /// check counts as stale.
        /// </summary>
        private static int _defaultTimeCheck = -1;
        private static int _currentCheck = -1;
        /// <summary>
        /// Used both as the recheck window and as the lead time before MaintenanceStarts.
        /// </summary>
        private static int _almostInMaintenance = -10;

        private static MaintenanceModeResponse _response;

        private static DateTime? _lastCheck;

        public static MaintenanceModeResponse Maintenance => _response;

        private static readonly object _lock = new object();

        public static async Task<bool> InMaitenance()
        {
            // A cached answer is reused only while the last check is newer than _currentCheck
            // minutes ago (1 minute by default, 10 while maintenance is over 10 minutes off); during active
            // maintenance it is refreshed on every call.
            if (_lastCheck == null || DateTime.Now.AddMinutes(_currentCheck) > _lastCheck || IsInMaintenance)
                await UpdateMaintenance();

            return IsInMaintenance;
        }

        public static bool HadResponse
        {
            get
            {
                if (_response is null || string.IsNullOrWhiteSpace(_response.ApplicationName)) return false;
                // True only when a named response exists and it is still within the current
                // recheck window.
                return DateTime.Now.AddMinutes(_currentCheck) < _lastCheck;
            }
        }

        public static bool DidExecute
        {
            get
            {
                if (_lastCheck == null) return false;
                return _lastCheck > DateTime.Now.AddMinutes(_currentCheck);
            }
        }

        public static bool IsInMaintenance
        {
            get
            {
                return Maintenance != null && Maintenance.IsActive;
            }
        }

        private static async Task UpdateMaintenance()
        {
            await CheckMaintenanceAsync();
        }

        public static async Task CheckMaintenanceAsync()
        {
            try
            {
                var request = WebRequest.Create(Constants.MAINTENANCEMODEURL);
                request.Method = "GET";
                request.ContentType = "application/json";

                var timeoutMs = 1500; // 1.5 sec

                var responseTask = request.GetResponseAsync();

                // Races the request against a 1.5 second delay; the request is not cancelled, a
                // late response is just disposed when it arrives.
                var completedTask = await Task.WhenAny(Task.Delay(timeoutMs), responseTask);

                if (completedTask != responseTask)
                {
                    _ = responseTask.ContinueWith(t => t.Result.Dispose(), TaskContinuationOptions.OnlyOnRanToCompletion);
                    // A timeout still stamps _lastCheck, so callers wait a full window before
                    // trying again instead of retrying on every call.
                    _lastCheck = DateTime.Now;
                    return;
                }


                var webresponse = await responseTask;

                var strResult = string.Empty;
                using (var reader = new StreamReader(webresponse.GetResponseStream()))
                {
                    strResult = reader.ReadToEnd();
                }

                //if the web service responds without a valid JSON we don't do anything
                var isMatch = new Regex(@"[^a-zA-Z +,\[\]{}\s]$").IsMatch(strResult);
                if (!isMatch)
                {
                    _response = JsonConvert.DeserializeObject<MaintenanceModeResponse>(strResult);
                    _lastCheck = DateTime.Now;

                    // MaintenanceStarts must have a value here; a null start throws into the catch
                    // below, leaving the newly assigned _response in place.
                    if (_response.MaintenanceStarts.Value.AddMinutes(_almostInMaintenance) > DateTime.Now)
                    {
                        _currentCheck = _almostInMaintenance;
                    }
                    else
                    {
                        _currentCheck = _defaultTimeCheck;
                    }

                }
                responseTask = null;

            }
            catch (Exception ex)
            {
                //error while checking maintenance mode, need to track event since it's not critical and we don't want to disrupt the flow of the customer
                var eventname = "Error";
                var data = new Dictionary<string, string>();
                data.Add("Location", "Check Maintence Mode Async inside Maintenance class");
                data.Add("User", AppSession.CurrentUser.ToAsterisksObfuscate());
                data.Add("Message", ex.Message);
                Analytics.TrackEvent(eventname, data);
                // Stamping the time after a failure keeps a broken service from being queried on
                // every call.
                _lastCheck = DateTime.Now;
                Helpers.Helpers.TrackEvent("From MaintainceHTTPRequest", ex.Message, AnalyticType.Error);
            }
        }
    }
}
