using System.IO;

namespace Client_VersionUpdate.Properties
{
    /// <summary>
    /// The updater's resources. Rollback is the seed of the Rollback folder: a zip holding
    /// Rollback.xml with Status 1, made by the project file from the folder Resources/Rollback.
    /// </summary>
    internal static class Resources
    {
        internal static byte[] Rollback
        {
            get
            {
                using (Stream zip = typeof(Resources).Assembly.GetManifestResourceStream("Client_VersionUpdate.Properties.Rollback.zip"))
                using (MemoryStream bytes = new MemoryStream())
                {
                    zip.CopyTo(bytes);
                    return bytes.ToArray();
                }
            }
        }
    }
}
