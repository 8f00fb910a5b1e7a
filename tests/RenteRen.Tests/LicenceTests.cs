using System;
using System.Linq;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using RenteRen.Libs;
using RenteRen.ViewModels;
using Xunit;
using static RenteRen.Libs.LicenseConfiguration;

public class LicenceTests : IDisposable
{
    // Mono keeps the registry under the test user's home; the stored licence goes after each test.
    public void Dispose() => Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\RenteRen", false);

    [Fact]
    public void AStoredTrialIsReadBackButStaysBelowValidWithoutTheService()
    {
        // Starting from Invalid shows that startup alone does not reach Valid.
        CurrentLicenseState = LicenseState.Invalid;
        SaveJsonConfigToRegistry("jo@example.com", "token", "", new LicenseClient.Validation("TRIAL", DateTime.Today.AddDays(30)));

        var ribbon = new UIControlledApplication();
        // OnStartup reads the stored email, token and config from the registry; without the
        // service, only the licensing button is enabled.
        new RenteRen.Libs.RenteRen().OnStartup(ribbon);
        Assert.Equal("jo@example.com", Email);
        Assert.Equal("token", Token);
        Assert.Equal(LicenseConfig.Trial, CurrentLicenseConfig);
        Assert.True(CurrentLicenseState < LicenseState.Valid);
        var buttons = ribbon.GetRibbonPanels().SelectMany(p => p.GetItems()).ToList();
        Assert.All(buttons, b => Assert.Equal(b.Name == "LicensingCommand", b.Enabled));
    }

    /// <summary>
    /// Only Valid with FULL or TRIAL runs a command; Authorized, an unknown config or an empty one
    /// refuses. LicensingCommand is allowed in every case.
    /// </summary>
    [Theory]
    [InlineData(LicenseState.Valid, "FULL", false)]
    [InlineData(LicenseState.Valid, "TRIAL", false)]
    [InlineData(LicenseState.Valid, "CUSTOM", true)]
    [InlineData(LicenseState.Valid, "", true)]
    [InlineData(LicenseState.Authorized, "FULL", true)]
    public void OnlyAValidTrialOrFullLicenceAllowsACommand(LicenseState state, string config, bool disallowed)
    {
        CurrentLicenseState = state;
        SetCurrentLicenseConfig(config);
        Assert.Equal(disallowed, DisallowCommand("Numbering"));
        Assert.False(DisallowCommand("LicensingCommand"));
    }

    /// <summary>
    /// Validate and Release are shown together, only in the Valid state.
    /// </summary>
    [Theory]
    [InlineData(LicenseState.Invalid, true, true, false)]
    [InlineData(LicenseState.Authorized, false, true, false)]
    [InlineData(LicenseState.Valid, false, false, true)]
    public void TheLicensingWindowShowsTheButtonsOfTheState(LicenseState state, bool newTrial, bool authorize, bool validateAndRelease)
    {
        CurrentLicenseState = state;
        // Null arguments are enough because the buttons depend on CurrentLicenseState alone.
        var vm = new LicensingViewModel(null, null, null, null);
        Assert.Equal(newTrial, vm.ShowNewTrialButton);
        Assert.Equal(authorize, vm.ShowAuthorizeButton);
        Assert.Equal(validateAndRelease, vm.ShowValidateButton);
        Assert.Equal(validateAndRelease, vm.ShowReleaseButton);
    }
}
