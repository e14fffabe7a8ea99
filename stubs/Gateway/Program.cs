// Stand-in for the payment gateway: a small HTTPS server on localhost that signs merchants in,
// answers the query API from the accounts in accounts.json and takes transactions: a sale or
// authorisation is approved for a known key, a positive amount and a card whose number passes the
// Luhn check and has not expired; a bad card is declined and anything else is an error. Tracks
// encrypted by the stand-in readers (key derived from the KSN; the Magtek's MagneSafe fields too)
// are read the same way; a chip sale is answered with the response code (8A) and issuer
// authentication data (91) computed from its cryptogram (9F26) in emv_auth_response_data. Everything
// it receives is appended to received.log beside it. Its certificate (cert.pem, for localhost, with a
// subject of its own so that Mono's store keeps it beside those of other copies) is made on the first
// start; the start script and the tests make Mono trust it with cert-sync.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

string home = AppContext.BaseDirectory;
var accounts = JsonNode.Parse(File.ReadAllText(Path.Combine(home, "accounts.json"))).AsArray()
    .Select(a => a.AsObject()).ToDictionary(a => (string)a["username"]);
var failures = new ConcurrentDictionary<string, int>();
var lockedUntil = new ConcurrentDictionary<string, DateTime>();
var challenges = new ConcurrentDictionary<string, Challenge>();
var usedCodes = new ConcurrentDictionary<string, bool>();
const int MaxFailures = 5, CodeAttempts = 3;
var lockOut = TimeSpan.FromMinutes(5);
var received = Path.Combine(home, "received.log");

var transactions = new ConcurrentDictionary<string, Dictionary<string, string>>();
var customers = new ConcurrentDictionary<string, Dictionary<string, string>>();

var builder = WebApplication.CreateBuilder(args);
var certificate = LoadOrMakeCertificate(home);
builder.WebHost.ConfigureKestrel(o => o.ConfigureHttpsDefaults(h => h.ServerCertificate = certificate));
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

app.MapPost("/api/login.php", async (HttpRequest request) =>
{
    var form = await Received(request);
    string username = form["username"], password = form["password"];
    if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        return Reply(new { status = "invalid_request", error = "username_and_password_required" });
    if (IsLocked(username, out int wait))
        return Reply(new { status = "locked_out", retry_after = wait });
    if (!accounts.TryGetValue(username, out var account) || (string)account["password"] != password)
        return Failed(username, "invalid_credentials");
    failures.TryRemove(username, out _);
    if (Flag(account, "password_expired"))
        return Reply(new { status = "password_expired" });
    if (Flag(account, "enrollment_required"))
        return Reply(new { status = "enrollment_required" });
    if (account["totp_secret"] == null)
        return Reply(new { status = "ok", security_key = (string)account["security_key"] });
    return Reply(new { status = "mfa_required", challenge_token = NewChallenge(username, CodeAttempts) });
});

app.MapPost("/api/login_verify.php", async (HttpRequest request) =>
{
    var form = await Received(request);
    string token = form["challenge_token"], code = form["code"];
    if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(code))
        return Reply(new { status = "invalid_request", error = "challenge_token_and_code_required" });
    if (!challenges.TryRemove(token, out var challenge) || challenge.Expires < DateTime.UtcNow)
        return Reply(new { status = "challenge_expired" });
    if (IsLocked(challenge.Username, out int wait))
        return Reply(new { status = "locked_out", retry_after = wait });

    var account = accounts[challenge.Username];
    long step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
    bool reused = usedCodes.ContainsKey(challenge.Username + ":" + code);
    bool valid = !reused && Enumerable.Range(-1, 3).Any(d => Totp((string)account["totp_secret"], step + d) == code);
    if (valid)
    {
        usedCodes[challenge.Username + ":" + code] = true;
        failures.TryRemove(challenge.Username, out _);
        return Reply(new { status = "ok", security_key = (string)account["security_key"] });
    }

    int left = challenge.AttemptsLeft - 1;
    if (left <= 0)
    {
        lockedUntil[challenge.Username] = DateTime.UtcNow + lockOut;
        return Reply(new { status = "locked_out", retry_after = (int)lockOut.TotalSeconds, error = "too_many_codes" });
    }
    return Reply(new { status = "mfa_failed", challenge_token = NewChallenge(challenge.Username, left), reused_code = reused, attempts_remaining = left });
});

