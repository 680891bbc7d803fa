using ComPortConfiguratorService.Services;
using Microsoft.Extensions.Logging.Abstractions;

namespace ComPortConfigurator.Tests;

// Runs on the registry and SetupAPI stand-ins; both read the same root from the process
// environment, else the folder "registry" in the current directory.
public class DeviceConfigurationServiceTests
{
    private static readonly string Root = Environment.GetEnvironmentVariable("REGISTRY_STANDIN_ROOT") is { Length: > 0 } root ? root : "registry";
    private static readonly string ArbiterFolder = Path.Combine(Root, "SYSTEM", "CurrentControlSet", "Control", "COM Name Arbiter");
    private readonly DeviceConfigurationService _service = new(NullLogger<DeviceConfigurationService>.Instance);

    private static string CreateDevice(string instance, bool withParameters = true)
    {
        // Deleted first, so values left by an earlier run cannot make a test pass.
        var folder = Path.Combine(Root, "SYSTEM", "CurrentControlSet", "Enum", "USB", "VID_1234&PID_5678", instance);
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        Directory.CreateDirectory(withParameters ? Path.Combine(folder, "Device Parameters") : folder);
        return folder;
    }

    [Fact]
    public async Task Apply_WritesFriendlyNameAndPortNameAndRestartsTheDevice()
    {
        var folder = CreateDevice("APPLY1");

        var result = await _service.ApplyConfigurationAsync(@"usb\VID_1234&PID_5678\APPLY1", 7, "Scanner (COM7)");

        Assert.Equal((true, false), result);
        // Both values are string values, hence the .sz files: FriendlyName on the device key and
        // PortName under Device Parameters.
        Assert.Equal("Scanner (COM7)", File.ReadAllText(Path.Combine(folder, "FriendlyName.sz")));
        Assert.Equal("COM7", File.ReadAllText(Path.Combine(folder, "Device Parameters", "PortName.sz")));
    }

    [Fact]
    public async Task Apply_WithReservePort_SetsTheBitKeepsOthersAndGrowsComDbInBlocksOfEight()
    {
        CreateDevice("RESERVE1");
        Directory.CreateDirectory(ArbiterFolder);
        var comDb = Path.Combine(ArbiterFolder, "ComDB.bin");
        // By the asserts below, port n sets bit (n-1) % 8 of byte (n-1) / 8. COM10 gives byte 1,
        // bit 1, so 0x01 becomes 0x03. COM17 gives byte 2, bit 0, which grows the array from two
        // to eight bytes.
        File.WriteAllBytes(comDb, [0x01, 0x01]);

        await _service.ApplyConfigurationAsync(@"USB\VID_1234&PID_5678\RESERVE1", 10, "A", reservePort: true);
        Assert.Equal(new byte[] { 0x01, 0x03 }, File.ReadAllBytes(comDb));

        await _service.ApplyConfigurationAsync(@"USB\VID_1234&PID_5678\RESERVE1", 17, "A", reservePort: true);
        Assert.Equal(new byte[] { 0x01, 0x03, 0x01, 0, 0, 0, 0, 0 }, File.ReadAllBytes(comDb));
    }

    [Theory]
    [InlineData("", true)]
    [InlineData(@"USB\VID_1234&PID_5678", true)]
    [InlineData(@"USB\VID_1234&PID_5678\NOPARAMS1", false)]
    public async Task Apply_RejectsBadIdsAndDevicesWithoutDeviceParameters(string deviceId, bool withParameters)
    {
        // In the first two cases the id is empty or has no instance part. In the third the device
        // exists but lacks Device Parameters. Each case must fail without a restart.
        CreateDevice("NOPARAMS1", withParameters);

        Assert.Equal((false, false), await _service.ApplyConfigurationAsync(deviceId, 3, "A"));
    }

    [Fact]
    public void RestartDevice_OfAnAbsentDevice_Fails()
    {
        // ABSENT1 is never created, so the restart must fail.
        Assert.Equal((false, false), _service.RestartDevice(@"USB\VID_1234&PID_5678\ABSENT1"));
    }
}
