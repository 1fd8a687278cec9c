/*
 * Holds one licence for the application. A signed, encrypted payload is downloaded from the
 * licence server or read from a local file, and LoadFromString decrypts and verifies it before
 * replacing Document and RawPayload. All licence and user properties read from Document and return
 * empty or default values until a load succeeds. SaveToFile writes the still-encrypted RawPayload,
 * so a reloaded file is verified again; a successful download is not saved unless the caller calls
 * SaveToFile. Expiry checks compare against CurrentDate, which FethTimeFromRemote can replace with
 * a server's time.
 */
using System.Net.Http;
using System.Text.Json;

namespace Once.UserBase;

public class Manager
{
    public Action<string>? Log;

    private string? LocalFilePath;
    private JsonDocument? Document = null;

    private string? RawPayload = null;
    private string? PublicKey;
    private string? ApiKey;

    /// <summary>
    /// Stays default(DateTime) until FethTimeFromRemote succeeds; CurrentDate treats that default
    /// as not set.
    /// </summary>
    private DateTime currentDate;

    /// <summary>
    /// remoteAddress is the licence server's base address (without a trailing slash), publicKey the
    /// server's RSA public key as a .NET XML key string, localFilePath where the licence payload is
    /// kept between starts.
    /// </summary>
    public Manager(string remoteAddress, string apiKey, string publicKey, string localFilePath, Action<string> log)
    {
        RemoteAddress = remoteAddress;
        ApiKey = apiKey;
        PublicKey = publicKey;
        LocalFilePath = localFilePath;
        Log = log;
    }

    public string UserName => GetString("User", "Name");
    public string UserLastname => GetString("User", "Lastname");
    public string UserPhone => GetString("User", "Phone");
    public string UserCountry => GetString("User", "Country");
    public string UserEmail => GetString("User", "Email");

    public string LicenceId => GetString("Licence", "Id");
    public DateTime LicenceEndTime
    {
        get
        {
            if (Document == null) return default(DateTime);

            // RoundtripKind keeps a trailing Z or offset before ToLocalTime converts the value; a
            // missing EndTime gives an empty string, and Parse then throws FormatException.
            return DateTime.Parse(GetString("Licence", "EndTime"), null, System.Globalization.DateTimeStyles.RoundtripKind).ToLocalTime();
        }
    }
    public string LicenceToken => GetString("Licence", "Token");
    public string LicenceSwitchToken => GetString("Licence", "SwitchToken");


    public string LicenceMachineId => GetString("Licence", "MachineId");

    public string LicenceProductName
    {
        get
        {
            if (Document == null) return "";

            return Document.RootElement
                .GetProperty("Licence")
                .GetProperty("Product")
                .GetProperty("Name")
                .GetString()!;
        }
    }
    public List<string> ProductFeatureList
    {
        get
        {
            try
            {
                // Names are lowercased; any missing property or a non-array value throws, and the
                // catch returns an empty list.
                return Document == null
                    ? []
                    : Document.RootElement
                          .GetProperty("Licence")
                          .GetProperty("Product")
                          .GetProperty("Features")
                          .EnumerateArray()
                          .Select((JsonElement e) => e.GetString()!.ToLower())
                          .ToList();
            }
            catch
            {
                return [];
            }
        }
    }


    /// <summary>
    /// Matches the exact product name, ignoring case.
    /// </summary>
    public bool AddWatermarkToExportWithDrawings => LicenceProductName.Equals("Once Sport Analyser Partners", StringComparison.OrdinalIgnoreCase);


    public bool LicenceProductIsFeatureAvailable(string feature)
    {
        if (Document == null) return false;

        if (IsLicenceExpired) return false;

        // Unlike ProductFeatureList this is not guarded, so a payload without
        // Licence.Product.Features throws. Both sides are lowercased, so asking for "Export"
        // matches a stored "export".
        if (Document.RootElement
                .GetProperty("Licence")
                .GetProperty("Product")
                .GetProperty("Features")
                .EnumerateArray()
                .Select((JsonElement e) => e.GetString()!.ToLower())
                .Contains(feature.ToLower()))
            return true;

        return false;
    }

    public DateTime DownloadedExpirationTime
    {
        get
        {
            if (Document == null) return default(DateTime);

            JsonElement element = Document.RootElement.GetProperty("DownloadedExpirationTime");

            return DateTime.Parse(element.GetString()!, null, System.Globalization.DateTimeStyles.RoundtripKind).ToLocalTime();
        }
    }

