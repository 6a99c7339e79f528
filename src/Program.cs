using RbService;
using Serilog;

Log.Logger = new LoggerConfiguration()
    .WriteTo.Console()
    .CreateLogger();

var host = Host.CreateDefaultBuilder(args)
    .UseWindowsService(options => options.ServiceName = "RbLighting")
    .ConfigureServices(services => services.AddHostedService<WindowsService>())
    .Build();

await host.RunAsync();
