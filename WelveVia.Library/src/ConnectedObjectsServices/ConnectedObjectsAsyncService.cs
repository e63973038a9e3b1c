/*
 * Exposes the queries and updates of ConnectedObjectsService as Task-returning methods. Each
 * method runs the inherited synchronous call it is named after and hands back that call's result
 * unchanged. Every wrapper except GetResultCountAsync queues its call on the thread pool with
 * Task.Run, so the caller's thread stays free, and any exception from the inherited call surfaces
 * only when the task is awaited. The static wrappers reach the inherited static members and the
 * instance wrappers reach this instance's members. Several tasks started on one instance without
 * awaiting can therefore run its calls at the same time.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess.SavedQueryManager;
using WelveVia.Library.ConnectedObjectsServices.Entites;
using WelveVia.Library.Entities;

namespace WelveVia.Library.ConnectedObjectsServices
{
    public class ConnectedObjectsAsyncService : ConnectedObjectsService
    {
        /// <summary>
        /// Completes only after the inherited ClearCache has returned, so awaiting it keeps a
        /// following load from overlapping the clear.
        /// </summary>
        public static Task ClearCacheAsync()
        {
            return Task.Run(() => { ClearCache(); });
        }

        public static Task<IList<ConnectedObject>> GetAllConnectableObjectsListAsync()
        {
            return Task.Run(() => GetAllConnectableObjectsList());
        }

        public static Task<IList<ConnectedObject>> GetConnectedObjectsUsedForDocumentListAsync()
        {
            return Task.Run(() => GetConnectedObjectsUsedForDocumentList());
        }


        public Task<ConnectedObjectInformation> GetInformationAboutAsync(ConnectedObject connectedObject)
        {
            return Task.Run(() => GetInformationAbout(connectedObject));
        }

        public Task<IList<WelralinConnectionObject>> GetInformationAboutAllAsync()
        {
            return Task.Run(() => GetInformationAboutAll());
        }


        /// <summary>
        /// Passes startIndex and count through untouched, so paging follows whatever rules the
        /// inherited GetQueryResult applies.
        /// </summary>
        public Task<IList<DataRowView>> GetQueryResultAsync(int startIndex, int count)
        {
            return Task.Run(() => GetQueryResult(startIndex, count));
        }

        public Task<IList<DataRowView>> GetQueryResultAsync()
        {
            return Task.Run(() => GetQueryResult());
        }

        public Task<List<SavedQuery>> GetSavedQueriesListAsync(string subItem, string baseViewName)
        {
            return Task.Run(() => GetSavedQueriesList(subItem, baseViewName));
        }


        /// <summary>
        /// Unlike the other wrappers, this one runs the count on a scheduler built from the
        /// caller's SynchronizationContext, not on the thread pool. The work therefore executes on
        /// that context's thread, which is the UI thread for a UI caller.
        /// TaskScheduler.FromCurrentSynchronizationContext throws InvalidOperationException when
        /// the calling thread has no context.
        /// </summary>
        public Task<TotalResultCount> GetResultCountAsync(
            SavedQuery savedQuery,
            ConnectedObject connectionView,
            string folderFilter,
            bool isMatchCase,
            bool useCompanyFilter,
            bool useContractFilter)
        {
            return Task.Factory.StartNew(() =>
                    GetResultCount(savedQuery, connectionView, folderFilter, isMatchCase, useCompanyFilter,
                        useContractFilter),
                CancellationToken.None,
                TaskCreationOptions.None,
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        public Task<List<TreeViewFolderItem>> GetFirstLevelFoldersAsync(TreeFolderDefinition treeFolderDefinition,
            bool displayFolderDescription)
        {
            return Task.Run(() => GetFirstLevelFolders(treeFolderDefinition, displayFolderDescription));
        }

        /// <summary>
        /// Forwards useTemplateOfSelectForEquipmentObject, which is false when omitted, unchanged
        /// to GetFolderChildren.
        /// </summary>
        public Task<List<TreeViewFolderItem>> GetFolderChildernAsync(string folderId,
            TreeFolderDefinition treeFolderDefinition,
            bool displayFolderDescription,
            bool useTemplateOfSelectForEquipmentObject = false)
        {
            return Task.Run(() => GetFolderChildren(folderId, treeFolderDefinition, displayFolderDescription,
                useTemplateOfSelectForEquipmentObject));
        }

        /// <summary>
        /// Returns a plain Task, and the change made by SetKeyRefFromObjIdFor is complete only once
        /// this task has finished.
        /// </summary>
        public Task SetKeyRefFromObjIdForAsync(ConnectedObject connectedObject, string objid)
        {
            return Task.Run(() => { SetKeyRefFromObjIdFor(connectedObject, objid); });
        }


        public Task<RecentlyUsedObjects> GetRecentObjectsAsync(ConnectedObject connectedObject)
        {
            return Task.Run(() => GetRecentObjectsFor(connectedObject));
        }


        public Task<RecentlyUsedDocuments> GetRecentlyUsedDocumentsAsync(ConnectedObject connectedObject)
        {
            return Task.Run(() => GetRecentlyUsedDocumentsFor(connectedObject));
        }

        public Task<string> UpdateMostRecentlyUsedForAsync(string luName,
            List<RecentlyUsedProfileValue> recentlyUsed)
        {
            return Task.Run(() => UpdateMostRecentlyUsedFor(luName, recentlyUsed));
        }


        public Task<string> GetObjIdForAsync(ConnectedObject connectedObject, DataRow row)
        {
            return Task.Run(() => GetObjIdFor(connectedObject, row));
        }
    }
}