    /// <summary>
    /// Expired if either the download expiry or the licence end time is before CurrentDate; with no
    /// Document both are DateTime.MinValue, so the licence reads as expired.
    /// </summary>
    public bool IsLicenceExpired => DownloadedExpirationTime < CurrentDate || LicenceEndTime < CurrentDate;

    /// <summary>
    /// Reads Document[s][k] as a string; a null Document, a missing section or key, or a non-string
    /// value all yield an empty string.
    /// </summary>
    public string GetString(string s, string k)
    {
        if (Document == null) return "";

        try
        {
            return Document.RootElement
                .GetProperty(s)
                .GetProperty(k)
                .GetString()!;
        }
        catch
        {
            return "";
        }
    }

    public (bool, string) DeactivateLicenceOnRemote()
    {
        string? token = LicenceToken;
        if (String.IsNullOrEmpty(token)) return (false, Once.VideoAnalyser.Localization.Labels.GetLabel("LicenceActivationError_LicenceTokenMissing"));

        string endpoint = $"{RemoteAddress}/v1/licence/deactivate";

        HttpResponseMessage O;
        try
        {
            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("api-key", ApiKey);

            MultipartFormDataContent formData = new MultipartFormDataContent
            {
                { new StringContent(token!), "LicenceToken" }
            };

            this.Log!($"DeactivateLicenceOnRemote - sending request from machine {MachineId.Get()}");
            // Blocks on the async call. Network failures land in the catch, but a non-success
            // status does not throw and is handled below.
            O = client.PostAsync(endpoint, formData).GetAwaiter().GetResult();
        }
        catch (Exception e)
        {
            this.Log!($"DeactivateLicenceOnRemote - {e.ToString()}");
            return (false, "An error has occured");
        }

        if (!O.IsSuccessStatusCode)
        {
            using JsonDocument errorJson = JsonDocument.Parse(O.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            var message = "?";
            if (errorJson != null)
            {
                if (errorJson.RootElement.TryGetProperty("message", out JsonElement messageProp))
                {
                    message = messageProp.GetString();
                }
            }
            this.Log!($"DeactivateLicenceOnRemote - !IsSuccessStatusCode: {message}");
            return (false, message!)!;
        }

        return (true, "Success!");
    }
    public (bool, string?) LoadFromRemote(string? token = null)
    {
        // With no token given, the token of the currently loaded licence is reused, so a refresh
        // needs an earlier successful load.
        if (String.IsNullOrEmpty(token))
        {
            if (Document == null) return (false, "Unable to fetch licence");

            token = LicenceToken;
        }

        string endpoint = $"{RemoteAddress}/v1/licence/download";

        HttpResponseMessage O;
        string data;
        try
        {
            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("api-key", ApiKey);

            // The server receives the machine ID along with the token.
            MultipartFormDataContent formData = new MultipartFormDataContent
            {
                { new StringContent(token!), "LicenceToken" },
                { new StringContent(MachineId.Get()), "MachineId" }
            };

            this.Log!($"LoadFromRemote - sending request from machine {MachineId.Get()}");
            O = client.PostAsync(endpoint, formData).GetAwaiter().GetResult();
        }
        catch (Exception e)
        {
            this.Log!($"LoadFromRemote - {e.ToString()}");
            return (false, "An error has occured");
        }

        if (!O.IsSuccessStatusCode)
        {
            using JsonDocument errorJson = JsonDocument.Parse(O.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            var message = "?";
            if (errorJson != null)
            {
                if (errorJson.RootElement.TryGetProperty("message", out JsonElement messageProp))
                {
                    message = messageProp.GetString();
                }
            }
            this.Log!($"LoadFromRemote - !IsSuccessStatusCode: {message}");
            // A rejected download deletes the local payload file, though the Document already in
            // memory stays loaded.
            this.RemovePayloadFile();
            return (false, message!)!;
        }

        data = O.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        this.Log!($"LoadFromRemote - received response ({data?.Length ?? 0} characters)");
        // LoadFromString throws instead of returning false on malformed JSON, missing fields, bad
        // Base64 or failed decryption, so those errors escape this method.
        if (!LoadFromString(data)) return (false, "Unable to load licence from received data");

        return (true, "Success!");
    }

    public bool SaveToFile()
    {
        // There is nothing to write until a load has succeeded, or when no path is set.
        if (String.IsNullOrEmpty(RawPayload) || String.IsNullOrEmpty(LocalFilePath)) return false;

        File.WriteAllText(LocalFilePath, RawPayload, System.Text.Encoding.UTF8);

        return true;
    }
    public bool LoadFromFile()
    {
        // Throws if the file is missing; CheckIfPayloadFileExists lets callers test first.
        string data = File.ReadAllText(LocalFilePath!, System.Text.Encoding.UTF8);
        return LoadFromString(data);
    }

    public bool CheckIfPayloadFileExists()
    {
        bool result = false;
        if (!String.IsNullOrEmpty(LocalFilePath))
        {
            result = File.Exists(LocalFilePath);
        }
        return result;
    }

    public void RemovePayloadFile()
    {
        if (CheckIfPayloadFileExists())
        {
            File.Delete(LocalFilePath!);
            this.Log!($"{Log?.ToString()} - removed payload file");
        }
    }

    public string? RemoteAddress { get; private set; }

    /// <summary>
    /// Falls back to the local clock until a remote time has been fetched.
    /// </summary>
    public DateTime CurrentDate => currentDate == default(DateTime) ? DateTime.Now : currentDate;

    public async Task<bool> FethTimeFromRemote()
    {
        var testServers = new List<string> { "https://google.com", "https://licensing3.example", "https://licensing.example", "https://vendor.example" };

        // Servers are tried in order; the first response with a parseable Date header wins, and
        // any exception just moves on to the next server.
        foreach (var serverAddress in testServers)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync(serverAddress);
                    if (response.Headers.Contains("Date"))
                    {
                        string? date = response.Headers.GetValues("Date").First();
                        if (DateTime.TryParse(date, out var serverTime))
                        {
                            // The fetched time is stored once, so CurrentDate returns this same
                            // value from then on and does not advance.
                            this.currentDate = serverTime;
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        return false;
    }

    private bool LoadFromString(string? rawdata)
    {
        // The envelope must hold the string properties data (Base64 ciphertext), iv, signature
        // (Base64) and protocol; a missing one makes GetProperty throw.
        JsonDocument payload = JsonDocument.Parse(rawdata!);

        var data = payload.RootElement
                .GetProperty("data")
                .GetString()!;

        var iv = payload.RootElement
                .GetProperty("iv")
                .GetString()!;

        var signature = payload.RootElement
                .GetProperty("signature")
                .GetString()!;

        var protocol = payload.RootElement
                .GetProperty("protocol")
                .GetString()!;

        if (protocol != "v1")
        {
            this.Log!($"LoadFromString - invalid signature protocol");
            return false;
        }

        // The IV is the UTF-8 bytes of the iv string and the AES key is a fixed value in the code.
        // The signature is checked over the decrypted text, so only payloads signed with the key
        // matching PublicKey load.
        data = Crypto.Decrypt(Convert.FromBase64String(data), System.Text.Encoding.UTF8.GetBytes("REPLACE_ME_16BYT"), System.Text.Encoding.UTF8.GetBytes(iv));
        if (!Crypto.VerifyData(data, signature, PublicKey!))
        {
            this.Log!($"LoadFromString - Crypto.VerifyData failed");
            return false;
        }

        // Document and RawPayload change only after both checks pass, so a failed load leaves the
        // earlier licence in place.
        Document = JsonDocument.Parse(data);
        RawPayload = rawdata;

        return true;
    }

    public async Task<(string? Worker, string? Token, string? Error)> GetAutocamWorker()
    {
        // The query values are the loaded licence ID (empty when none is loaded) and the machine
        // ID.
        string endpoint = $"{this.RemoteAddress}/v1/autocam/worker?licenceId={this.GetString("Licence", "Id")}&machineId={MachineId.Get()}";

        try
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("api-key", this.ApiKey);
                client.DefaultRequestHeaders.Add("machine-id", MachineId.Get());

                var response = await client.GetAsync(endpoint);
                // A non-success status throws HttpRequestException, which is caught below; JSON
                // parse errors and a missing Worker or Token are not caught.
                response.EnsureSuccessStatusCode();

                this.Log!($"GetAutocamWorker - sending request");
                string data = await response.Content.ReadAsStringAsync();
                this.Log!($"GetAutocamWorker - obtained data ({data?.Length ?? 0} characters)");

                var json = JsonDocument.Parse(data!);
                return (json.RootElement.GetProperty("Worker").GetString(), json.RootElement.GetProperty("Token").GetString(), null);
            }
        }
        catch (HttpRequestException ex)
        {
            this.Log!($"GetAutocamWorker - error - " + ex.ToString());
            // Failure returns an empty Worker and Token with the exception text as Error; success
            // returns a null Error.
            return (string.Empty, string.Empty, ex.ToString());
        }
    }
}
