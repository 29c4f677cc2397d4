/*
 * Told by the store model about added items and about its messages.
 */
using System.Collections.Generic;

namespace appStore.Model
{
    public interface IAppStoreModelListener
    {
        void appItemModelAdded(List<AppStoreItemModel> appStoreItemModelList);

        void tellModelMessage(AppStoreMessage asm);
    }
}
