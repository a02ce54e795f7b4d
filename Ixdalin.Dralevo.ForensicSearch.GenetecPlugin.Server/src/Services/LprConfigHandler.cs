using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Services;

/// <summary>
/// LPR Configuration helper.
/// </summary>
public class LprConfigHandler
{
    public static readonly string LprTargetName = "IxdalinLprIngestion";
    readonly ILogger<LprConfigHandler> logger;
    readonly ICredentialHelper credentialHelper;
    static readonly JsonSerializerOptions JsonOptions = new()
    {
        // The way Genetec's JSON is structured, we need to ignore the casing
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// Initializes a new instance of the <see cref="LprConfigHandler"/> class.
    /// </summary>
    /// <param name="logger"></param>
    public LprConfigHandler(ILogger<LprConfigHandler> logger, ICredentialHelper credentialHelper)
    {
        this.logger = logger;
        this.credentialHelper = credentialHelper;
    }

    async Task<LprConfigResult> CheckEffectiveV1addressAsync(LprConfigData lprConfig)
    {
        using var client = new HttpClient(new SocketsHttpHandler { SslOptions = { RemoteCertificateValidationCallback = CertificateCallbackHelper.ValidateCertificateCallback } });

        // Validate and normalize the effective v1 URI
        if (!Uri.TryCreate(lprConfig.LprEffectiveV1Address, UriKind.Absolute, out var baseUri))
        {
            this.logger.LogError("LprEffectiveV1Address is not a valid absolute URI: {Address}", lprConfig.LprEffectiveV1Address);
            return new (LprConfigErrorCode.WrongEffectiveV1Address);
        }

        var reads = new Uri(baseUri.ToString().TrimEnd('/') + "/LprIngestion/Reads");


        try
        {
            // We perform an unauthenticated POST request to the reads endpoint.
            var response = await client.PostAsync(reads, content: null).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    // wrong or non-responsive v1 address
                    return new(LprConfigErrorCode.WrongEffectiveV1Address);
                }

                this.logger.LogDebug("Effective v1 address returned status code: {StatusCode}", response.StatusCode);
                // For checking the effective v1 address, we DO NOT care for the response.StatusCode in detail.
                // We only NEED the StatusCode != NotFound, which we had in the check above.
                // Any other status code than is fine.
            }

            return new(LprConfigErrorCode.None);
        }
        catch (HttpRequestException e)
        {
            this.logger.LogError("Lpr configuration: HTTP Request error: {Ex}", e.Message);
            return new(LprConfigErrorCode.Unknown);
        }
        catch (JsonException e)
        {
            this.logger.LogError("Lpr configuration: Json error: {Ex}", e.Message);
            return new(LprConfigErrorCode.Unknown);
        }
    }

    /// <summary>
    /// Determines if the URI targets HTTPS or not
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    static bool IsHttps(Uri uri)
    {
        return string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Chek if the provided user credentials are valid for the LPR configuration
    /// </summary>
    /// <param name="lprConfig"></param>
    /// <returns></returns>
    protected virtual async Task<LprConfigResult> ValidateUserCredentialsAsync(LprConfigData lprConfig)
    {
        if (lprConfig == null)
        {
            throw new ArgumentNullException(nameof(lprConfig));
        }

        var result = await CheckEffectiveV1addressAsync(lprConfig).ConfigureAwait(false);
        if (result.ErrorCode != LprConfigErrorCode.None)
        {
            return result;
        }

        using var client = new HttpClient(new SocketsHttpHandler { SslOptions = { RemoteCertificateValidationCallback = CertificateCallbackHelper.ValidateCertificateCallback } });

        // Validate and normalize the effective v2 URI
        if (!Uri.TryCreate(lprConfig.LprEffectiveV2Address, UriKind.Absolute, out var baseUri))
        {
            this.logger.LogError("LprEffectiveV2Address is not a valid absolute URI: {Address}", lprConfig.LprEffectiveV2Address);
            return new (LprConfigErrorCode.WrongEffectiveV2Address);
        }

        var token = new Uri(baseUri.ToString().TrimEnd('/') + "/LprIngestion/token");
        if (!IsHttps(token))
        {
            return new(LprConfigErrorCode.NoHttps);
        }

        // Set up authentication using Basic Auth
        string credentials = $"{lprConfig.LprUsername}:{lprConfig.LprPassword}";
        var byteArray = Encoding.ASCII.GetBytes(credentials);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));

        try
        {
            var response = await client.GetAsync(token).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    // wrong or non-responsive v2 address
                    return new (LprConfigErrorCode.WrongEffectiveV2Address);
                }

                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // credentials were rejected
                    return new (LprConfigErrorCode.Unauthorized);
                }

                this.logger.LogError("Lpr configuration: Wrong effective v2 address: error: {StatusCode}", response.StatusCode);
                return new(LprConfigErrorCode.WrongEffectiveV2Address);
            }

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var tokenResponse = JsonSerializer.Deserialize<GenetecBearerToken>(content, JsonOptions);
            if (tokenResponse != null)
            {
                return new(LprConfigErrorCode.None);
            }

            return new(LprConfigErrorCode.Unauthorized);
        }
        catch (HttpRequestException e)
        {
            this.logger.LogError("Lpr configuration: HTTP Request error: {Ex}", e.Message);
            return new(LprConfigErrorCode.Unknown);
        }
        catch (JsonException e)
        {
            this.logger.LogError("Lpr configuration: Json error: {Ex}", e.Message);
            return new(LprConfigErrorCode.Unknown);
        }
    }

    /// <summary>
    /// Checks if the provided LPR Config Data is valid, and if so, stores it as a credential item
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public async Task<LprConfigResult> ValidateConfigurationAsync(LprConfigData data)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data), "LprConfigQueryData cannot be null");
        }

        var result = await ValidateUserCredentialsAsync(data).ConfigureAwait(false);
        if (result.ErrorCode == LprConfigErrorCode.None)
        {
            try
            {
                this.credentialHelper.StoreCredentials(LprTargetName, data.LprUsername, data.LprPassword);
                this.logger.LogInformation("Lpr credential storage successful for target {Target} and user {User}", LprTargetName, data.LprUsername);
            }
            catch (Win32Exception ex)
            {
                this.logger.LogError(ex, "Win32 error when storing credentials for target {Target}: {Message}", LprTargetName, ex.Message);
                result = new (LprConfigErrorCode.WrongEffectiveV2Address);
            }
        }

        return result;
    }
}
