// Stand-in for the national e-invoicing server, which can't be reached here. It takes the same
// request (POST /core/invoices/ with Client-Id and Secret-Key headers and a JSON body whose
// "invoice" holds the UBL 2.1 XML in Base64), checks the credentials it was started with, decodes
// and parses the XML, checks that the line totals add up to the invoice total, and answers
// 200 accepted with the invoice's UUID or 4xx refused with the reason.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

public sealed class EInvoiceStubServer : IDisposable
{
    private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
    private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

    private readonly HttpListener _listener = new();
    private readonly string _clientId;
    private readonly string _secret;

    public EInvoiceStubServer(int port, string clientId, string secret)
    {
        _clientId = clientId;
        _secret = secret;
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/core/invoices/");
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) when (!_listener.IsListening) { return; }

            var (status, body) = Handle(context.Request);
            byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    private (int, object) Handle(HttpListenerRequest request)
    {
        if (request.HttpMethod != "POST")
            return (405, Refused("POST only"));
        if (request.Headers["Client-Id"] != _clientId || request.Headers["Secret-Key"] != _secret)
            return (401, Refused("invalid Client-Id or Secret-Key"));

        XDocument xml;
        try
        {
            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            string base64 = JsonDocument.Parse(reader.ReadToEnd()).RootElement.GetProperty("invoice").GetString() ?? "";
            xml = XDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(base64)));
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or FormatException or System.Xml.XmlException or InvalidOperationException)
        {
            return (400, Refused("body is not a Base64 UBL invoice: " + ex.Message));
        }

        string? uuid = xml.Root?.Element(Cbc + "UUID")?.Value;
        string? payable = xml.Root?.Element(Cac + "LegalMonetaryTotal")?.Element(Cbc + "PayableAmount")?.Value;
        var lineTotals = xml.Root?.Elements(Cac + "InvoiceLine")
            .Select(l => l.Element(Cac + "TaxTotal")?.Element(Cbc + "RoundingAmount")?.Value).ToList() ?? new();
        if (string.IsNullOrWhiteSpace(uuid) || payable is null || lineTotals.Count == 0 || lineTotals.Any(t => t is null))
            return (400, Refused("invoice UUID, payable amount or lines missing"));

        decimal total = decimal.Parse(payable, CultureInfo.InvariantCulture);
        decimal sum = lineTotals.Sum(t => decimal.Parse(t!, CultureInfo.InvariantCulture));
        // Each amount is rounded to three decimals on its own, so a few thousandths may differ.
        if (Math.Abs(sum - total) > 0.001m * (lineTotals.Count + 1))
            return (400, Refused($"line totals {sum} do not add up to the invoice total {total}"));

        return (200, new { status = "ACCEPTED", uuid });
    }

    private static object Refused(string reason) => new { status = "REFUSED", error = reason };

    public void Dispose() => _listener.Close();
}
