// A stand-in for the program's own server, the "Game Save Syncer REST API" (the real one cannot be
// had here). It serves the game catalogue from its own SQLite file through the core's
// MasterGameDbContext and refuses every licence key. Answers are written with Newtonsoft.Json, as
// the client reads them, so the models' [JsonProperty] names are used.
//
// Start: dotnet run --project stubs/GameSaveSyncerServer -- --urls http://127.0.0.1:5080 [--Database <file>]
// The database file comes from the configuration key "Database" (default: GameSaveSyncerServer.sqlite
// beside the app).
using System.Globalization;
using GameSaveSyncerCore.DataAccessLayer;
using GameSaveSyncerCore.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.EntityFrameworkCore", LogLevel.Warning);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

var databasePath = Path.GetFullPath(builder.Configuration["Database"] is { Length: > 0 } configured
    ? configured
    : Path.Combine(AppContext.BaseDirectory, "GameSaveSyncerServer.sqlite"));
Directory.CreateDirectory(Path.GetDirectoryName(databasePath)!);
builder.Services.AddDbContext<MasterGameDbContext>(options => options.UseSqlite($"Data Source={databasePath}"));

var app = builder.Build();

using (var scope = app.Services.CreateScope())
    scope.ServiceProvider.GetRequiredService<MasterGameDbContext>().Database.EnsureCreated();
app.Logger.LogInformation("Game Save Syncer server stand-in; catalogue in {DatabasePath}", databasePath);

var jsonSettings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
IResult Json(object value) => Results.Text(JsonConvert.SerializeObject(value, jsonSettings), "application/json");
const string NoLicense = "Licence keys cannot be checked: this is a stand-in for the Game Save Syncer server, and no key is valid here.";

// The client sends lastupdated as yyyy/MM/dd; '-' and '.' are taken as separators too. A missing
// date means every game.
app.MapGet("/Games/GetWindowsGames", async (string? lastupdated, string? license, MasterGameDbContext db) =>
{
    if (!string.IsNullOrEmpty(license))
        return Results.Text(NoLicense, statusCode: StatusCodes.Status403Forbidden);

    var since = DateTime.MinValue;
    if (!string.IsNullOrWhiteSpace(lastupdated)
        && !DateTime.TryParseExact(lastupdated.Trim(), new[] { "yyyy/MM/dd", "yyyy-MM-dd", "yyyy.MM.dd", "yyyy/M/d" },
            CultureInfo.InvariantCulture, DateTimeStyles.None, out since)
        && !DateTime.TryParse(lastupdated, CultureInfo.InvariantCulture, DateTimeStyles.None, out since))
        return Results.Text($"Bad date '{lastupdated}': use yyyy/MM/dd.", statusCode: StatusCodes.Status400BadRequest);

    var games = await db.Games.AsNoTracking()
        .Include(g => g.GameSaveLocations)
        .Where(g => g.LastUpdated >= since)
        .OrderBy(g => g.Id)
        .ToListAsync();
    return Json(games);
});

app.MapGet("/License/GetLicenseByKey", (string? key) =>
    Results.Text(NoLicense, statusCode: StatusCodes.Status403Forbidden));

// Stores the posted game as a new one: the database gives the ids, and the save locations' GameID
// names the stored game. LastUpdated is set to now when unset.
app.MapPost("/Games/AddNewGame", async (HttpRequest request, MasterGameDbContext db) =>
{
    using var reader = new StreamReader(request.Body);
    var game = JsonConvert.DeserializeObject<Game>(await reader.ReadToEndAsync());
    if (game is null || string.IsNullOrWhiteSpace(game.Name))
        return Results.Text("The body must be a game in JSON with a name.", statusCode: StatusCodes.Status400BadRequest);

    game.Id = 0;
    game.GameSaveLocations ??= new List<GameSaveLocation>();
    foreach (var location in game.GameSaveLocations)
    {
        location.Id = 0;
        location.GameID = 0;
    }
    if (game.LastUpdated == default)
        game.LastUpdated = DateTime.UtcNow;

    db.Games.Add(game);
    await db.SaveChangesAsync();
    return Json(game);
});

app.Run();
