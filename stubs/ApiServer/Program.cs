// Stand-in for the update, notifications, feedback and analytics addresses that the client's Utils
// calls, which can't be had here: a small server on loopback. It serves what its data folder holds
// (the latest version, its installer, the notifications) and keeps what is posted to it (feedback,
// analytics events) in that folder, one JSON line each.
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var app = builder.Build();
var data = Path.Combine(AppContext.BaseDirectory, "data");
var gate = new object();

app.MapGet("/version", (HttpRequest request) => {
	var latest = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "version.json")))!;
	return Results.Json(new { version = latest["version"]!.GetValue<string>(), link = $"{request.Scheme}://{request.Host}/download/{latest["installer"]}" });
});
app.MapGet("/download/{file}", (string file) => {
	var path = Path.Combine(data, Path.GetFileName(file));
	return path.EndsWith(".msi") && File.Exists(path) ? Results.File(path, "application/octet-stream", Path.GetFileName(path)) : Results.NotFound();
});
app.MapGet("/notifications", () => Results.Text(File.ReadAllText(Path.Combine(data, "notifications.json")), "application/json"));
app.MapPost("/feedback", (JsonObject body) => Keep("feedback.jsonl", body));
app.MapPost("/track", (JsonObject body) => Keep("analytics.jsonl", body));
app.Run();

IResult Keep(string file, JsonObject body)
{
	lock (gate) File.AppendAllText(Path.Combine(data, file), body.ToJsonString() + Environment.NewLine);
	return Results.Ok();
}
