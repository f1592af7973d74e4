/*
 * Defines the JSON shapes for an RPA task queue and its track-pull workflow. Task requests cover
 * creating, claiming one task or a batch, heartbeat, completing and failing. Track-pull requests
 * ask for waybills by supplier codes under a task and worker, then send back batches of events
 * whose outcomes return item by item. Classes with PascalCase properties get camelCase JSON names
 * through JsonProperty, while lowercase and snake_case properties keep their own names.
 * TaskPayload is the message body the push templates serialize and return as a string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public class RpaCreateTaskRequest : BaseModel
    {
        public string type { get; set; }

        /// <summary>
        /// Holds JSON text, not an object, such as the serialized TaskPayload string the push
        /// templates return.
        /// </summary>
        public string payload { get; set; }

        public string businessNo { get; set; }

        public string businessType { get; set; }

        /// <summary>
        /// Nullable, so a task can be created with no customer attached.
        /// </summary>
        public long? customerId { get; set; }
    }

    public class RpaClaimRequest : BaseModel
    {
        public string type { get; set; }
    }

    /// <summary>
    /// Task as handed to a worker; Payload stays a raw JSON string and is not parsed here.
    /// </summary>
    public class RpaTaskDto
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("workerId")]
        public string WorkerId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("payload")]
        public string Payload { get; set; }
    }

    public class TrackPullWaybillRequest : BaseModel
    {
        public long taskId { get; set; }

        public string workerId { get; set; }

        /// <summary>
        /// Supplier codes to pull for; each TrackPullWaybillDto in the reply carries one
        /// SupplierCode.
        /// </summary>
        public List<string> supplierCodes { get; set; }
    }

    public class TrackPullWaybillDto
    {
        [JsonProperty("waybillId")]
        public long WaybillId { get; set; }

        [JsonProperty("waybillNumber")]
        public string WaybillNumber { get; set; }

        [JsonProperty("trackNo")]
        public string TrackNo { get; set; }

        [JsonProperty("marks")]
        public string Marks { get; set; }

        [JsonProperty("supplierCode")]
        public string SupplierCode { get; set; }
    }

    public class TrackPullDebugCallbackRequest : BaseModel
    {
        public string supplierCode { get; set; }

        public string queryNo { get; set; }

        public bool success { get; set; }

        public List<TrackPullDebugEventDto> events { get; set; }

        public string error { get; set; }
    }

    /// <summary>
    /// Same fields and snake_case names as TrackPullEventDto, which serialize unchanged.
    /// </summary>
    public class TrackPullDebugEventDto
    {
        public string source { get; set; }

        /// <summary>
        /// Kept as text; no date parsing or format check happens in these types.
        /// </summary>
        public string event_time { get; set; }

        public string track_name { get; set; }

        public string track_en_name { get; set; }

        public string location { get; set; }

        public string external_event_id { get; set; }

        /// <summary>
        /// Accepts any JSON value; for JSON objects and arrays Newtonsoft fills an object-typed
        /// property with a JToken.
        /// </summary>
        public object raw_payload { get; set; }
    }

    public class TrackPullImportRequest : BaseModel
    {
        public long waybillId { get; set; }

        public string supplierCode { get; set; }

        public List<TrackPullEventDto> events { get; set; }
    }

    public class TrackPullImportBatchRequest : BaseModel
    {
        public long taskId { get; set; }

        public string workerId { get; set; }

        public List<TrackPullImportItem> items { get; set; }
    }

    /// <summary>
    /// clientKey has the same name and type as TrackPullImportItemResult.clientKey, so each result
    /// can be paired with its item by that key.
    /// </summary>
    public class TrackPullImportItem
    {
        public long clientKey { get; set; }

        public long waybillId { get; set; }

        public string supplierCode { get; set; }

        public List<TrackPullEventDto> events { get; set; }
    }

    public class TrackPullEventDto
    {
        public string source { get; set; }

        public string event_time { get; set; }

        public string track_name { get; set; }

        public string track_en_name { get; set; }

        public string location { get; set; }

        public string external_event_id { get; set; }

        public object raw_payload { get; set; }
    }

    /// <summary>
    /// Counts of inserted, duplicate and rejected events plus EventCount and an Error message;
    /// TrackPullImportItemResult repeats these per item under lowercase names and adds accepted.
    /// </summary>
    public class TrackPullImportResult
    {
        public int Inserted { get; set; }

        public int Duplicate { get; set; }

        public int Rejected { get; set; }

        public int EventCount { get; set; }

        public string Error { get; set; }
    }

    public class TrackPullImportBatchResult
    {
        public List<TrackPullImportItemResult> items { get; set; }
    }

    public class TrackPullImportItemResult
    {
        public long clientKey { get; set; }

        public long waybillId { get; set; }

        public bool accepted { get; set; }

        public int inserted { get; set; }

        public int duplicate { get; set; }

        public int rejected { get; set; }

        public int eventCount { get; set; }

        public string error { get; set; }
    }

    public class RpaCallbackRequest : BaseModel
    {
        public long id { get; set; }

        public string workerId { get; set; }
    }

    public class RpaCompleteRequest : BaseModel
    {
        public long id { get; set; }

        public string workerId { get; set; }

        public string result { get; set; }
    }

    public class RpaClaimBatchRequest : BaseModel
    {
        public string type { get; set; }

        /// <summary>
        /// Number of tasks of the given type to claim in one call.
        /// </summary>
        public int count { get; set; }
    }

    public class RpaHeartbeatBatchRequest : BaseModel
    {
        public string workerId { get; set; }
    }

    /// <summary>
    /// Each item carries its own result text alongside id and workerId.
    /// </summary>
    public class RpaCompleteBatchRequest : BaseModel
    {
        public List<RpaCompleteItem> items { get; set; }
    }

    /// <summary>
    /// Items carry only id and workerId, with no result text.
    /// </summary>
    public class RpaFailBatchRequest : BaseModel
    {
        public List<RpaCallbackItem> items { get; set; }
    }

    public class RpaCompleteItem
    {
        public long id { get; set; }

        public string workerId { get; set; }

        public string result { get; set; }
    }

    public class RpaCallbackItem
    {
        public long id { get; set; }

        public string workerId { get; set; }
    }

    /// <summary>
    /// Per-task outcome: the task id and whether its call succeeded.
    /// </summary>
    public class RpaCallbackResult
    {
        [JsonProperty("id")]
        public long id { get; set; }

        [JsonProperty("ok")]
        public bool ok { get; set; }
    }

    /// <summary>
    /// The templates serialize this with JsonConvert defaults, so fields left unset still appear:
    /// strings as null, pause_time as 0 and delay as 1.
    /// </summary>
    public class TaskPayload
    {
        [JsonProperty("contact")]
        public string Contact { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("link")]
        public string Link { get; set; }

        /// <summary>
        /// The initializer gives 1 when nothing sets it, and deserializing JSON that has no delay
        /// key leaves it at 1.
        /// </summary>
        [JsonProperty("delay")]
        public int Delay { get; set; } = 1;

        [JsonProperty("pause_time")]
        public double PauseTime { get; set; }

        [JsonProperty("hotkey")]
        public string Hotkey { get; set; }

        [JsonProperty("file_urls")]
        public List<string> FileUrls { get; set; }
    }
}