app.MapPost("/api/query.php", async (HttpRequest request) =>
{
    var form = await Received(request);
    var account = accounts.Values.FirstOrDefault(a => (string)a["security_key"] == form["security_key"]);
    if (account == null)
        return Xml(new XElement("error_response", "Authentication Failed"));

    switch (form["report_type"])
    {
        case "profile":
            return Xml(Profile(account, request.Host.ToString()));
        case "gateway_processors":
            return Xml(new XElement("gateway_processors", new XElement("processor",
                new XElement("emv_support", Flag(account, "emv_support") ? "true" : "false"))));
        case "session_api_key":
            return Xml(new XElement("root", new XElement("session_api_key", (string)account["security_key"])));
        case "transaction":
            return Xml(new XElement("nm_response", transactions
                .Where(t => t.Value["account"] == (string)account["username"]
                    && (form["transaction_id"] == null || t.Key == form["transaction_id"])
                    && string.CompareOrdinal(t.Value["time"], form["start_date"] ?? "") >= 0
                    && (form["end_date"] == null || string.CompareOrdinal(t.Value["time"], form["end_date"]) <= 0))
                .Select(t => new XElement("transaction",
                    new XElement("transaction_id", t.Key),
                    new XElement("platform_id", t.Value.GetValueOrDefault("reference")),
                    new XElement("condition", t.Value.ContainsKey("void") ? "canceled" : t.Value["type"] == "auth" && !t.Value.ContainsKey("capture") ? "pending" : "complete")))));
        default:
            return Xml(new XElement("error_response", "Invalid report_type"));
    }
});

app.MapPost("/api/transact.php", async (HttpRequest request) =>
{
    var form = await Received(request);
    var account = accounts.Values.FirstOrDefault(a => (string)a["security_key"] == form["security_key"]
        || ((string)a["username"] == form["username"] && (string)a["password"] == form["password"]));
    if (account == null)
        return Answer(3, "Authentication Failed", "300");

    string type = form["type"];
    if (type == "update" || type == "void" || type == "capture")
    {
        if (form["transaction_id"] == null || !transactions.TryGetValue(form["transaction_id"], out var original) || original["account"] != (string)account["username"])
            return Answer(3, "Transaction not found REFID:" + form["transaction_id"], "300");
        if (type == "capture" && original["type"] != "auth")
            return Answer(3, "Only authorizations can be captured", "300");
        original[type] = DateTime.UtcNow.ToString("o");
        return Answer(1, type == "update" ? "Transaction updated" : type == "void" ? "Transaction Void Successful" : "SUCCESS", "100", form["transaction_id"]);
    }

    foreach (string reader in new[] { "encrypted", "magnesafe" })
        if (!string.IsNullOrEmpty(form[reader + "_ksn"]) && !string.IsNullOrEmpty(form[reader + "_track_2"]))
            ((Dictionary<string, string>)form)["track_2"] = Decrypt(form[reader + "_ksn"], form[reader + "_track_2"]);
    string card = CardNumber(form, out string expiry);
    bool hasEncryptedCard = new[] { "encrypted_track_2", "magnesafe_track_2", "encrypted_data", "emv_tags" }.Any(k => !string.IsNullOrEmpty(form[k]));
    if (card == null && !hasEncryptedCard)
        return Answer(3, "No card data was given", "300");

    if (form["customer_vault"] == "add_customer" && type == null)
    {
        string vaultId = form["customer_vault_id"] ?? Convert.ToHexString(RandomNumberGenerator.GetBytes(5));
        customers[vaultId] = new Dictionary<string, string>(form) { ["account"] = (string)account["username"] };
        return Answer(1, "Customer Added", "100", extra: "&customer_vault_id=" + WebUtility.UrlEncode(vaultId));
    }
    if (type != "sale" && type != "auth")
        return Answer(3, "Invalid Transaction Type REFID:" + type, "300");
    if (!decimal.TryParse(form["amount"], System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out decimal amount) || amount <= 0)
        return Answer(3, "Invalid amount REFID:" + form["amount"], "300");

    string id = (10000000 + transactions.Count + 1).ToString();
    var transaction = new Dictionary<string, string>(form) { ["account"] = (string)account["username"], ["type"] = type, ["time"] = DateTime.UtcNow.ToString("yyyyMMddHHmmss") };
    transactions[id] = transaction;
    bool declined = card != null && (!Luhn(card) || Expired(expiry));
    string emvResponse = "";
    if (!string.IsNullOrEmpty(form["emv_tags"]))
    {
        var emv = form["emv_tags"].Split(';', StringSplitOptions.RemoveEmptyEntries).Select(t => t.Split(':'))
            .ToDictionary(t => t[0].ToUpperInvariant(), t => Convert.FromHexString(t[1]));
        byte[] responseCode = Encoding.ASCII.GetBytes(declined ? "05" : "00");
        byte[] issuerData = SHA256.HashData(emv.GetValueOrDefault("9F26", []).Concat(responseCode).ToArray())[..8].Concat(responseCode).ToArray();
        emvResponse = "&emv_auth_response_data=" + WebUtility.UrlEncode("91:" + Convert.ToHexString(issuerData) + ";8A:" + Convert.ToHexString(responseCode) + ";");
    }
    if (declined)
        return Answer(2, Expired(expiry) ? "Expired card" : "Invalid card number", "200", id, extra: emvResponse);

    string authCode = Convert.ToHexString(RandomNumberGenerator.GetBytes(3));
    string customerAdded = "";
    if (form["customer_vault"] == "add_customer")
    {
        string vaultId = form["customer_vault_id"] ?? Convert.ToHexString(RandomNumberGenerator.GetBytes(5));
        customers[vaultId] = transaction;
        customerAdded = "&customer_vault_id=" + WebUtility.UrlEncode(vaultId);
    }
    return Answer(1, "SUCCESS", "100", id, authCode, customerAdded + emvResponse);
});

