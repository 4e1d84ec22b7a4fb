// Stand-in for the company's portal server (and its alerts server), for local runs and tests.
// It is NOT the real portal: data comes from portal-data.json and whatever is posted is kept in memory only.
using System.Globalization;
using System.Text.Json.Nodes;

Portal.Create(args).Run();

public static class Portal
{
    const string DefaultUrl = "http://127.0.0.1:5080";
    static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls(DefaultUrl);

        var app = builder.Build();
        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "portal-data.json")))!.AsObject();
        var bookings = data["Bookings"]!.AsObject();
        var stamps = new List<JsonNode>();
        var faults = new List<JsonNode>();
        var gate = new object();

        app.Lifetime.ApplicationStarted.Register(() =>
            Console.WriteLine($"PortalServer stand-in listening on {string.Join(", ", app.Urls)}"));

        app.MapPost("/api/MAUIPeople", async (HttpRequest req) =>
        {
            var login = await ReadBody(req) as JsonObject;
            var driver = data["Drivers"]!.AsArray().FirstOrDefault(d =>
                Text(d?["UserName"]) == Text(login?["UserName"]) && Text(d?["Password"]) == Text(login?["Password"]));
            return driver is null
                ? Results.Json(new JsonObject { ["LoginStatus"] = "Fail" })
                : Results.Json(new JsonObject
                {
                    ["UserName"] = Text(driver["UserName"]),
                    ["UserId"] = Text(driver["UserId"]),
                    ["LoginStatus"] = "Success",
                });
        });

        app.MapGet("/api/MAUIAssets", () => Results.Json(data["Assets"]));
        app.MapGet("/api/MAUIWorkFlows", () => Results.Json(data["WorkFlows"]));
        app.MapGet("/api/MAUIChecklists", () => Results.Json(data["Checklists"]));
        app.MapGet("/api/MAUIKeywords", () => Results.Json(data["Keywords"]));

        app.MapGet("/api/MAUIBookings/{userId}", (string userId) =>
        {
            lock (gate) return Results.Json(bookings[userId]?.DeepClone() ?? new JsonArray());
        });

        app.MapPost("/api/MAUIBookings", async (HttpRequest req) =>
        {
            if (await ReadBody(req) is not JsonArray rows) return Results.BadRequest();
            lock (gate)
            {
                foreach (var row in rows.OfType<JsonObject>())
                    foreach (var list in bookings.Select(b => b.Value!.AsArray()))
                        for (var i = 0; i < list.Count; i++)
                        {
                            var stored = list[i]!.AsObject();
                            if (Text(stored["Id"]) != Text(row["Id"])) continue;
                            // Replace the row, keeping the model's property names.
                            var replacement = new JsonObject();
                            foreach (var (key, _) in stored) replacement[key] = row[key]?.DeepClone();
                            list[i] = replacement;
                        }
            }
            return Results.Ok();
        });

        app.MapGet("/api/MAUIBookingItems/{bookingId}", (string bookingId) =>
            Results.Json(new JsonArray(data["BookingItems"]!.AsArray()
                .Where(item => Text(item?["BookingId"]) == bookingId)
                .Select(item => item!.DeepClone()).ToArray())));

        app.MapPost("/api/MAUIStampHours", async (HttpRequest req) =>
        {
            if (await ReadBody(req) is not JsonArray rows) return Results.BadRequest();
            lock (gate) stamps.AddRange(rows.OfType<JsonObject>().Select(r => r.DeepClone()));
            return Results.Ok();
        });

        app.MapGet("/api/MAUIStampHours/{userId}", (string userId) =>
        {
            lock (gate)
            {
                var mine = stamps.Select((stamp, index) => (stamp, index))
                    .Where(s => Text(s.stamp["UserId"]) == userId)
                    .OrderBy(s => Date(s.stamp["WorkDate"]))
                    .ToList();
                var log = new JsonArray();
                for (var i = 0; i < mine.Count; i++)
                {
                    var (stamp, index) = mine[i];
                    var type = Text(stamp["WorkType"]);
                    var lat = Text(stamp["poslat"]);
                    log.Add(new JsonObject
                    {
                        ["Id"] = index + 1,
                        ["resourceId"] = userId,
                        ["start"] = stamp["WorkDate"]?.DeepClone(),
                        ["end"] = mine[Math.Min(i + 1, mine.Count - 1)].stamp["WorkDate"]?.DeepClone(),
                        ["color"] = Colour(type),
                        ["title"] = type,
                        ["tooltip"] = lat is null ? type : $"{type} at {lat},{Text(stamp["poslng"])}",
                    });
                }
                return Results.Json(log);
            }
        });

        app.MapPost("/api/MAUIAlerts", async (HttpRequest req) =>
        {
            if (await ReadBody(req) is not JsonArray rows) return Results.BadRequest();
            lock (gate)
                foreach (var fault in rows.OfType<JsonObject>())
                {
                    faults.Add(fault.DeepClone());
                    Console.WriteLine($"ALERTS: fault from {Text(fault["UserName"])}, vehicle {Text(fault["Vehicle"])}, " +
                                      $"priority {Text(fault["Priority"])}: {Text(fault["FaultDetail"])}");
                }
            return Results.Ok();
        });

        return app;
    }

    static async Task<JsonNode?> ReadBody(HttpRequest req)
    {
        using var reader = new StreamReader(req.Body);
        var body = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body, CaseInsensitive);
    }

    static string? Text(JsonNode? node) => node?.ToString();

    static DateTime Date(JsonNode? node) =>
        DateTime.TryParse(Text(node), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date) ? date : DateTime.MinValue;

    static string Colour(string? workType) => workType switch
    {
        "startwork" or "breakoff" => "#44C47D",
        "breakon" => "#2BA9CD",
        "endwork" => "#FAB526",
        _ => "#4C4C4C",
    };
}
