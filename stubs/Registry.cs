// Stand-in for the Windows registry (Microsoft.Win32.Registry), compiled only when not building
// on Windows. HKEY_LOCAL_MACHINE is the folder named by REGISTRY_STANDIN_ROOT, else "registry" in
// the current directory; a key is a folder, a string value a file "<name>.sz", a binary value a
// file "<name>.bin". Names match case-insensitively, as in Windows.
namespace Microsoft.Win32
{
    /// <summary>
    /// Only three kinds exist here, whereas the real enum also has None, ExpandString, DWord,
    /// MultiString and QWord.
    /// </summary>
    public enum RegistryValueKind
    {
        Unknown = 0,
        String = 1,
        Binary = 3
    }

    public static class Registry
    {
        public static RegistryKey LocalMachine =>
            new(Environment.GetEnvironmentVariable("REGISTRY_STANDIN_ROOT") is { Length: > 0 } root ? root : "registry", true);
    }

    public sealed class RegistryKey : IDisposable
    {
        private readonly string _folder;
        private readonly bool _writable;

        internal RegistryKey(string folder, bool writable)
        {
            _folder = folder;
            _writable = writable;
        }

        public RegistryKey? OpenSubKey(string name, bool writable)
        {
            string? folder = _folder;
            foreach (var part in name.Split('\\', StringSplitOptions.RemoveEmptyEntries))
            {
                folder = Find(folder, part, Directory.GetDirectories);
                if (folder == null) return null;
            }
            return new RegistryKey(folder, writable);
        }

        public object? GetValue(string name)
        {
            if (Find(_folder, name + ".sz", Directory.GetFiles) is { } text) return File.ReadAllText(text);
            if (Find(_folder, name + ".bin", Directory.GetFiles) is { } binary) return File.ReadAllBytes(binary);
            return null;
        }

        /// <summary>
        /// Anything but a byte array is stored as text here, while the real method infers DWord for
        /// an int and MultiString for a string array.
        /// </summary>
        public void SetValue(string name, object value) =>
            SetValue(name, value, value is byte[] ? RegistryValueKind.Binary : RegistryValueKind.String);

        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            if (!_writable) throw new UnauthorizedAccessException("Cannot write to the registry key.");
            string file = valueKind == RegistryValueKind.Binary ? name + ".bin" : name + ".sz";
            string path = Find(_folder, file, Directory.GetFiles) ?? Path.Combine(_folder, file);
            if (valueKind == RegistryValueKind.Binary) File.WriteAllBytes(path, (byte[])value);
            else File.WriteAllText(path, value.ToString());
        }

        /// <summary>
        /// Does nothing here, unlike the real class, which closes the key's handle.
        /// </summary>
        public void Dispose() { }

        private static string? Find(string folder, string name, Func<string, string[]> list) =>
            Directory.Exists(folder)
                ? list(folder).FirstOrDefault(p => string.Equals(Path.GetFileName(p), name, StringComparison.OrdinalIgnoreCase))
                : null;
    }
}