app.Run();

XElement Profile(JsonObject account, string host)
{
    var gateway = account["gateway"]?.AsObject();
    var merchant = new XElement("merchant",
        new XElement("protected", Flag(account, "protected") ? "true" : "false"),
        new XElement("is_gateway", gateway != null ? "true" : "false"),
        new XElement("account_status", (string)account["account_status"] ?? "active"),
        new XElement("test_mode_enabled", Flag(account, "test_mode") ? "true" : "false"));
    if (gateway != null)
    {
        merchant.Add(new XElement("gateway",
            gateway.Select(p => new XElement(p.Key, (string)p.Value)),
            new XElement("gateway_url", host)));
    }
    merchant.Add(new XElement("merchant_defined_fields",
        (account["merchant_defined_fields"]?.AsArray() ?? new JsonArray()).Select(f => new XElement("field",
            new XAttribute("id", (string)f["id"]),
            new XElement("name", (string)f["name"]),
            new XElement("type", (string)f["type"]),
            (f["values"]?.AsArray() ?? new JsonArray()).Select(v => new XElement("value", (string)v))))));
    return new XElement("nm_response", merchant);
}

async Task<DefaultingDictionary> Received(HttpRequest request)
{
    var form = (await request.ReadFormAsync()).ToDictionary(f => f.Key, f => f.Value.ToString());
    var record = new Dictionary<string, object> { ["time"] = DateTime.UtcNow, ["path"] = request.Path.ToString(), ["form"] = form };
    lock (received)
    {
        File.AppendAllText(received, JsonSerializer.Serialize(record) + "\n");
    }
    return new DefaultingDictionary(form);
}

IResult Failed(string username, string status)
{
    if (failures.AddOrUpdate(username, 1, (_, n) => n + 1) >= MaxFailures)
    {
        failures.TryRemove(username, out _);
        lockedUntil[username] = DateTime.UtcNow + lockOut;
    }
    return Reply(new { status });
}

bool IsLocked(string username, out int wait)
{
    wait = lockedUntil.TryGetValue(username, out var until) ? (int)Math.Ceiling((until - DateTime.UtcNow).TotalSeconds) : 0;
    return wait > 0;
}

string NewChallenge(string username, int attemptsLeft)
{
    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    challenges[token] = new Challenge(username, attemptsLeft, DateTime.UtcNow.AddMinutes(5));
    return token;
}

