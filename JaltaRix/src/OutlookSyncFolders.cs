/*
 * Builds the list of Outlook sync folder entries from stored profile settings and keeps only those
 * whose folder lies in the current user's own mailbox. LoadOutlookSyncFolders reads the folder
 * sections and their property rows through DataAccess, starts Outlook, and has EnumerateFolders
 * walk the Inbox tree into static lists. It then matches each section's stored SelectedFolderPath
 * against those lists and fills a WelralinOutlookSync. The three lists are reset at the start of
 * each load, and EnumerateFolders depends on that reset having happened. Enabled folders that are
 * found get a user-defined WelralinOAS property.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;
using System.Linq;
using JaltaRix.Helpers.Functional;
using System.IO;
using Welralin.Fnd.Library;
using Welralin.Fnd.Base;

namespace JaltaRix
{
    public class OutlookSyncFolders
    {
        /// <summary>
        /// Folders within the configured depth below the Inbox, filled by EnumerateFolders when
        /// selection is true.
        /// </summary>
        private static List<Folder> listFoldersSelection;
        /// <summary>
        /// Folders deeper than the configured depth, used when a stored path is found only beyond
        /// the initial levels.
        /// </summary>
        private static List<Folder> listFolderLevel;
        /// <summary>
        /// Every folder visited when selection is false; LoadOutlookSyncFolders never fills it.
        /// </summary>
        private static List<Folder> listFolders;

        public static List<WelralinOutlookSync> LoadOutlookSyncFolders()
        {
            var da = new DataAccess();
            List<WelralinOutlookSync> lstWelralinOutlookSync = new List<WelralinOutlookSync>();
            List<string> lstOutlookSyncFolders = da.ReadOutlooksyncFolders();
            List<OutlookSyncFolderProperties> lstOutlookSyncFolderProperties = da.GetOutlookSyncFolderProperties();
            Application outlookApp = new Application();
            MAPIFolder inbox = outlookApp.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderInbox);

            listFoldersSelection = new List<Folder>();
            listFolderLevel = new List<Folder>();
            listFolders = new List<Folder>();

            int treeLevel;
            var treeLevels = Welralin.Fnd.Library.WelralinRegistry.ReadCurrentUser("SyncFolders", "InboxLevels");
            // A missing setting, or any value above 9, falls back to a depth of 3. Other values,
            // including 0 or negative ones, are used as they are.
            if (treeLevels.IsNullOrEmpty() || Convert.ToInt16(treeLevels) > 9)
            {
                treeLevel = 3; //default page size is 3
            }
            else
            {
                treeLevel = Convert.ToInt16(treeLevels);
            }

            // The whole subtree is walked; treeLevel only decides which of the two lists each
            // folder goes into.
            EnumerateFolders(inbox, treeLevel, true); //treeLevel = only load initial folders

            foreach (string syncfolder in lstOutlookSyncFolders)
            {
                // FindAll returns an empty list, never null, when no rows match, so the count
                // check is what skips sections that have no settings.
                List<OutlookSyncFolderProperties> lstTempFolderProperties = lstOutlookSyncFolderProperties.FindAll(p => p.PROFILE_SECTION == syncfolder);

                if (lstTempFolderProperties != null && lstTempFolderProperties.Count > 0)
                {
                    // Any exception in a section is swallowed and that section is left out. For
                    // example, a missing SelectedFolderPath row makes Find return null, and
                    // reading PROFILE_VALUE from it throws.
                    try
                    {
                        string selectedPath = lstTempFolderProperties.Find(x => x.PROFILE_ENTRY.Contains("SelectedFolderPath")).PROFILE_VALUE;
                        string folderNameFromConfig = Path.GetPathRoot(selectedPath);
                        // Worked example: for a stored path under "\\name\Inbox", the root is
                        // "\\name\Inbox". The start index is 0 + 2 = 2, and the last backslash is
                        // at 6, so the length is 6 - 2 = 4. Substring(2, 4) then yields "name",
                        // the mailbox part.
                        int iFirstInd = folderNameFromConfig.IndexOf(@"\\") + 2;
                        int iLastInd = folderNameFromConfig.LastIndexOf(@"\") - 2;
                        string folderTag = folderNameFromConfig.Substring(iFirstInd, iLastInd);
                        ExchangeUser currentUser = outlookApp.Session.CurrentUser.AddressEntry.GetExchangeUser();
                        // Paths are compared with both sides lower-cased, so stored paths match
                        // regardless of case.
                        Folder folderSelectedPath = listFoldersSelection?.Find(x => x.FullFolderPath.ToLower() == selectedPath?.ToLower());
                        Folder folderFolderLevel = listFolderLevel?.Find(x => x.FullFolderPath.ToLower() == selectedPath?.ToLower());

                        // When the Inbox has no subfolders this list is empty, so no section
                        // produces an entry.
                        if (listFoldersSelection.Count > 0)
                        {
                            // Only sections whose mailbox part equals the current user's primary
                            // SMTP address, ignoring case, are kept.
                            if (folderTag?.ToLower() == currentUser.PrimarySmtpAddress.ToLower())
                            {
                                // Name takes the text after the last '/' and turns "%2F" back into
                                // '/'; for example, the section "A/B%2FC" gives "B/C". The values
                                // use substring matching, so the first row whose entry contains
                                // the key is taken. A missing row throws, and the section is
                                // skipped, except for Checkinattachment, which falls back to
                                // empty.
                                WelralinOutlookSync welralinOutlookSync = new WelralinOutlookSync
                                {
                                    Name = syncfolder.Substring(syncfolder.LastIndexOf('/') + 1).Replace("%2F", "/"),
                                    DocClass = lstTempFolderProperties.Find(x => x.PROFILE_ENTRY.Contains("DocClass")).PROFILE_VALUE ?? string.Empty,
                                    DocFormat = lstTempFolderProperties.Find(x => x.PROFILE_ENTRY.Contains("DocFormat")).PROFILE_VALUE ?? string.Empty,
                                    SelectedDocClassVal = lstTempFolderProperties.Find(x => x.PROFILE_ENTRY.Contains("SelectedDocClassValue")).PROFILE_VALUE ?? string.Empty,
                                    SelectedDocClassFormat = lstTempFolderProperties.Find(x => x.PROFILE_ENTRY.Contains("SelectedDocClassFormat")).PROFILE_VALUE ?? string.Empty,
                                    ObjectconnectionPassVal = lstTempFolderProperties.Find(x => x.PROFILE_ENTRY.Contains("ObjectconnectionPassVal")).PROFILE_VALUE ?? string.Empty,
                                    Objectconnection = lstTempFolderProperties.Find(x => x.PROFILE_ENTRY.Contains("ObjectConnectionNameValueList")).PROFILE_VALUE ?? string.Empty,
                                    AlwaysReleaseDocument = lstTempFolderProperties.Find(x => x.PROFILE_ENTRY.Contains("AlwaysReleaseDocument")).PROFILE_VALUE ?? string.Empty,
                                    Enabled = lstTempFolderProperties.Find(x => x.PROFILE_ENTRY.Contains("Enabled")).PROFILE_VALUE ?? string.Empty,
                                    AlwaysUseDefaultValues = lstTempFolderProperties.Find(x => x.PROFILE_ENTRY.Contains("AlwaysUseDefaultValues")).PROFILE_VALUE ?? string.Empty,
                                    RequireInputs = lstTempFolderProperties.Find(x => x.PROFILE_ENTRY.Contains("RequireInputs")).PROFILE_VALUE ?? string.Empty,
                                    SelectedEnvironment = lstTempFolderProperties.Find(x => x.PROFILE_ENTRY.Contains("SelectedEnvironment")).PROFILE_VALUE ?? string.Empty,
                                    FolderPath = lstTempFolderProperties.Find(x => x.PROFILE_ENTRY.Contains("SelectedFolderPath")).PROFILE_VALUE ?? string.Empty,
                                    Checkinattachment = lstTempFolderProperties.Find(x => x.PROFILE_ENTRY.Contains("Checkinattachment"))?.PROFILE_VALUE ?? string.Empty,
                                };

                                // A match found only beyond the initial depth takes precedence. It
                                // is flagged with LevelHigh and becomes the folder that is tagged.
                                if (folderFolderLevel != null)
                                {
                                    welralinOutlookSync.LevelHigh = "true";
                                    folderSelectedPath = folderFolderLevel; //replace to use the higher level selected folder.
                                }

                                // The entry is still returned when the folder is not found, so
                                // callers can see the flag.
                                if (folderSelectedPath == null)
                                {
                                    welralinOutlookSync.FolderNotExist = "true";
                                }
                                else
                                {
                                    try
                                    {
                                        // Any Enabled text other than "true" or "false", ignoring
                                        // case, counts as disabled, so the folder is not tagged.
                                        bool result = bool.TryParse(welralinOutlookSync.Enabled, out bool enabledFlag) ? enabledFlag : false;

                                        // The Find check keeps each load from adding the
                                        // WelralinOAS property a second time. A tagging failure is
                                        // only logged, and the entry is still returned.
                                        if (result && folderSelectedPath.UserDefinedProperties.Find("WelralinOAS") == null)
                                        {
                                            folderSelectedPath.UserDefinedProperties.Add(
                                                Name: "WelralinOAS",
                                                Type: OlUserPropertyType.olText,
                                                AddToFolderFields: Type.Missing,
                                                DisplayFormat: Type.Missing
                                            );
                                        }
                                    }
                                    catch (System.Exception e)
                                    {
                                        WelralinDebug.Instance.WriteLine($"Tagging existing outlook folder failed: {e.Message}");
                                    }
                                }

                                // The entry is added whether or not tagging succeeded.
                                lstWelralinOutlookSync.Add(welralinOutlookSync);
                            }
                        }
                    }
                    catch
                    { }
                }
            }

            return lstWelralinOutlookSync;
        }

        /// <summary>
        /// Depth-first walk that records each subfolder in one of the static lists, so those lists
        /// must be created before the call. The return value is always true.
        /// </summary>
        private static bool EnumerateFolders(MAPIFolder folder, int level, bool selection = false, int currentLevel = 0)
        {
            Folders folders = folder.Folders;

            if (folders.Count > 0)
            {
                // The level is raised once per call, before visiting the children, so the Inbox's
                // direct subfolders are level 1.
                currentLevel = currentLevel + 1; //get the Level

                foreach (Folder folderitem in folders)
                {
                    if (selection == true)
                    {
                        // With level 3, folders at levels 1 to 3 go into the selection list and
                        // levels 4 and deeper go into the level list.
                        if (currentLevel <= level)
                        {
                            listFoldersSelection.Add(folderitem);
                        }
                        else if (currentLevel > level)
                        {
                            listFolderLevel.Add(folderitem);
                        }
                    }
                    else
                    {
                        listFolders.Add(folderitem);
                    }
                    // Recursion goes on below the depth limit, so deep folders still reach
                    // listFolderLevel.
                    EnumerateFolders(folderitem, level, selection, currentLevel);
                }
            }
            return true;
        }
    }
}
