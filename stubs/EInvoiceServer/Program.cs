// Starts the e-invoicing stand-in on 127.0.0.1 until Ctrl+C:
//   dotnet run --project stubs/EInvoiceServer -- --port 5099 --client-id my-client --secret my-secret
var options = args.Chunk(2).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
int port = int.Parse(options.GetValueOrDefault("--port", "5099"));
using var server = new EInvoiceStubServer(port, options.GetValueOrDefault("--client-id", "test-client"), options.GetValueOrDefault("--secret", "test-secret"));
Console.WriteLine($"E-invoicing stand-in listening on http://127.0.0.1:{port}/core/invoices/ (Ctrl+C to stop)");
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
stop.Wait();
