/*
 * Notified after a store item's installer has run, with the app ID.
 */
namespace appStore.Model
{
    public interface IAppStoreInstallListener
    {
        void beToldInstallSuccessfully(bool isInstallSuccess, string appName);
    }
}
