/*
 * Checks the client services in temporary folders: settings load and save, log cleanup and
 * logging, password and user unlocking, the list command, language detection, device name
 * formatting, and that every string key used in the source exists in both language dictionaries.
 * xUnit builds a new instance per test, so each test gets its own fresh folder in _folder. The
 * internal path constructors let most tests bypass the shared instances. The CLI test cannot, so
 * it redirects the application data folder through environment variables.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ComPortConfigurator.Models;
using ComPortConfigurator.Services;
using ComPortConfigurator.Services.Security;

namespace ComPortConfigurator.Tests;

public class ClientServicesTests
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    [Fact]
    public void Settings_DefaultWithoutFileRoundTripRulesAndThrowOnAnUnreadableFile()
    {
        // The "sub" folder does not exist yet, so the save must create it.
        var path = Path.Combine(_folder, "sub", "settings.json");
        var manager = new ConfigurationManager(path);

        var defaults = manager.LoadSettings();
        // These values come from the AppSettings initializers, since no file exists.
        Assert.Equal(30, defaults.LogRetentionDays);
        Assert.Equal("Light", defaults.Theme);
        Assert.Empty(defaults.Rules);

        defaults.Rules.Add(new Rule { Rulename = "Scanner", Priority = 2, DesiredCom = "COM5", IsEnabled = false });
        manager.SaveSettings(defaults);
        var rule = Assert.Single(manager.LoadSettings().Rules);
        Assert.Equal(("Scanner", 2, "COM5", false), (rule.Rulename, rule.Priority, rule.DesiredCom, rule.IsEnabled));

        // Malformed JSON must throw rather than silently give the defaults.
        File.WriteAllText(path, "{ not json");
        Assert.Throws<JsonException>(() => manager.LoadSettings());
    }

    [Fact]
    public void Logs_CleanupRemovesOnlyOldFilesAndTheLoggerWritesItsLevel()
    {
        var oldLog = Path.Combine(_folder, "old.log");
        var newLog = Path.Combine(_folder, "new.log");
        File.WriteAllText(oldLog, "");
        File.WriteAllText(newLog, "");
        // 31 days is past the 30-day cutoff; new.log, written just now, is kept.
        File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-31));

        new LogFileManager(_folder).CleanupOldLogs(30);
        Assert.False(File.Exists(oldLog));
        Assert.True(File.Exists(newLog));

        new ActivityLogger(_folder).LogWarning("Port belegt");
        // The logger names its file after today's date.
        var line = File.ReadAllText(Path.Combine(_folder, $"{DateTime.Now:yyyy-MM-dd}.log"));
        Assert.Contains("[Warning] Port belegt", line);
    }

    private PermissionManager Permissions(string json)
    {
        var path = Path.Combine(_folder, "permissions.json");
        File.WriteAllText(path, json);
        return new PermissionManager(path);
    }

    /// <summary>
    /// Uppercase hex of the SHA-256 of the UTF-8 bytes, the form the tests write into PasswordHash.
    /// </summary>
    private static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));

    [Fact]
    public void TryUnlock_ChecksThePasswordOrTheUserPerMode()
    {
        // Without a permissions file, unlocking is expected to succeed even with an empty
        // password.
        Assert.True(new PermissionManager(Path.Combine(_folder, "missing.json")).TryUnlock(null, ""));

        var global = Permissions($$"""{ "Mode": "GlobalPassword", "PasswordHash": "{{Hash("geheim")}}" }""");
        Assert.False(global.TryUnlock(null, "falsch"));
        Assert.False(global.TryUnlock(null, ""));
        Assert.True(global.TryUnlock(null, "geheim"));
        // Global password mode unlocks without naming a user.
        Assert.Null(global.CurrentUserName);

        var users = Permissions($$"""{ "Mode": "AppUsers", "Users": [ { "UserName": "Anna", "PasswordHash": "{{Hash("a1")}}" } ] }""");
        Assert.False(users.TryUnlock("Bert", "a1"));
        Assert.False(users.TryUnlock("Anna", "b2"));
        Assert.Null(users.CurrentUserName);
        // The user name matches regardless of case, and CurrentUserName keeps the stored spelling.
        Assert.True(users.TryUnlock("anna", "a1"));
        Assert.Equal("Anna", users.CurrentUserName);
    }

    [Fact]
    public void CliRunner_ListsTheRulesInPriorityOrderAndRejectsOtherCommands()
    {
        // ConfigurationManager.Instance reads %APPDATA%, which is $XDG_CONFIG_HOME here.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);
        Environment.SetEnvironmentVariable("APPDATA", _folder);
        var settings = new AppSettings();
        settings.Rules.Add(new Rule { Rulename = "Zwei", Priority = 2, DeviceName = "Waage", DesiredCom = "COM4", IsEnabled = false });
        settings.Rules.Add(new Rule { Rulename = "Eins", Priority = 1, DeviceName = "Scanner", DesiredCom = "COM3" });
        // Written where the shared Instance looks: settings.json in the ComPortConfigurator folder
        // under the redirected application data folder.
        new ConfigurationManager(Path.Combine(_folder, "ComPortConfigurator", "settings.json")).SaveSettings(settings);

        var output = new StringWriter();
        var error = new StringWriter();
        // The real writers are kept so the finally block restores them even when an assertion
        // fails.
        var (stdout, stderr) = (Console.Out, Console.Error);
        Console.SetOut(output);
        Console.SetError(error);
        try
        {
            Assert.Equal(0, CliRunner.Run(["list"]));
            // Any command other than "list" gives the usage text on standard error and exit code
            // 2.
            Assert.Equal(2, CliRunner.Run(["export"]));
        }
        finally
        {
            Console.SetOut(stdout);
            Console.SetError(stderr);
        }

        var lines = output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        // Eins comes first though it was added second; it never set IsEnabled, yet it prints
        // "aktiv". Both names gain " + [COM]" from the default format.
        Assert.Equal(["1\tEins\tScanner + [COM]\tCOM3\taktiv", "2\tZwei\tWaage + [COM]\tCOM4\tinaktiv"], lines);
        Assert.StartsWith("Aufruf:", error.ToString());
    }

    [Fact]
    public void DetectStartupCode_KeepsASetLanguageElseFollowsTheUiCulture()
    {
        var culture = CultureInfo.CurrentUICulture;
        try
        {
            // The two-letter name of de-AT is "de", so the empty setting gives German.
            CultureInfo.CurrentUICulture = new CultureInfo("de-AT");
            Assert.Equal("en", LocalizationManager.DetectStartupCode("en"));
            Assert.Equal("de", LocalizationManager.DetectStartupCode(""));
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            // "fr" is not a supported code, so the French culture decides, giving "en".
            Assert.Equal("en", LocalizationManager.DetectStartupCode("fr"));
            Assert.Equal("de", LocalizationManager.DetectStartupCode("de"));
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
    }

    [Fact]
    public void FormattedDeviceName_ReplacesTheNameAndFallsBackToDeviceName()
    {
        Assert.Equal("Scanner + [COM]", new Rule { DeviceName = "Scanner" }.FormattedDeviceName);
        // An empty format gives the plain device name.
        Assert.Equal("Scanner", new Rule { DeviceName = "Scanner", DeviceNameFormat = "" }.FormattedDeviceName);
    }

    [Fact]
    public void EveryStringKeyTheClientUsesIsInBothLanguages()
    {
        var folder = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(folder, "ComPortConfigurator"))) folder = Path.GetDirectoryName(folder)!;
        var source = Path.Combine(folder, "ComPortConfigurator", "src");

        // Collects every Str.-prefixed key from .cs and .xaml files outside the Resources folder.
        var used = Directory.EnumerateFiles(source, "*.*", SearchOption.AllDirectories)
            .Where(f => (f.EndsWith(".cs") || f.EndsWith(".xaml")) && !f.Contains("Resources"))
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"Str\.[\w.]+").Select(m => m.Value))
            .SelectMany(key => key.EndsWith('.') ? Enum.GetNames<PermissionAction>().Select(a => key + a) : [key])
            .ToHashSet();
        Assert.Contains("Str.Perm.Cat.EditRules", used);

        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        foreach (var code in new[] { "de", "en" })
        {
            // The x:Key of each top-level element of the language dictionary.
            var keys = XDocument.Load(Path.Combine(source, "Resources", $"Strings.{code}.xaml"))
                .Root!.Elements().Select(e => (string?)e.Attribute(x + "Key")).ToHashSet();
            // Fails if any used key is missing from either language.
            Assert.DoesNotContain(used, key => !keys.Contains(key));
        }
    }
}