// The card number and expiry (YYMM) from plain tracks or keyed entry; null when there is none
static string CardNumber(Dictionary<string, string> form, out string expiry)
{
    expiry = null;
    form.TryGetValue("track_2", out string track2);
    form.TryGetValue("track_1", out string track1);
    var two = System.Text.RegularExpressions.Regex.Match(track2 ?? "", @"^;?(\d{12,19})=(\d{4})");
    if (two.Success)
    {
        expiry = two.Groups[2].Value;
        return two.Groups[1].Value;
    }
    var one = System.Text.RegularExpressions.Regex.Match(track1 ?? "", @"^%?B(\d{12,19})\^[^^]*\^(\d{4})");
    if (one.Success)
    {
        expiry = one.Groups[2].Value;
        return one.Groups[1].Value;
    }
    if (form.TryGetValue("ccnumber", out string keyed) && !string.IsNullOrEmpty(keyed) && form.TryGetValue("ccexp", out string ccexp) && ccexp?.Length == 4)
    {
        expiry = ccexp.Substring(2, 2) + ccexp.Substring(0, 2);
        return keyed;
    }
    return null;
}

// The stand-in readers' encryption: AES-CBC, zero IV, key from SHA-256 of the KSN; null when it does not read
static string Decrypt(string ksn, string track)
{
    try
    {
        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Convert.FromHexString(ksn))[..16];
        return Encoding.ASCII.GetString(aes.DecryptCbc(Convert.FromHexString(track), new byte[16]));
    }
    catch (Exception e) when (e is FormatException || e is CryptographicException)
    {
        return null;
    }
}

static bool Luhn(string number)
{
    int sum = 0;
    for (int i = 0; i < number.Length; i++)
    {
        int digit = number[number.Length - 1 - i] - '0';
        sum += i % 2 == 1 ? (digit * 2 > 9 ? digit * 2 - 9 : digit * 2) : digit;
    }
    return sum % 10 == 0;
}

static bool Expired(string yymm)
{
    if (yymm == null)
        return false;
    var endOfMonth = new DateTime(2000 + int.Parse(yymm.Substring(0, 2)), int.Parse(yymm.Substring(2, 2)), 1).AddMonths(1);
    return endOfMonth <= DateTime.UtcNow;
}

IResult Answer(int response, string text, string code, string transactionId = "", string authCode = "", string extra = "")
{
    string reply = "response=" + response + "&responsetext=" + WebUtility.UrlEncode(text) + "&authcode=" + authCode
        + "&transactionid=" + transactionId + "&response_code=" + code + extra;
    lock (received)
    {
        File.AppendAllText(received, JsonSerializer.Serialize(new { time = DateTime.UtcNow, reply }) + "\n");
    }
    return Results.Text(reply, "text/plain");
}

static bool Flag(JsonObject account, string name) => account[name] is JsonValue v && v.GetValue<bool>();

static IResult Reply(object body) => Results.Json(body);

static IResult Xml(XElement body) => Results.Text(body.ToString(), "text/xml", Encoding.UTF8);

// RFC 6238 with SHA-1, 30 s steps and six digits, from a base32 secret
static string Totp(string base32Secret, long step)
{
    var key = new List<byte>();
    int buffer = 0, bits = 0;
    foreach (char c in base32Secret.TrimEnd('=').ToUpperInvariant())
    {
        buffer = (buffer << 5) | "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(c);
        bits += 5;
        if (bits >= 8)
        {
            key.Add((byte)(buffer >> (bits - 8)));
            bits -= 8;
        }
    }
    byte[] counter = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(step));
    byte[] hash = HMACSHA1.HashData(key.ToArray(), counter);
    int offset = hash[^1] & 0x0F;
    int binary = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
    return (binary % 1_000_000).ToString("D6");
}

static X509Certificate2 LoadOrMakeCertificate(string folder)
{
    string pfx = Path.Combine(folder, "cert.pfx");
    if (!File.Exists(pfx))
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=SwIPe gateway stand-in " + Convert.ToHexString(RandomNumberGenerator.GetBytes(4)), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
        File.WriteAllBytes(pfx, made.Export(X509ContentType.Pfx));
        File.WriteAllText(Path.Combine(folder, "cert.pem"), made.ExportCertificatePem());
    }
    return X509CertificateLoader.LoadPkcs12FromFile(pfx, null);
}

record Challenge(string Username, int AttemptsLeft, DateTime Expires);

// A missing form field reads as null
class DefaultingDictionary(Dictionary<string, string> fields) : Dictionary<string, string>(fields)
{
    public new string this[string key] => TryGetValue(key, out var value) ? value : null;
}
