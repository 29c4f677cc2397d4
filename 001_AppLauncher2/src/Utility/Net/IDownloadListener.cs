/*
 * Receives the DownloadMessage reports of a download it is registered with.
 */
namespace Utility.Net
{
    public interface IDownloadListener
    {
        void beToldDownloadInfo(DownloadMessage m);
    }
}
