namespace Telrario.Common.Configurations.Enums
{
    /// <summary>
    /// Where the client certificate is loaded from.
    /// </summary>
    public enum CertificateLocation
    {
        File,
        Store
    }
}
