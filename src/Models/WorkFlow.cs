/*
 * Row type for workflow steps downloaded during admin sync. GetWorkflow looks one up by id, and
 * the colour, status and order fields are kept exactly as the server sends them.
 */
using SQLite;

namespace ralmemex.Models
{
    public class WorkFlow
    {
        [SQLite.PrimaryKey]
        public int id { get; set; }

        public string? workFlowFieldTime { get; set; }

        public string? workFlowFieldLatLng { get; set; }
        public string? workFlowAdminStatus { get; set; }
        public string? workFlowDriverStatus { get; set; }

        public string? workFlowcolour { get; set; }
        
        public string? workFlowTextColour { get; set; }

        public int workFlowOrder { get; set; }
        public string? workFlowFunction { get; set; }
    }
}
