/*
 * Request bodies and calls that several service tests share.
 */
using System.Net;
using System.Text;
using System.Text.Json;

namespace LongTermDatabaseService.Tests;

public static class Api
{
    /// <summary>
    /// Created once for the whole test run, so every posted event and every last-saved-time query
    /// in a run refers to the same server.
    /// </summary>
    public static readonly Guid ServerId = Guid.NewGuid();

    public static StringContent Json(object body) =>
        new(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

    /// <summary>
    /// Fails the test unless the status is 200 OK, then returns the root element of the parsed
    /// body.
    /// </summary>
    public static async Task<JsonElement> GetJsonAsync(this HttpClient client, string url)
    {
        var response = await client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    /// <summary>
    /// Ids of the system's drives, by mount point, as GET settings lists them.
    /// </summary>
    public static async Task<Dictionary<string, Guid>> GetDriveIdsAsync(this HttpClient client, Guid systemId)
    {
        // ToDictionary throws if two of the system's drives report the same mount point.
        var settings = await client.GetJsonAsync($"/api/v1/settings/{systemId}");
        return settings.GetProperty("drives").EnumerateArray().ToDictionary(
            drive => drive.GetProperty("mountPoint").GetString(), drive => drive.GetProperty("id").GetGuid());
    }

    /// <summary>
    /// Builds a PATCH settings body. Every call also sends a schedule starting at 01:00 with the
    /// given period, and by default no event settings and English notification settings.
    /// </summary>
    public static object Settings(IEnumerable<object> drives, object[] eventSettings = null, object notifications = null,
        int syncPeriodInHours = 6) => new
    {
        Drives = drives,
        Schedule = new { SyncStartTime = "01:00:00", SyncPeriodInHours = syncPeriodInHours },
        EventSettings = eventSettings ?? Array.Empty<object>(),
        NotificationSettings = notifications ?? new { LanguageLocale = "en" },
    };

    /// <summary>
    /// Gives the mounts the roles (1 Main, 2 Duplicate, 3 Reserved) for the system.
    /// </summary>
    public static async Task<HttpResponseMessage> AssignRolesAsync(this HttpClient client, Guid systemId,
        params (string Mount, int Role)[] roles)
    {
        var ids = await client.GetDriveIdsAsync(systemId);
        // Throws KeyNotFoundException before any request is sent when a mount is not among the
        // system's drives.
        var drives = roles.Select(role => new { Id = ids[role.Mount], DriveRole = role.Role });
        return await client.PatchAsync($"/api/v1/settings/{systemId}", Json(Settings(drives)));
    }

    /// <summary>
    /// Builds one event for POST events. Channel and initiator default to the empty Guid, and the
    /// raw event is nested under coreevent.rawevent, which is where the tests read it back.
    /// </summary>
    public static object Event(Guid eventType, DateTime time, object rawEvent, byte[] frame = null,
        Guid? channel = null, Guid? initiator = null, int initiatorType = 1, int category = 0) => new
    {
        EventId = eventType,
        ChannelId = channel ?? Guid.Empty,
        InitiatorId = initiator ?? Guid.Empty,
        InitiatorType = initiatorType,
        EventCategory = category,
        Timestamp = time,
        Frame = frame,
        CoreEventWithEventParams = new { coreevent = new { rawevent = rawEvent } },
    };

    /// <summary>
    /// Posts all events in one request as a JSON array under the shared ServerId; with no events
    /// the array is empty.
    /// </summary>
    public static async Task<HttpResponseMessage> PostEventsAsync(this HttpClient client, Guid systemId, params object[] events) =>
        await client.PostAsync($"/api/v1/events/{systemId}/{ServerId}", Json(events));
}
