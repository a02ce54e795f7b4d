using System;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.Logging;

using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>
/// View model for the LPR Config control
/// </summary>
public partial class LprConfigViewModel : ObservableValidator
{
    #region Private Attributes

    /// <summary>
    /// A <see cref="Microsoft.Extensions.Logging.ILogger"/> instance.
    /// </summary>
    private readonly ILogger<LprConfigViewModel> logger;

    /// <summary>
    /// The LPR configuration Service
    /// </summary>
    private readonly ILprConfigurationService lprConfigurationService;

    /// <summary>
    /// The user name LPR property
    /// </summary>
    [ObservableProperty]
    private string? lprUsername;

    /// <summary>
    /// The password LPR property
    /// </summary>
    [ObservableProperty]
    private string? lprPassword;

    /// <summary>
    /// The port LPR property
    /// </summary>
    [ObservableProperty]
    private string lprRestPort = string.Empty;

    /// <summary>
    /// The effective V1 address property
    /// </summary>
    [ObservableProperty]
    private string lprEffectiveV1Address = string.Empty;

    /// <summary>
    /// The effective V2 address property
    /// </summary>
    [ObservableProperty]
    private string lprEffectiveV2Address = string.Empty;

    /// <summary>
    /// The error message of the last validation
    /// </summary>
    [ObservableProperty]
    private string error = string.Empty;

    /// <summary>
    /// The configuration is correct
    /// </summary>
    [ObservableProperty]
    private string success = string.Empty;

    /// <summary>
    /// Is LPR enabled
    /// </summary>
    [ObservableProperty]
    private bool isLPRIngestionEnabled;

    /// <summary>
    /// Current plugin GUID
    /// </summary>
    private Guid pluginGuid;

    #endregion

    #region Public Attributes

    /// <summary>
    /// The old LPR configuration
    /// </summary>
    /// <value>
    /// The old LPR configuration
    /// </value>
    public LprConfig? OldLprConfig { get; set; }

