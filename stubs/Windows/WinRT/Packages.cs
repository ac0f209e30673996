// Stand-in for the Windows host API (WinRT Windows.ApplicationModel and
// Windows.Management.Deployment): the installed Store packages, read from the "packages" member
// of the device file.
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using Stubs;
using Windows.ApplicationModel;

namespace Windows.ApplicationModel
{
    public enum PackageSignatureKind
    {
        None = 0,
        Developer = 1,
        Enterprise = 2,
        Store = 3,
        System = 4
    }

    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    /// <summary>
    /// An entry holds name, publisherId, version ("1.2.3.4"), architecture, resourceId,
    /// signatureKind, displayName and description. A manifest value the entry lacks throws
    /// COMException (E_NOT_SET), as the real package does.
    /// </summary>
    public sealed class Package
    {
        private const int E_NOT_SET = unchecked((int)0x80070490);
        private readonly JObject package;

        internal Package(JObject package)
        {
            this.package = package;
            Id = new PackageId(package);
        }

        public PackageId Id { get; }

        public string DisplayName => GetManifestValue("displayName");

        public string Description => GetManifestValue("description");

        public PackageSignatureKind SignatureKind =>
            Enum.TryParse((string?)package["signatureKind"], true, out PackageSignatureKind kind) ? kind : PackageSignatureKind.None;

        private string GetManifestValue(string key) =>
            (string?)package[key] ?? throw new COMException("Element not found.", E_NOT_SET);
    }

    /// <summary>
    /// FamilyName and FullName are built from the parts as Windows builds them:
    /// Name_PublisherId and Name_Version_Architecture_ResourceId_PublisherId.
    /// </summary>
    public sealed class PackageId
    {
        internal PackageId(JObject package)
        {
            Name = (string?)package["name"] ?? "";
            var publisherId = (string?)package["publisherId"] ?? "";
            var parts = ((string?)package["version"] ?? "").Split('.')
                .Select(it => ushort.TryParse(it, out var part) ? part : (ushort)0)
                .Concat(Enumerable.Repeat((ushort)0, 4))
                .ToArray();
            Version = new PackageVersion { Major = parts[0], Minor = parts[1], Build = parts[2], Revision = parts[3] };
            FamilyName = Name.Length == 0 ? "" : Name + "_" + publisherId;
            FullName = $"{Name}_{Version.Major}.{Version.Minor}.{Version.Build}.{Version.Revision}_" +
                $"{(string?)package["architecture"] ?? "neutral"}_{(string?)package["resourceId"]}_{publisherId}";
        }

        public string Name { get; }

        public string FamilyName { get; }

        public string FullName { get; }

        public PackageVersion Version { get; }
    }
}

namespace Windows.Management.Deployment
{
    public sealed class PackageManager
    {
        private const string SECTION = "packages";

        public IEnumerable<Package> FindPackages() =>
            (DeviceFile.Section(SECTION) as JArray ?? new JArray())
                .OfType<JObject>()
                .Select(it => new Package(it))
                .ToList();
    }
}
