namespace MimeVex.Common
{
    /// <summary>
    /// Chooses where an uploaded file is stored.
    /// </summary>
    public interface IUploadLocationProvider
    {
        IUploadLocation GetLocation(UploadedFile file);
    }

    /// <summary>
    /// A place an uploaded file is stored in.
    /// </summary>
    public interface IUploadLocation
    {
    }

    /// <summary>
    /// A file received by an upload.
    /// </summary>
    public class UploadedFile
    {
    }
}

namespace MimeVex.Common.Configuration
{
    /// <summary>
    /// The configuration a location provider is created with.
    /// </summary>
    public class UploadLocationProviderConfiguration
    {
    }
}
