// Beispiel: konfiguriert ein Device über DeviceConfigurationService oder startet es neu.
using ComPortConfiguratorService.Services;
using Microsoft.Extensions.Logging;

var loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
var service = new DeviceConfigurationService(loggerFactory.CreateLogger<DeviceConfigurationService>());

(bool success, bool restartRequired) result;
if (args.Length is 4 or 5 && args[0] == "apply" && int.TryParse(args[2], out int comPort)
    && (args.Length == 4 || args[4] == "--reserve"))
    result = await service.ApplyConfigurationAsync(args[1], comPort, args[3], args.Length == 5);
else if (args.Length == 2 && args[0] == "restart")
    result = await service.RestartDeviceAsync(args[1]);
else
{
    Console.Error.WriteLine("Aufruf: DeviceConfiguration apply <deviceId> <comPort> <friendlyName> [--reserve]");
    Console.Error.WriteLine("       DeviceConfiguration restart <deviceId>");
    return 2;
}

// Der Console-Logger schreibt im Hintergrund; Dispose gibt seine Zeilen vor dem Ergebnis aus.
loggerFactory.Dispose();
Console.WriteLine(result);
return result.success ? 0 : 1;
