/*
 * One maintenance status answer; the tests serialize it as the served JSON body.
 */
using System;

namespace syberia.Model
{
    public class MaintenanceModeResponse
    {
        public string ApplicationName { get; set; }
        public bool IsActive { get; set; }
        public DateTime? MaintenanceStarts { get; set; }
    }
}
