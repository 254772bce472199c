namespace syberia.Helpers
{
    public static class Constants
    {
        /// <summary>
        /// Where CheckMaintenanceAsync GETs the maintenance status from.
        /// </summary>
        public static string MAINTENANCEMODEURL = "http://localhost:8080/maintenance.json";
    }
}
