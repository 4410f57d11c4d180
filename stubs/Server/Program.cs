// Stand-in for the app's backend (the real server cannot be had): an ASP.NET Core app that answers every path the
// app calls, routing on the path only, on sample data read from a JSON file at start; state lives in memory.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--data FILE]
// Its standard input is the stand-in for the bike docks ("dock BIKENO STATIONID"); it may be closed or absent.
// Tests start it in-process with ServerHost.Start and call ServerHost.HandleConsoleLine / Dock directly.
namespace DravoDor.Server;

public static class ServerHost
{
    /// <summary>The store of the server built last (for HandleConsoleLine and Dock).</summary>
    public static Store Last { get; private set; }

    /// <summary>Builds the server from command-line arguments: --urls URL (ASP.NET Core's own), --data FILE
    /// (default: data.json next to the executable).</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        string dataFile = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
        var store = Store.Load(dataFile);
        builder.Services.AddSingleton(store);
        var app = builder.Build();
        Api.Map(app, store);
        PublicApi.Map(app, store);
        Last = store;
        return app;
    }

    /// <summary>Builds and starts a server on url ("http://127.0.0.1:0" picks a free port: read app.Urls).</summary>
    public static WebApplication Start(string url, string dataFile = null)
    {
        var args = new List<string> { "--urls", url };
        if (dataFile != null) args.AddRange(new[] { "--data", dataFile });
        var app = Build(args.ToArray());
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    public static Store StoreOf(WebApplication app) => app.Services.GetRequiredService<Store>();

    /// <summary>One console command on the last server built, e.g. "dock 101 3"; returns what it prints.</summary>
    public static string HandleConsoleLine(string line) => Last.HandleConsoleLine(line);

    public static string Dock(string bikeNo, string stationId) => Last.HandleConsoleLine($"dock {bikeNo} {stationId}");

    /// <summary>Reads console commands from standard input on a background thread; when the input is closed or
    /// absent the reading stops and the server goes on.</summary>
    public static void ReadConsole(Store store)
    {
        new Thread(() =>
        {
            try
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    string answer = store.HandleConsoleLine(line);
                    if (answer != "") Console.WriteLine(answer);
                }
            }
            catch (Exception e) { Console.WriteLine("[console] no standard input: " + e.Message); }
        }) { IsBackground = true, Name = "console" }.Start();
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        var app = ServerHost.Build(args);
        ServerHost.ReadConsole(ServerHost.StoreOf(app));
        app.Run();
    }
}
