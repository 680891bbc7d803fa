/*
 * Rewrites a Windows device's COM port name and display name in the registry, then asks SetupAPI
 * to restart the device so the new values are picked up. ApplyConfigurationAsync runs the registry
 * work on a thread-pool thread via SetComPortAndFriendlyName. That method can first mark the port
 * as taken in the COM Name Arbiter's ComDB bitfield through PrepareComDatabase, then writes
 * FriendlyName under the device's Enum key and PortName under its Device Parameters subkey. Only
 * when both writes verify does it call RestartDeviceAsync, which finds the device by instance ID
 * among all present devices and sends a property-change request to its class installer. Each step
 * reports failure through its return value and the logger instead of throwing.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace ComPortConfiguratorService.Services
{
    /// <summary>
    /// Service für die Konfiguration von Devices über das Windows-Registry
    /// </summary>
    public class DeviceConfigurationService
    {
        /// <summary>
        /// Shared by every method for progress and error reporting; no other state is kept between
        /// calls.
        /// </summary>
        private readonly ILogger<DeviceConfigurationService> _logger;
        
        // Registry-Pfade für COM Name Arbiter und Device-Enumeration
        private const string ComNameArbiterPath = @"SYSTEM\CurrentControlSet\Control\COM Name Arbiter";
        /// <summary>
        /// Root under HKEY_LOCAL_MACHINE to which the three DeviceID segments are appended to reach
        /// a device's key.
        /// </summary>
        private const string EnumPath = @"SYSTEM\CurrentControlSet\Enum";

        public DeviceConfigurationService(ILogger<DeviceConfigurationService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Setzt FriendlyName und PortName über das Registry für ein spezifisches Device
        /// </summary>
        /// <param name="deviceId">Device-ID im Format "Provider\VID_XXXX&PID_YYYY\Serial"</param>
        /// <param name="comPort">Die zu setzende COM-Port-Nummer</param>
        /// <param name="friendlyName">Der zu setzende FriendlyName</param>
        /// <returns>Tuple: (success, restartRequired)</returns>
        public async Task<(bool success, bool restartRequired)> ApplyConfigurationAsync(string deviceId, int comPort, string friendlyName, bool reservePort = false)
        {
            // Any exception ends up as (false, false), so callers never see a throw from this
            // method.
            try
            {
                _logger.LogInformation("Starte Konfiguration für Device: " + deviceId);

                // Null or empty IDs are rejected before any registry access; malformed non-empty
                // IDs are caught later in SetComPortAndFriendlyName by their segment count.
                if (string.IsNullOrEmpty(deviceId))
                {
                    _logger.LogError("DeviceID fehlt - Konfiguration nicht möglich");
                    return (false, false);
                }

                // The registry work blocks, so it is moved onto a thread-pool thread with
                // Task.Run; comPort and friendlyName are passed on unchecked, and reservePort
                // decides whether the port is also marked in ComDB.
                _logger.LogInformation($"Setze COM-Port: {comPort}, FriendlyName: '{friendlyName}'");

                // Setze Registry-Werte für das Device
                if (await Task.Run(() => SetComPortAndFriendlyName(deviceId, comPort, friendlyName, reservePort)))
                {
                    _logger.LogInformation("Registry-Änderungen erfolgreich");
                    
                    // Versuche Device-Restart, um Änderungen sofort zu aktivieren
                    var restartResult = await RestartDeviceAsync(deviceId);
                    
                    // A successful restart forwards its restartRequired flag, which is true only
                    // when SetupAPI reported that a system restart or reboot is needed.
                    if (restartResult.success)
                    {
                        _logger.LogInformation("Device erfolgreich konfiguriert: " + deviceId);
                        return (true, restartResult.restartRequired);
                    }
                    else
                    {
                        // Restart fehlgeschlagen, aber Registry-Änderung funktioniert
                        _logger.LogWarning("Device-Restart fehlgeschlagen - Änderungen werden erst nach manuellem Restart aktiv");
                        // Any restart failure, including a device that is not currently present,
                        // still counts as success here because both registry values were written
                        // and verified; restartRequired=true tells the caller the new values are
                        // not active yet.
                        return (true, true); // Success, aber Restart erforderlich
                    }
                }
                else
                {
                    // Reached when FriendlyName or PortName could not be written and verified; no
                    // restart is attempted in that case.
                    _logger.LogError("Registry-Änderungen fehlgeschlagen");
                    return (false, false);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler bei Device-Konfiguration: " + ex.Message);
                return (false, false);
            }
        }

        /// <summary>
        /// Setzt COM-Port und FriendlyName im Device-Parameter-Registry für ein spezifisches Device
        /// </summary>
        private bool SetComPortAndFriendlyName(string deviceId, int comPort, string friendlyName, bool reservePort = false)
        {
            // Catches anything the inner per-value try blocks do not, such as a failure while
            // splitting the ID, and turns it into false.
            try
            {
                // Reservation runs first and independently of what follows: null makes
                // PrepareComDatabase return at once, and when reservePort is true the ComDB bit is
                // written even if the DeviceID then proves malformed or the value writes fail.
                _logger.LogInformation("Registry-Änderung für DeviceID: " + deviceId);

                // Nur reservieren wenn reservePort=true (manuelle Konfiguration)
                PrepareComDatabase(reservePort ? comPort : null);

                // Parse DeviceID um Registry-Pfad zu konstruieren
                // Format: "USB\VID_XXXX&PID_YYYY\SerialNumber" oder "Provider\VID_XXXX&PID_YYYY\Serial"
                var parts = deviceId.Split('\\');
                // Only the first three backslash-separated segments are used; for example
                // "USB\VID_1234&PID_5678\ABC" yields class USB, hardware part VID_1234&PID_5678
                // and instance ABC, and any further segment is ignored.
                if (parts.Length < 3)
                {
                    _logger.LogError("Ungültiges DeviceID-Format: " + deviceId);
                    return false;
                }

                string deviceClass = parts[0];
                string vidPid = parts[1];
                string serialNumber = parts[2];

                // Konstruiere Registry-Pfade
                string devicePath = $@"{EnumPath}\{deviceClass}\{vidPid}\{serialNumber}";
                // With the example ID this becomes
                // SYSTEM\CurrentControlSet\Enum\USB\VID_1234&PID_5678\ABC\Device Parameters, the
                // subkey that holds PortName.
                string deviceParamsPath = $@"{devicePath}\Device Parameters";

                _logger.LogInformation("Device-Pfad: " + devicePath);

                // The two values are tracked separately so a failure on one does not stop the
                // attempt on the other; both must end up true for the method to return true.
                bool friendlyNameSet = false;
                bool portNameSet = false;

                // 1. Setze FriendlyName im Device-Registry-Schlüssel
                try
                {
                    // Opened writable; OpenSubKey returns null for a missing key, which is logged
                    // and leaves friendlyNameSet false, while missing write rights raise an
                    // exception caught below.
                    using (var deviceKey = Registry.LocalMachine.OpenSubKey(devicePath, true))
                    {
                        if (deviceKey != null)
                        {
                            // The old value is read only for the log line.
                            var currentFriendlyName = deviceKey.GetValue("FriendlyName") as string;
                            _logger.LogInformation($"Aktueller FriendlyName: '{currentFriendlyName}' -> Neuer: '{friendlyName}'");

                            // A string argument writes a REG_SZ value, replacing whatever was
                            // there; a null friendlyName makes SetValue throw, which the catch
                            // below logs.
                            deviceKey.SetValue("FriendlyName", friendlyName);
                            
                            // Verifizierung
                            var verifyName = deviceKey.GetValue("FriendlyName") as string;
                            // Reading the value back confirms the write; any difference from the
                            // requested string leaves the flag false.
                            if (verifyName == friendlyName)
                            {
                                friendlyNameSet = true;
                                _logger.LogInformation("FriendlyName erfolgreich gesetzt");
                            }
                            else
                            {
                                _logger.LogError("FriendlyName-Verifikation fehlgeschlagen");
                            }
                        }
                        else
                        {
                            _logger.LogError("Device-Registry-Schlüssel nicht gefunden: " + devicePath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Fehler beim Setzen des FriendlyName: " + ex.Message);
                }

                // 2. Setze PortName im Device Parameters Schlüssel
                try
                {
                    using (var deviceParamsKey = Registry.LocalMachine.OpenSubKey(deviceParamsPath, true))
                    {
                        if (deviceParamsKey != null)
                        {
                            var currentPortName = deviceParamsKey.GetValue("PortName") as string;
                            // The number is formatted without a range check, so comPort 5 becomes
                            // "COM5".
                            string portName = $"COM{comPort}";
                            
                            _logger.LogInformation($"Aktueller PortName: '{currentPortName}' -> Neuer: '{portName}'");
                            
                            deviceParamsKey.SetValue("PortName", portName);
                            
                            // Verifizierung
                            var verifyPort = deviceParamsKey.GetValue("PortName") as string;
                            // Same read-back check as for FriendlyName.
                            if (verifyPort == portName)
                            {
                                portNameSet = true;
                                _logger.LogInformation("PortName erfolgreich gesetzt");
                            }
                            else
                            {
                                _logger.LogError("PortName-Verifikation fehlgeschlagen");
                            }
                        }
                        else
                        {
                            _logger.LogError("DeviceParams-Registry-Schlüssel nicht gefunden: " + deviceParamsPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Fehler beim Setzen des PortName: " + ex.Message);
                }

                // Ergebnis
                bool overallSuccess = friendlyNameSet && portNameSet;
                // A half-applied state, such as FriendlyName written but the Device Parameters key
                // missing, is reported as failure, and the value already written is not rolled
                // back.
                if (overallSuccess)
                {
                    _logger.LogInformation("Registry-Änderungen erfolgreich abgeschlossen");
                }
                else
                {
                    _logger.LogError($"Registry-Änderungen fehlgeschlagen: FriendlyName={friendlyNameSet}, PortName={portNameSet}");
                }

                return overallSuccess;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Kritischer Fehler bei Registry-Änderung: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sorgt dafür, dass der COM-Port in der COM-Datenbank reserviert wird
        /// </summary>
        private void PrepareComDatabase(int? portToReserve)
        {
            // Null means no reservation was requested; ports below 1 have no bit because the map
            // starts at COM1.
            if (portToReserve == null || portToReserve < 1)
                return;

            try
            {
                // Needs write access to the arbiter key; a missing key only logs a warning and the
                // configuration continues without reservation.
                using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ComNameArbiterPath, true);
                if (key == null)
                {
                    _logger.LogWarning("COM Name Arbiter Registry-Schlüssel nicht gefunden");
                    return;
                }

                // ComDB enthält ein Bitfeld, das angibt, welche Ports reserviert sind
                var comDbData = key.GetValue("ComDB") as byte[] ?? Array.Empty<byte>();

                // ComDB is handled as a byte array in which port n is bit (n-1) % 8 of byte (n-1)
                // / 8, counted from the least significant bit; a missing or non-binary value is
                // treated as empty. Example: COM10 gives index 9, so byte 1, bit 1.
                int portByteIndex = (portToReserve.Value - 1) / 8;
                int portBitIndex = (portToReserve.Value - 1) % 8;

                // Puffer vergrößern falls nötig
                if (portByteIndex >= comDbData.Length)
                {
                    // Growth rounds up to a multiple of 8 bytes: for COM300 the byte index is 37
                    // and ((37 / 8) + 1) * 8 = 40 bytes; added bytes are zero, so no other port
                    // becomes reserved.
                    int newSize = ((portByteIndex / 8) + 1) * 8;
                    Array.Resize(ref comDbData, newSize);
                }

                // Port als reserviert markieren
                comDbData[portByteIndex] |= (byte)(1 << portBitIndex);

                // Schreibe das ComDB-Value mit korrektem Typ
                key.SetValue("ComDB", comDbData, Microsoft.Win32.RegistryValueKind.Binary);
                // The OR before the write keeps every other port's bit unchanged, so reserving a
                // port that is already marked rewrites identical data; the value is stored
                // explicitly as REG_BINARY.
                _logger.LogInformation($"COM-Port {portToReserve} in der COM-Datenbank reserviert");
            }
            catch (Exception ex)
            {
                // Reservation errors are logged as warnings and swallowed, so they never stop the
                // FriendlyName and PortName writes.
                _logger.LogWarning(ex, $"Fehler beim Reservieren von COM-Port {portToReserve}: {ex.Message}");
            }
        }

        /// <summary>
        /// Startet ein Device neu, damit Registry-Änderungen sofort aktiv werden
        /// </summary>
        public async Task<(bool success, bool restartRequired)> RestartDeviceAsync(string deviceId)
        {
            // Only moves the blocking SetupAPI enumeration onto a thread-pool thread; results and
            // error handling are those of RestartDevice.
            return await Task.Run(() => RestartDevice(deviceId));
        }

        /// <summary>
        /// Startet ein Device über Windows SetupAPI neu (Synchron)
        /// </summary>
        public (bool success, bool restartRequired) RestartDevice(string deviceId)
        {
            try
            {
                _logger.LogInformation("Starte Device-Restart für: " + deviceId);

                // Alle Device-Klassen enumerieren
                Guid classGuid = Guid.Empty;
                // With DIGCF_ALLCLASSES the class GUID is ignored, so Guid.Empty is passed and
                // every present device of every class ends up in the set.
                IntPtr deviceInfoSet = SetupDiGetClassDevs(ref classGuid, IntPtr.Zero, IntPtr.Zero, DIGCF_PRESENT | DIGCF_ALLCLASSES);

                // SetupDiGetClassDevs signals failure with INVALID_HANDLE_VALUE, which is -1; zero
                // is rejected as well.
                if (deviceInfoSet == IntPtr.Zero || deviceInfoSet.ToInt64() == -1)
                {
                    _logger.LogError("SetupDiGetClassDevs fehlgeschlagen");
                    return (false, false);
                }

                // The finally destroys the device info list on every exit, including the early
                // returns from inside the loop.
                try
                {
                    SP_DEVINFO_DATA deviceInfoData = new SP_DEVINFO_DATA();
                    // cbSize must be set before SetupDiEnumDeviceInfo accepts the struct; the same
                    // struct is reused for every index.
                    deviceInfoData.cbSize = (uint)Marshal.SizeOf(deviceInfoData);

                    // Iteriere durch alle Devices
                    for (uint i = 0; SetupDiEnumDeviceInfo(deviceInfoSet, i, ref deviceInfoData); i++)
                    {
                        // The loop ends when SetupDiEnumDeviceInfo returns false past the last
                        // device. This first SetupDiGetDeviceInstanceId call passes no buffer only
                        // to learn requiredSize in characters, so its false return is ignored.
                        uint requiredSize;
                        SetupDiGetDeviceInstanceId(deviceInfoSet, ref deviceInfoData, IntPtr.Zero, 0, out requiredSize);

                        // Two bytes per character are allocated to match the wide-character entry
                        // point CharSet.Auto selects; the finally frees the buffer for each
                        // device, matching or not.
                        IntPtr instanceIdPtr = Marshal.AllocHGlobal((int)requiredSize * 2);
                        try
                        {
                            if (SetupDiGetDeviceInstanceId(deviceInfoSet, ref deviceInfoData, instanceIdPtr, requiredSize, out requiredSize))
                            {
                                // PtrToStringAuto reads up to the terminating null in the same
                                // character width.
                                string currentInstanceId = Marshal.PtrToStringAuto(instanceIdPtr) ?? "";

                                // Vergleiche mit gesuchter Device-ID
                                if (currentInstanceId.Equals(deviceId, StringComparison.OrdinalIgnoreCase))
                                {
                                    // The match needs the whole instance ID, compared ordinally
                                    // without regard to case, so deviceId must be a full instance
                                    // ID; the first matching device ends the search.
                                    _logger.LogInformation("Device gefunden, starte Restart...");

                                    // Starte Device neu
                                    SP_PROPCHANGE_PARAMS propChangeParams = new SP_PROPCHANGE_PARAMS();
                                    // The header's size is that of SP_CLASSINSTALL_HEADER alone,
                                    // while the size passed to SetupDiSetClassInstallParams below
                                    // is that of the whole SP_PROPCHANGE_PARAMS.
                                    propChangeParams.ClassInstallHeader.cbSize = (uint)Marshal.SizeOf(typeof(SP_CLASSINSTALL_HEADER));
                                    propChangeParams.ClassInstallHeader.InstallFunction = DIF_PROPERTYCHANGE;
                                    // DICS_PROPCHANGE with config-specific scope and HwProfile 0,
                                    // the current hardware profile, asks the class installer to
                                    // stop and restart the device.
                                    propChangeParams.StateChange = DICS_PROPCHANGE;
                                    propChangeParams.Scope = DICS_FLAG_CONFIGSPECIFIC;
                                    propChangeParams.HwProfile = 0;

                                    // The parameters must be attached to the device first;
                                    // SetupDiCallClassInstaller then runs DIF_PROPERTYCHANGE using
                                    // them.
                                    if (SetupDiSetClassInstallParams(deviceInfoSet, ref deviceInfoData, ref propChangeParams, (uint)Marshal.SizeOf(propChangeParams)))
                                    {
                                        if (SetupDiCallClassInstaller(DIF_PROPERTYCHANGE, deviceInfoSet, ref deviceInfoData))
                                        {
                                            // Prüfe ob Device-Restart System-Neustart erfordert
                                            SP_DEVINSTALL_PARAMS deviceinstallParams = new SP_DEVINSTALL_PARAMS();
                                            // After the class installer has run, the device's
                                            // install parameters are read back to see whether it
                                            // flagged a pending restart.
                                            deviceinstallParams.cbSize = (uint)Marshal.SizeOf(deviceinstallParams);
                                            if (SetupDiGetDeviceInstallParams(deviceInfoSet, ref deviceInfoData, ref deviceinstallParams))
                                            {
                                                // Either DI_NEEDRESTART or DI_NEEDREBOOT yields
                                                // (true, true); if the parameters cannot be read,
                                                // the flags go unchecked and the result is (true,
                                                // false).
                                                if ((deviceinstallParams.Flags & (DI_NEEDRESTART | DI_NEEDREBOOT)) != 0)
                                                {
                                                    _logger.LogWarning("Device-Restart erfordert System-Neustart");
                                                    return (true, true);
                                                }
                                            }
                                            
                                            _logger.LogInformation("Device erfolgreich neu gestartet");
                                            return (true, false);
                                        }
                                        else
                                        {
                                            // GetLastWin32Error is meaningful because the import
                                            // declares SetLastError = true and it is read right
                                            // after the failed call.
                                            int lastError = Marshal.GetLastWin32Error();
                                            _logger.LogWarning($"SetupDiCallClassInstaller fehlgeschlagen (Error: {lastError})");
                                            return (false, false);
                                        }
                                    }
                                    else
                                    {
                                        int lastError = Marshal.GetLastWin32Error();
                                        _logger.LogError($"SetupDiSetClassInstallParams fehlgeschlagen (Error: {lastError})");
                                        return (false, false);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(instanceIdPtr);
                        }
                    }

                    // Reached when no present device's instance ID matches, for example when the
                    // device is unplugged; ApplyConfigurationAsync turns this into success with
                    // restart required.
                    _logger.LogWarning("Device nicht gefunden: " + deviceId);
                    return (false, false);
                }
                finally
                {
                    SetupDiDestroyDeviceInfoList(deviceInfoSet);
                }
            }
            catch (Exception ex)
            {
                // Marshalling or allocation errors end here as (false, false), like the other
                // failure paths.
                _logger.LogError(ex, "Fehler beim Device-Restart: " + ex.Message);
                return (false, false);
            }
        }

        #region P/Invoke Definitionen für Device-Restart

        /// <summary>
        /// CharSet.Auto on this import and on SetupDiGetDeviceInstanceId selects the wide-character
        /// entry points, which is why instance IDs are handled as two-byte characters.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, uint flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiCallClassInstaller(uint installFunction, IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetupDiGetDeviceInstanceId(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, IntPtr deviceInstanceId, uint deviceInstanceIdSize, out uint requiredSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiSetClassInstallParams(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref SP_PROPCHANGE_PARAMS classInstallParams, uint classInstallParamsSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiGetDeviceInstallParams(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref SP_DEVINSTALL_PARAMS deviceInstallParams);

        /// <summary>
        /// Konstanten für Device-Installation und Class-Installer
        /// </summary>
        private const uint DIGCF_PRESENT = 0x00000002;
        /// <summary>
        /// DIGCF_PRESENT limits the set to devices currently present and DIGCF_ALLCLASSES drops the
        /// class filter; both are combined in RestartDevice.
        /// </summary>
        private const uint DIGCF_ALLCLASSES = 0x00000004;
        /// <summary>
        /// Used both as the install function in the class-install header and as the request passed
        /// to SetupDiCallClassInstaller.
        /// </summary>
        private const uint DIF_PROPERTYCHANGE = 0x00000012;
        private const uint DICS_FLAG_CONFIGSPECIFIC = 0x00000002;
        private const uint DICS_PROPCHANGE = 0x00000003;
        /// <summary>
        /// Install flags checked after the class installer has run; either one means a system
        /// restart is needed.
        /// </summary>
        private const uint DI_NEEDRESTART = 0x00000080;
        private const uint DI_NEEDREBOOT = 0x00000100;

        /// <summary>
        /// Header für Class-Install-Parameter
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SP_CLASSINSTALL_HEADER
        {
            public uint cbSize;
            public uint InstallFunction;
        }

        /// <summary>
        /// Geräteinformationen-Struktur
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVINFO_DATA
        {
            /// <summary>
            /// The layout must match the native SP_DEVINFO_DATA, including the pointer-sized
            /// reserved field, because cbSize is filled from Marshal.SizeOf of this struct.
            /// </summary>
            public uint cbSize;
            public Guid classGuid;
            public uint devInst;
            public IntPtr reserved;
        }

        /// <summary>
        /// Device-Installations-Parameter
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVINSTALL_PARAMS
        {
            public uint cbSize;
            public uint Flags;
            public uint FlagsEx;
            public IntPtr hwndParent;
            public IntPtr InstallMsgHandler;
            public IntPtr InstallMsgHandlerContext;
            public IntPtr FileQueue;
            public IntPtr ClassInstallReserved;
            public uint Reserved;
            /// <summary>
            /// Marshalled as a fixed inline buffer of 260 characters, so the struct has a fixed
            /// size for Marshal.SizeOf.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string DriverPath;
        }

        /// <summary>
        /// Property-Change-Parameter
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SP_PROPCHANGE_PARAMS
        {
            /// <summary>
            /// The header must come first because SetupAPI reads these parameters as a
            /// class-install header followed by the change fields.
            /// </summary>
            public SP_CLASSINSTALL_HEADER ClassInstallHeader;
            public uint StateChange;
            public uint Scope;
            public uint HwProfile;
        }

        #endregion
    }
}
