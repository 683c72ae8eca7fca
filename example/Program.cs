// Configures a device over a serial port: connects, prints the device info and the configuration,
// stores one parameter, reads the configuration again and disconnects.
// Usage: Example <port> <parameter id> <value>
using System;
using System.Collections.Generic;
using System.Threading;
using Configurator.Shared.Functional;
using UI.Core.Communication.ConnectionManagers;
using UI.Core.Communication.DeviceExceptionalFeatures;
using UI.Core.Conventions;

// Exits with code 2 on a wrong argument count or a parameter id that is not an integer; the value
// itself stays a string.
if (args.Length != 3 || !int.TryParse(args[1], out var id))
{
    Console.Error.WriteLine("Usage: Example <port> <parameter id> <value>");
    return 2;
}

var port = args[0];
var cancellationToken = CancellationToken.None;
var manager = ConnectionManager.CreateSerial();

// Each OnSuccess runs only after every earlier step has succeeded. The first failing step's error
// therefore ends up in result, and all later steps, the store among them, are skipped.
var result = await manager.Connect(port, cancellationToken)
    .OnSuccess(() => manager.GetDeviceInfo(cancellationToken))
    .OnSuccess(info => Console.WriteLine("Device features: " + string.Join(", ", info.FwHwFeatures)))
    .OnSuccess(_ => manager.ReadConfiguration(cancellationToken))
    .OnSuccess(values => Print("Configuration before", values))
    .OnSuccess(_ => manager.StoreConfiguration(new Dictionary<int, object> { [id] = args[2] }, new DefaultDeviceFeatures(), cancellationToken))
    .OnSuccess(() => Console.WriteLine($"Stored {id}:{args[2]}"))
    .OnSuccess(() => manager.ReadConfiguration(cancellationToken))
    .OnSuccess(values => Print("Configuration after", values));

// Disconnects after a failure as well, but only while the link is open; after a failed connect
// there is no port left to close.
if (manager.Link.Connected)
    await manager.Disconnect(port, cancellationToken);

if (result.IsFailure)
{
    // Exit code 1 reports a failed step, and 0 reports that every step succeeded.
    Console.Error.WriteLine("Error: " + result.Error);
    return 1;
}

return 0;

static void Print(string title, List<ResponseValue> values)
{
    Console.WriteLine(title + ":");
    foreach (var value in values)
        Console.WriteLine($"  {value.Id}:{value.Value}");
}