    /// <summary>
    /// Gets the current configuration.
    /// </summary>
    /// <value>
    /// The current configuration.
    /// </value>
    public LprConfig CurrentConfig
    {
        get
        {
            // A new LprConfig is built on every read, so later edits never change an instance
            // already handed out. The port goes through LprRestPortInt, so text that does not
            // parse becomes 443.
            return new LprConfig(LprRestPortInt(), LprEffectiveV1Address, LprEffectiveV2Address, IsLPRIngestionEnabled);
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is lpr dirty.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is lpr dirty; otherwise, <c>false</c>.
    /// </value>
    public bool IsDirty
    {
        // True in two cases: the last check succeeded while ingestion is on, or ingestion was
        // switched off after a stored config had it on. With OldLprConfig null, only the first
        // case applies.
        get
        {
            // Check if there is localy a LPR configuration
            if (HasLprConfiguration() || (OldLprConfig != null && OldLprConfig.Enabled != IsLPRIngestionEnabled && IsLPRIngestionEnabled == false))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="LprConfigViewModel" /> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="lprConfigurationService">The service for LPR plugin REST API</param>
    /// <exception cref="System.ArgumentNullException">logger</exception>
    public LprConfigViewModel(ILogger<LprConfigViewModel> logger, ILprConfigurationService lprConfigurationService)
    {
        // Check all constructor dependencies
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.lprConfigurationService = lprConfigurationService ?? throw new ArgumentNullException(nameof(lprConfigurationService));

        // Initialize LPR configuration controls default value
        this.lprEffectiveV1Address = "https://localhost/api/v1/LprPlugin";
        this.lprEffectiveV2Address = "https://localhost/LprPlugin/api/v2";
        // Matches the fallback used by LprRestPortInt.
        this.lprRestPort = "443";
        this.lprPassword = string.Empty;
        this.lprUsername = string.Empty;
        // With no old config, the disable case of IsDirty cannot apply until one is set.
        this.OldLprConfig = null;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Convert the current port setting to an integer
    /// </summary>
    /// <returns>the port as an integer. (443 as default value)</returns>
    public int LprRestPortInt()
    {
        // Get the port as an integer
        if (!int.TryParse(LprRestPort, out var port))
        {
            // Set default port
            return 443;
        }

        // Any text int.TryParse accepts is returned as parsed, for example "8443" gives 8443.
        // Empty or non-numeric text such as "abc" gives 443.
        return port;
    }

    /// <summary>
    /// Checks if the this has lpr configuration.
    /// </summary>
    /// <returns>Has a configuration</returns>
    public bool HasLprConfiguration()
    {
        // Success is non-empty only after the last check returned None. Every input change clears
        // it through ResetValidation, so this holds only for the values that were checked.
        return string.IsNullOrEmpty(this.Success) == false && IsLPRIngestionEnabled;
    }

    /// <summary>
    /// Sets the plugin GUID.
    /// </summary>
    /// <param name="pluginGuid">The plugin unique identifier.</param>
    public void SetPluginGuid(Guid pluginGuid)
    {
        // Passed with every check, so it must be set before ValidateConnectionAndSave runs.
        this.pluginGuid = pluginGuid;
    }

    /// <summary>
    /// Check the values of properties input by the user with validation rules 
    /// </summary>
    /// <returns>Configuration result</returns>
    [RelayCommand]
    private async Task ValidateConnectionAndSave()
    {
        // Checks if user has entered a username, password, and two URLs
        if (string.IsNullOrWhiteSpace(this.LprUsername) || this.LprPassword == null || string.IsNullOrEmpty(this.LprEffectiveV1Address) || string.IsNullOrEmpty(this.LprEffectiveV2Address))
        {
            // Show: Input Required
            this.Error = Strings.LprConfig_InputRequired;
            // Success is left as it was here. An empty password passes this check; only a null one
            // is rejected. The port is not checked and is passed on as raw text.
            return;
        }

        // Create lpr config
        var lprConfig = new LprConfigData(
            LprUsername, 
            LprPassword, 
            LprRestPort, 
            LprEffectiveV1Address, 
            LprEffectiveV2Address);

        // Check if current configuration is working
        var result = await lprConfigurationService.ValidateConfigurationAsync(lprConfig, pluginGuid).ConfigureAwait(false);

        // Every error branch clears Success, so IsDirty drops back to false unless ingestion was
        // just switched off.
        switch (result.ErrorCode)
        {
            // Error is cleared before Success is set, so the two messages never show at the same
            // time after a passing check.
            case LprConfigErrorCode.None:
                {
                    // Delete Error
                    Error = string.Empty;

                    // Show: Save was successful
                    Success = Strings.LprConfigErrorNone;
                    break;
                }
            case LprConfigErrorCode.NoHttps:
                {
                    // No success
                    Success = string.Empty;

                    // Show: LPR Connection not set to https
                    Error = Strings.LprConfigError_NoHttps;
                    break;
                }
            case LprConfigErrorCode.Unauthorized:
                {
                    // No success
                    Success = string.Empty;

                    // Show: Wrong credentials, pop at least a error message
                    Error = Strings.LprConfigError_Unauthorized;
                    break;
                }
            case LprConfigErrorCode.WrongEffectiveV1Address:
                {
                    // Reset the last success message
                    Success = string.Empty;

                    // Show: Result wrong effective v1 address message
                    Error = Strings.LprConfigError_WrongEffectiveV1Address;
                    break;
                }
            case LprConfigErrorCode.WrongEffectiveV2Address:
                {
                    // Reset the last success message
                    Success = string.Empty;

                    // Show: Results wrong effective configuration
                    Error = Strings.LprConfigError_WrongEffectiveV2Address;
                    break;
                }
            case LprConfigErrorCode.BadRequest:
                {
                    // Reset the last success message
                    Success = string.Empty;

                    // Show: Bad request message
                    Error = Strings.LprConfigError_BadRequest;
                    break;
                }
            case LprConfigErrorCode.Unknown:
                {
                    // Reset the last success message
                    Success = string.Empty;

                    // Show: Unexpected error, pop at least a error message
                    Error = Strings.LprConfigError_Unknown;
                    break;
                }

            // An unlisted code clears Success but leaves Error as it was.
            default:
                {
                    // Reset the last success message
                    Success = string.Empty;
                    break;
                }
        }
    }

    #endregion

    /// <summary>
    /// Resets the validation.
    /// </summary>
    public void ResetValidation()
    {
        // Clearing Success also raises IsDirty through OnSuccessChanged.
        this.Error = string.Empty;
        this.Success = string.Empty;
    }

    /// <summary>
    /// Updates the specified <see cref="LprUsername" /> property.
    /// </summary>
    /// <param name="value">The value to set.</param>
    partial void OnLprUsernameChanged(string? value)
    {
        this.ResetValidation();
        // Clearing the result first means IsDirty is read without the old success, so an edited
        // but unchecked value never counts as saved.
        OnPropertyChanged(nameof(IsDirty));
    }

    /// <summary>
    /// Updates the specified <see cref="LprPassword" /> property.
    /// </summary>
    /// <param name="value">The value to set.</param>
    partial void OnLprPasswordChanged(string? value)
    {
        this.ResetValidation();
        OnPropertyChanged(nameof(IsDirty));
    }

    /// <summary>
    /// Updates the specified <see cref="LprRestPort" /> property.
    /// </summary>
    /// <param name="value">The value to set.</param>
    partial void OnLprRestPortChanged(string value)
    {
        this.ResetValidation();
        OnPropertyChanged(nameof(IsDirty));
    }

    /// <summary>
    /// Updates the specified <see cref="LprEffectiveV1Address" /> property.
    /// </summary>
    /// <param name="value">The value to set.</param>
    partial void OnLprEffectiveV1AddressChanged(string value)
    {
        this.ResetValidation();
        OnPropertyChanged(nameof(IsDirty));
    }

    /// <summary>
    /// Updates the specified <see cref="LprEffectiveV2Address" /> property.
    /// </summary>
    /// <param name="value">The value to set.</param>
    partial void OnLprEffectiveV2AddressChanged(string value)
    {
        this.ResetValidation();
        OnPropertyChanged(nameof(IsDirty));
    }

    /// <summary>
    /// Updates the specified <see cref="Success" /> property.
    /// </summary>
    /// <param name="value">The value to set.</param>
    partial void OnSuccessChanged(string value)
    {
        // This handler does not call ResetValidation, because that would clear the message just
        // set. It only refreshes IsDirty, which depends on Success.
        OnPropertyChanged(nameof(IsDirty));
    }

    /// <summary>
    /// Updates the specified <see cref="IsLPRIngestionEnabled" /> property.
    /// </summary>
    /// <param name="value">The value to set.</param>
    partial void OnIsLPRIngestionEnabledChanged(bool value)
    {
        // Switching ingestion invalidates the last check. Turning it off while
        // OldLprConfig.Enabled is true makes the settings dirty even without a check.
        this.ResetValidation();
        OnPropertyChanged(nameof(IsDirty));
    }
}
