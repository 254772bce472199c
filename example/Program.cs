/*
 * Runs one maintenance check from the command line, taking the status URL from the first argument
 * if given, and prints the answer, both flags and any record kept.
 */
using syberia.Helpers;
using syberia.MaintenanceModeChecker;
using System;

AppSession.CurrentUser = Environment.UserName;
if (args.Length > 0) Constants.MAINTENANCEMODEURL = args[0];

var inMaintenance = await MaintenanceMode.InMaitenance();
Console.WriteLine(inMaintenance ? "The service is in maintenance." : "The service is not in maintenance.");
Console.WriteLine($"HadResponse: {MaintenanceMode.HadResponse}, DidExecute: {MaintenanceMode.DidExecute}");
if (MaintenanceMode.Maintenance != null)
{
    Console.WriteLine($"{MaintenanceMode.Maintenance.ApplicationName}, maintenance starts {MaintenanceMode.Maintenance.MaintenanceStarts}");
}
